/*
 * Lets the player move from the current town scene to another or pick a dungeon, as a dialog of
 * five buttons. setButtonOnClick wires every button except the one for the current scene, which is
 * greyed out; the dungeon button is wired in every case. A scene button hides the open modal
 * through GameManager.disShowDialog and, in its callback, runs beforeTransferAction, clears the
 * list, releases this dialog and transfers to the target scene. The dungeon button checks the
 * partner's trip and condition, then either shows a message or swaps this dialog for a dungeon
 * list modal; confirming a dungeon closes two modals and transfers to it. isBtnLock is shared by
 * every action so a second press is ignored while one is being handled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 移動用ダイアログ
/// </summary>
public class MoveDialog : MonoBehaviour
{

    #region enum
    /// <summary>
    /// Names the scene the dialog is shown from; setButtonOnClick greys that button and gives it no
    /// listener, so pressing it does nothing.
    /// </summary>
    public enum SceneType
    {
        Office,
        Summon,
        Shop,
        Bar
    }
    #endregion

    #region field
    public Button barBtn;

    public Button officeBtn;

    public Button summonSceneBtn;

    public Button shopBtn;

    public Button dungeonBtn;

    public Text barBtnTxt;

    public Text officeBtnTxt;

    public Text summonSceneBtnTxt;

    public Text shopBtnTxt;

    public Text dungeonBtnTxt;

    /// <summary>
    /// Parent for message dialogs and modal dialogs, and the canvas handed to SceneManager for
    /// every transfer.
    /// </summary>
    public GameObject canvas;

    /// <summary>
    /// ダンジョン用list
    /// </summary>
    public ListDialog listDialogComponent;

    /// <summary>
    /// ダンジョンのmodal用
    /// モーダルが閉じた際の処理を保存
    /// </summary>
    private UnityEngine.Events.UnityAction closedAction;

    /// <summary>
    /// 遷移前の処理
    /// </summary>
    public UnityEngine.Events.UnityAction beforeTransferAction;

    /// <summary>
    /// ボタンロック管理
    /// オブジェクトを非表示・破棄した際にボタンが押されてるとやばい
    /// </summary>
    private bool isBtnLock = false;
    /// <summary>
    /// Language flags last applied to the labels; Update compares the live flags against these to
    /// detect a language switch.
    /// </summary>
    bool isJap;
    bool isChn;
    #endregion

    #region UnityFunction
    /// <summary>
    /// Caches the flags and localizes all five labels once; Update repeats the same steps whenever
    /// a flag no longer matches.
    /// </summary>
    void Start()
    {
        isJap = GameManager.Instance.isJapanese();
        isChn = GameManager.Instance.isChinese();
        barBtnTxt.text = LocalizeManager.Instance.Get("酒場");
        officeBtnTxt.text = LocalizeManager.Instance.Get("村はずれ");
        summonSceneBtnTxt.text = LocalizeManager.Instance.Get("召喚扉");
        shopBtnTxt.text = LocalizeManager.Instance.Get("よろず屋");
        dungeonBtnTxt.text = LocalizeManager.Instance.Get("ダンジョン");
    }
    void Update()
    {
        // Relabels only when either flag differs from the cached value, so a frame with no
        // language change costs just the two flag reads.
        if (isJap != GameManager.Instance.isJapanese() || isChn != GameManager.Instance.isChinese())
        {
            isJap = GameManager.Instance.isJapanese();
            isChn = GameManager.Instance.isChinese();
            barBtnTxt.text = LocalizeManager.Instance.Get("酒場");
            officeBtnTxt.text = LocalizeManager.Instance.Get("村はずれ");
            summonSceneBtnTxt.text = LocalizeManager.Instance.Get("召喚扉");
            shopBtnTxt.text = LocalizeManager.Instance.Get("よろず屋");
            dungeonBtnTxt.text = LocalizeManager.Instance.Get("ダンジョン");
        }
    }
    #endregion

    #region method
    /// <summary>
    /// ボタンのアクション登録
    /// </summary>
    /// <param name="scene"></param>
    public void setButtonOnClick(SceneType scene)
    {
        // Clearing every button first lets this method be called again with another scene; without
        // it, each call would stack another listener and one click would run the action several
        // times.
        officeBtn.onClick.RemoveAllListeners();
        summonSceneBtn.onClick.RemoveAllListeners();
        shopBtn.onClick.RemoveAllListeners();
        barBtn.onClick.RemoveAllListeners();
        dungeonBtn.onClick.RemoveAllListeners();
        dungeonBtn.onClick.AddListener(dungeonBtnAction);
        // Resets every button to white so a button greyed by an earlier call does not stay grey
        // after the scene changes.
        officeBtn.image.color  = new Color(1f,1f, 1f, 1f);
        summonSceneBtn.image.color = new Color(1f, 1f, 1f, 1f);
        shopBtn.image.color  = new Color(1f,1f, 1f, 1f);
        barBtn.image.color  = new Color(1f,1f, 1f, 1f);
        dungeonBtn.image.color  = new Color(1f,1f, 1f, 1f);
        // Example: Shop wires office, summon and bar, leaves shop without a listener and tints it
        // 0.6 grey; the dungeon listener added above applies to all four cases.
        switch (scene)
        {
            case SceneType.Office:
                summonSceneBtn.onClick.AddListener(this.summonBtnAction);
                shopBtn.onClick.AddListener(this.shopBtnAction);
                barBtn.onClick.AddListener(this.barBtnAction);
                officeBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1f);
                break;

            case SceneType.Summon:
                officeBtn.onClick.AddListener(this.officeBtnAction);
                shopBtn.onClick.AddListener(this.shopBtnAction);
                barBtn.onClick.AddListener(this.barBtnAction);
                summonSceneBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1f);
                break;

            case SceneType.Shop:
                officeBtn.onClick.AddListener(this.officeBtnAction);
                summonSceneBtn.onClick.AddListener(this.summonBtnAction);
                barBtn.onClick.AddListener(this.barBtnAction);
                shopBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1f);
                break;

            case SceneType.Bar:
                officeBtn.onClick.AddListener(this.officeBtnAction);
                summonSceneBtn.onClick.AddListener(this.summonBtnAction);
                shopBtn.onClick.AddListener(this.shopBtnAction);
                barBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1f);
                break;
        }
    }

    #region action
    /// <summary>
    /// 村はずれのボタンアクション
    /// </summary>
    private void officeBtnAction()
    {
        //ボタンロックチェック
        if (this.isBtnLock)
        {
            // A press while the lock is held is dropped without sound or action.
            return;
        }

        //ボタン押下ロック開始
        this.isBtnLock = true;

        //効果音再生
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // disShowDialog hides the current modal; the transfer steps sit in its callback so they
        // run only once the modal is gone, in this order: beforeTransferAction, list cleanup,
        // release of this dialog, scene transfer.
        GameManager.Instance.disShowDialog(() =>
        {
            if (this.beforeTransferAction != null)
            {
                beforeTransferAction();
            }
            //一覧を片付ける
            listDialogComponent.clearListDialog();

            PrefabManager.Instance.ReleaseGameObject(this.gameObject);
            SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
        });

        // The lock is cleared as soon as disShowDialog returns, whether or not its callback has
        // run by then.
        this.isBtnLock = false;
    }

    /// <summary>
    /// 酒場のボタンアクション
    /// </summary>
    private void barBtnAction()
    {
        //ボタンロックチェック
        if (this.isBtnLock)
        {
            return;
        }

        //ボタン押下ロック開始
        this.isBtnLock = true;

        //効果音再生
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        GameManager.Instance.disShowDialog(() =>
        {
            if (this.beforeTransferAction != null)
            {
                beforeTransferAction();
            }
            //一覧を片付ける
            listDialogComponent.clearListDialog();

            PrefabManager.Instance.ReleaseGameObject(this.gameObject);
           // The four scene actions differ only in the scene name and the background path passed
           // to transfer.
           SceneManager.Instance.transfer(canvas, "BarScene", "2DFantasyArt/background/background_11");
            
        });

        this.isBtnLock = false;
    }

    /// <summary>
    /// 召喚扉のボタンアクション
    /// </summary>
    private void summonBtnAction()
    {
        //ボタンロックチェック
        if (this.isBtnLock)
        {
            return;
        }

        //ボタン押下ロック開始
        this.isBtnLock = true;

        //効果音再生
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        GameManager.Instance.disShowDialog(() =>
        {
            if (this.beforeTransferAction != null)
            {
                beforeTransferAction();
            }
            //一覧を片付ける
            listDialogComponent.clearListDialog();

            PrefabManager.Instance.ReleaseGameObject(this.gameObject);

            SceneManager.Instance.transfer(canvas, "SummonScene", "2DFantasyArt/background/background_29");
        });

        this.isBtnLock = false;
    }

    /// <summary>
    /// 商店のボタンアクション
    /// </summary>
    private void shopBtnAction()
    {
        //ボタンロックチェック
        if (this.isBtnLock)
        {
            return;
        }

        //ボタン押下ロック開始
        this.isBtnLock = true;

        //効果音再生
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        GameManager.Instance.disShowDialog(() =>
        {

            if (this.beforeTransferAction != null)
            {
                beforeTransferAction();
            }
            //一覧を片付ける
            listDialogComponent.clearListDialog();

            PrefabManager.Instance.ReleaseGameObject(this.gameObject);
            SceneManager.Instance.transfer(canvas, "ShopScene", "2DFantasyArt/background/background_34");

        });

        this.isBtnLock = false;
    }
    /// <summary>
    /// ダンジョンのボタンアクション
    /// </summary>
    private void dungeonBtnAction()
    {
        //ボタンロックチェック
        if (this.isBtnLock)
        {
            return;
        }

        //ボタン押下ロック開始
        this.isBtnLock = true;

        //効果音再生
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // パートナー情報取得
        CharacterModel partnerData = GameManager.Instance.loadPartner();

        // 状態取得
        CharacterModel.CONDITION_TYPE condition = partnerData.getConditionType();

        // A non-null tripEndTime is checked before the condition, so a partner on a trip gets the
        // trip message even when injured; isRestTrip selects the treatment text over the
        // expedition text.
        if (partnerData.tripEndTime != null)
        {
            if (partnerData.isRestTrip)
            {
                GameManager.Instance.showMessageDialog(this.canvas,
                    null,
                    partnerData.getName() + LocalizeManager.Instance.Get("は\n現在治療中です。"));
            }
            else
            {
                GameManager.Instance.showMessageDialog(this.canvas,
                    null,
                    partnerData.getName() + LocalizeManager.Instance.Get("は\n現在遠征中です。"));
            }
        }
        else if (condition.Equals(CharacterModel.CONDITION_TYPE.INJURY))
        {
            // An injured partner cannot leave; only this message is shown and the dialog stays
            // open.
            GameManager.Instance.showMessageDialog(this.canvas,
                null,
                partnerData.getName() + LocalizeManager.Instance.Get("は負傷しています。\nダンジョンに出発できません。"));
        }
        else
        {
            //モーダルが閉じた際の処理を保存
            closedAction = GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].closedAction;

            //モーダルを非表示にする
            GameManager.Instance.disShowDialog(() =>
            {
                // Before hiding, closedAction was read from the last entry of modalDialogList, so
                // that list must be non-empty here; showDungeonList reruns that saved action when
                // the dungeon list closes, taking over what closing this dialog would have done.
                PrefabManager.Instance.ReleaseGameObject(this.gameObject);
                this.showDungeonList();
            });
        }

        // Reached by all three branches, so the lock is released whether a message was shown or
        // the list was opened.
        this.isBtnLock = false;
    }

    /// <summary>
    /// ダンジョン一覧ダイアログ作成
    /// </summary>
    private void showDungeonList()
    {
        // The list component is reused, so it is reactivated and emptied before rows are added.
        this.listDialogComponent.gameObject.SetActive(true);

        //一旦リストセルを全て削除する
        listDialogComponent.clearListDialog();

        // Running total of the added cells' heights, used after the loop to size the list.
        float height = 0;

        // Rows are read in table order, and the loop stops after the first dungeon whose boss is
        // not yet killed. Example: rows A, B, C with only A's boss killed lists A and B; C stays
        // hidden until B's boss is killed.
        DataTable dungeonList = SQLiteManager.Instance.getDataTable("dungeon");
        foreach (DataRow dungeonRow in dungeonList.Rows)
        {
            DungeonTable dungeon = new DungeonTable(dungeonRow);
            // Each cell is placed at the running height, which stacks cells one below the other.
            GameObject newTextImageListCell = listDialogComponent.addImageTextButtonListCell(height);
            ImageTextButtonListCell showListCellComponent = newTextImageListCell.GetComponent<ImageTextButtonListCell>();
            string additionalInfo = string.Empty;
            // Killed bosses get a localized note in the cell's extra text; other cells keep an
            // empty string.
            if (GameManager.Instance.existKilledMonster(dungeon.bossId))
            {
                additionalInfo = LocalizeManager.Instance.Get("ボス討伐済");
            }
            // The callback runs when a cell is pressed and opens a confirmation modal for that
            // cell's dungeon.
            showListCellComponent.initCellParameter(dungeon.id,
                dungeon.name,
                dungeon.detail,
                additionalInfo,
                dungeon.image + "_icon",
                (ImageTextButtonListCell listCell) =>
            {
                //ボタンロックチェック
                if (this.isBtnLock)
                {
                    return;
                }

                //ボタン押下ロック開始
                this.isBtnLock = true;

                // The dungeon is rebuilt from the pressed cell's id, so the confirmation and
                // transfer use the cell's own row, not the loop variable.
                DungeonTable tmpDungeon = new DungeonTable(listCell.id);
                ConfirmDialogView createDialog;     // 確認ダイアログ
                // Japanese and Chinese messages are built by concatenation in those languages;
                // every other language gets the English sentence.
                if (GameManager.Instance.isJapanese())
                {
                    createDialog = GameManager.Instance.createConfirmDialog(
                        tmpDungeon.name + "\nに向かいますか？",
                        LocalizeManager.Instance.Get("出発する"));
                }
                else if(GameManager.Instance.isChinese())
                {
                    createDialog = GameManager.Instance.createConfirmDialog(
                        "要去" + tmpDungeon.name + "吗？",
                        LocalizeManager.Instance.Get("出発する"));
                }
                else
                {
                    createDialog = GameManager.Instance.createConfirmDialog(
                        tmpDungeon.name + "\nDo you go to the dungeon?",
                        LocalizeManager.Instance.Get("出発する"));
                }
                //閉じた際の動作
                UnityEngine.Events.UnityAction closedAct = () =>
                {
                    // Releases the confirm dialog's object; used both as the modal's close handler
                    // and directly on the transfer path.
                    PrefabManager.Instance.ReleaseGameObject(createDialog.gameObject);
                };

                // The confirm button takes the lock again, since the list-cell handler released it
                // once the modal was shown.
                createDialog.singleBtn.onClick.AddListener(() =>
                {
                    //ボタンロックチェック
                    if (this.isBtnLock)
                    {
                        return;
                    }

                    //ボタン押下ロック開始
                    this.isBtnLock = true;

                    //効果音再生
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                    // Each disShow acts on the last entry of modalDialogList at the time it runs:
                    // the outer one closes the confirm modal, and inside its callback the new last
                    // entry is the dungeon list. This relies on the list modal sitting directly
                    // below the confirm modal.
                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                    {
                        //ダンジョン一覧を消す(2つ上の階層)
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                        {
                            // The confirm dialog is released explicitly because this path closes
                            // it by disShow instead of through its close handler.
                            closedAct();
                            if (this.beforeTransferAction != null)
                            {
                                beforeTransferAction();
                            }

                            //リストセルを全て削除する
                            listDialogComponent.clearListDialog();
                            //リストセルを非表示にしておく
                            listDialogComponent.gameObject.SetActive(false);

                            //ダンジョンの情報を保存
                            DungeonDataModel dungeonData = new DungeonDataModel(listCell.id);
                            // Dungeon data is stored before transferDungeon so it is in place when
                            // the dungeon scene loads.
                            GameManager.Instance.setDungeonData(dungeonData);

                            // The lock is released only after the transfer call, so the confirm
                            // button cannot start a second transfer while the two modals are
                            // closing.
                            SceneManager.Instance.transferDungeon(canvas, tmpDungeon);

                            //ボタン押下ロック解除
                            this.isBtnLock = false;
                        });
                    });
                });

                //モーダルダイアログ表示
                GameManager.Instance.showDialog(
                    GameManager.Instance.createModalDialog(this.canvas,
                        null,
                        createDialog.gameObject,
                        null),
                    closedAct);

                //ボタン押下ロック解除
                this.isBtnLock = false;
            });
            // Added after the cell is placed, so the next cell starts just below this one.
            height += newTextImageListCell.GetComponent<RectTransform>().sizeDelta.y;

            //最終討伐済ダンジョンまで確認したら抜ける
            if (!GameManager.Instance.existKilledMonster(dungeon.bossId))
            {
                // The break comes after the cell is added, so the first dungeon with a living boss
                // is still listed.
                break;
            }
        }

        // The list's height becomes the summed cell heights; its width is left as it was.
        RectTransform rect = (RectTransform)this.listDialogComponent.gameObject.transform;
        rect.sizeDelta = new Vector3(rect.sizeDelta.x, height);
        // The close handler hides the list and then runs the closedAction saved by
        // dungeonBtnAction, if any.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas,
            this.gameObject,
            this.listDialogComponent.gameObject,
            LocalizeManager.Instance.Get("【ダンジョン一覧】")),
            () =>
            {
                this.listDialogComponent.gameObject.SetActive(false);
                if (this.closedAction != null)
                {
                    closedAction();
                }
            });
    }

    #endregion

    #endregion
}
