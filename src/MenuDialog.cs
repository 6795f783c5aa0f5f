/*
 * Builds the in-game menu: four buttons open help, settings, a return-to-title confirmation and a
 * purchase-restore confirmation, each shown as a modal through GameManager. Button labels come
 * from LocalizeManager and are rewritten whenever GameManager's language flags change. Each
 * dialog's prefab is taken from PrefabManager and handed back in a close callback passed to
 * showDialog. For help, settings and title, isBtnLock is set when the action starts and cleared in
 * that callback, so a second button cannot open a dialog while one is open. Restoring covers the
 * canvas with loadingLock while purchased products are checked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuDialog : MonoBehaviour
{
    /// <summary>
    /// The menu's own modal. The title confirmation closes it just before the scene transfer.
    /// </summary>
    public ModalDialog dialog;

   public Button helpBtn;
    public Button settingBtn;
    public Button titleBtn;
    public Button restoreBtn;

    public Text helpBtnTxt;
    public Text settingBtnTxt;
    public Text titleBtnTxt;
    public Text restoreBtnTxt;

    public GameObject canvas;

    /// <summary>
    /// Moved onto the canvas as its last child during restore so it sits above the other menu
    /// elements.
    /// </summary>
    public Button loadingLock; 
   

    // Use this for initialization
    void Start()
    {
        helpBtn.onClick.AddListener(helpBtnAction);
        settingBtn.onClick.AddListener(settingBtnAction);
        titleBtn.onClick.AddListener(titleBtnAction);

        // The restore button is optional. Without it, its listener and label are skipped, and
        // Update checks restoreBtnTxt for null on its own.
        if (restoreBtn != null)
        {
            restoreBtn.onClick.AddListener(restoreAction);
            restoreBtnTxt.text = LocalizeManager.Instance.Get("課金購入復元");
        }

        // Cached so Update can tell when the language has changed.
        isJap = GameManager.Instance.isJapanese();
        isChn = GameManager.Instance.isChinese();

        //text
        helpBtnTxt.text = LocalizeManager.Instance.Get("ヘルプ");
        settingBtnTxt.text = LocalizeManager.Instance.Get("設定変更");
        titleBtnTxt.text = LocalizeManager.Instance.Get("タイトルへ戻る");
    }

    // Update is called once per frame
    void Update()
    {
        // Labels are rewritten only on a change of either flag, not every frame. For example,
        // switching from Japanese to English flips isJap and updates all texts once.
        if (isJap != GameManager.Instance.isJapanese() || isChn != GameManager.Instance.isChinese())
        {
            isJap = GameManager.Instance.isJapanese();
            isChn = GameManager.Instance.isChinese();
            //text
            helpBtnTxt.text = LocalizeManager.Instance.Get("ヘルプ");
            settingBtnTxt.text = LocalizeManager.Instance.Get("設定変更");
            titleBtnTxt.text = LocalizeManager.Instance.Get("タイトルへ戻る");
            if (restoreBtnTxt != null)
            {
                restoreBtnTxt.text = LocalizeManager.Instance.Get("課金購入復元");
            }
        }
    }

    void helpBtnAction()
    {
        // Opening a dialog takes the lock, and the close callback below releases it.
        if (isBtnLock) return;
        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        GameObject prefab;
        // Japanese is checked first and Chinese next, and any other language gets the English
        // prefab, so if both flags were true the Japanese prefab would be used.
        if (GameManager.Instance.isJapanese())
        {
            prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/HelpDialog"), Vector3.zero, Quaternion.identity);
        }
        else if (GameManager.Instance.isChinese())
        {
            prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/HelpDialog_CN"), Vector3.zero, Quaternion.identity);
        }
        else
        {
            prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/HelpDialog_EN"), Vector3.zero, Quaternion.identity);
        }

        // Runs when the help modal closes, returning the pooled prefab and unlocking the buttons.
        UnityEngine.Events.UnityAction disHelpDialog = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(prefab);
            isBtnLock = false;
        };

        ModalDialog helpDialog = GameManager.Instance.createModalDialog(canvas, null, prefab, "Help");

        GameManager.Instance.showDialog(helpDialog, disHelpDialog);
    }

    void settingBtnAction()
    {
        if (isBtnLock) return;
        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        GameObject dialogPrefab;
        if (GameManager.Instance.isJapanese())
        {
            dialogPrefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/GameSettingDialog"), Vector3.zero, Quaternion.identity);
        }
        else if (GameManager.Instance.isChinese())
        {
            dialogPrefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/GameSettingDialog_CN"), Vector3.zero, Quaternion.identity);
        }
        else
        {
            dialogPrefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/GameSettingDialog_EN"), Vector3.zero, Quaternion.identity);
        }

        // The setting component is given this menu's canvas before initSetting runs, and only then
        // is it wrapped in a modal.
        SettingDialog settingDialog = dialogPrefab.GetComponent<SettingDialog>();
        settingDialog.canvas = this.canvas;
        settingDialog.initSetting();

        //ダイアログの初期化と表示

        UnityEngine.Events.UnityAction disSettingDialog = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(dialogPrefab);
            isBtnLock = false;

            Debug.Log("SettingDialog closed");

        };

        ModalDialog dialog = GameManager.Instance.createModalDialog(canvas, null, dialogPrefab, "Setting");

        GameManager.Instance.showDialog(dialog, disSettingDialog);
    }

    void titleBtnAction()
    {
        if (isBtnLock) return;
        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        // The message and button label are localization keys resolved at the time the dialog is
        // created.
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("タイトル画面に戻りますか？"), LocalizeManager.Instance.Get("タイトルへ"));
        UnityEngine.Events.UnityAction closedAct = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
            isBtnLock = false;
        };
        // On confirm, the topmost modal in GameManager's list, which is this confirmation, closes
        // first. Only after it finishes closing does the callback release it, close the menu, run
        // beforeTransferAction if set, and transfer to StartScene.
        confirmDialog.singleBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                closedAct();
                dialog.disShow();
                if (beforeTransferAction != null)
                    beforeTransferAction();
                SceneManager.Instance.transfer(canvas, "StartScene", "2DFantasyArt/background/background_8");
            });
        });
        ModalDialog modalMessageDialog = GameManager.Instance.createModalDialog(canvas, null, confirmDialog.gameObject, null);
        // Passing closedAct here as well means that cancelling the confirmation also releases it
        // and unlocks the buttons.
        GameManager.Instance.showDialog(modalMessageDialog, closedAct);

    }

    void restoreAction()
    {
        // Only checks the lock. This path never sets or clears it.
        if (isBtnLock) return;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("購入済の課金アイテムを\n復元しますか？"), LocalizeManager.Instance.Get("復元する"));
        UnityEngine.Events.UnityAction closedAct = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        };
        confirmDialog.singleBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            // The restore runs only after the confirmation has finished closing and its object has
            // been released.
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => { closedAct(); restore(); });
        });
        ModalDialog modalMessageDialog = GameManager.Instance.createModalDialog(canvas, null, confirmDialog.gameObject, null);
        GameManager.Instance.showDialog(modalMessageDialog, closedAct);
    }

    void restore()
    {
        startLoading();//ローディング開始

        List<ItemTable> itemList = ItemTable.getIABShopItemList();

        // Becomes true only if at least one item is granted in the loop below.
        bool hitProduct = false;
        foreach (ItemTable itemInfo in itemList)
        {
            ItemModel item = GameManager.Instance.loadItem(itemInfo.id);//すでにアイテムを持っているか
            if (IAPManager.Instance.IsProductPurchased(itemInfo.productId))
            {//課金購入済みを確認
                // An item is granted only when the product is purchased and the player has no
                // record of it or a count of zero or less. For example, with two purchased
                // products, one owned with haveCount 1, only the other gets one added, and the
                // success message is shown.
                if (item == null || item.haveCount <= 0)
                {//所持アイテム登録されていない
                    GameManager.Instance.addItem(itemInfo.id, 1);
                    hitProduct = true;
                }
            }
        }

        if (hitProduct)
        {
            GameManager.Instance.showMessageDialog(canvas, null, LocalizeManager.Instance.Get("購入済の課金アイテムを\n復元しました。"));
        }
        else
        {
            GameManager.Instance.showMessageDialog(canvas, null, LocalizeManager.Instance.Get("復元する購入済課金アイテムがありません。"));
        }

        // The loop runs synchronously, so the lock is removed right after the result message is
        // requested.
        stopLoading();//ローディング終了
    }

    void startLoading()
    {
        //ロックブロック
        loadingLock.transform.SetParent(canvas.transform);
        // Centered on the canvas and, through SetAsLastSibling, drawn above its other children.
        loadingLock.transform.localPosition = new Vector3(0, 0, 0);
        loadingLock.gameObject.SetActive(true);
        loadingLock.transform.SetAsLastSibling();
        GameManager.Instance.startLoadingIndicator();
    }

    void stopLoading()
    {
        loadingLock.gameObject.SetActive(false);
        GameManager.Instance.stopLoadingIndicator();
    }

    /// <summary>
    /// Optional hook run just before the scene transfer to the title.
    /// </summary>
    public UnityEngine.Events.UnityAction beforeTransferAction = null;

    /// <summary>
    /// Shared by the help, settings and title actions. Their close callbacks reset it.
    /// </summary>
    private bool isBtnLock = false;
    private bool isJap;
    private bool isChn;
}
