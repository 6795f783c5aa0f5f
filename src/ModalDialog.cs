/*
 * Runs one modal window as a small state machine. show() measures the title and main contents,
 * computes targetDialogHeight, collapses the background to height 20 and enters OPEN. Update then
 * grows the background by one seventh of the target each frame, places the contents in the scroll
 * panel and fires showedAction after 0.1 s. disShow() enters CLOSE, and the background shrinks the
 * same way. At the end it returns the contents to rootObject, releases this object to
 * PrefabManager, calls GameManager.removeDialogList and fires closedAction after 0.1 s. While
 * idle, Escape and the close button both route through closeBtnAction if set, otherwise they play
 * a cancel sound and call disShow.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ModalDialog : MonoBehaviour
{
    //モーダルダイアログの動作
    //メモリを圧迫しないことを重視し、必要なときに作成、不必要のときに削除することにする

    public GameObject dialogBG;//ダイアログのBG
    public GameObject dialogContents;//ダイアログのコンテンツ部分
    public GameObject scrollPanel;//dialogContentsのスクロールの枠
    public GameObject rootObject;//mainContentsPanelを収容するルートオブジェクト
    public GameObject mainContentsPanel;//表示したい主コンテンツ。上2つはこれにより動的に作成される
    public ScrollRect scrollRect;//メインコンテンツ作成の際に何を表示するかが、わかるのは本クラスの外なので、必要になるかも
    public Button closeBtn;//必須ではないが、これを押したら閉じるというのを動いても押せるので
    public Text titleText;//タイトルが必要な場合
    private RectTransform dialogBGRect;//大きさが変わる場合などに何かと必要なので、
    /// <summary>
    /// Starts as NONE, the enum's first member, until show() sets OPEN.
    /// </summary>
    ModalDialog.ANIMATION_STATUS animeState ;//アニメーションの状態、open開始時stateにする
    public UnityEngine.Events.UnityAction showedAction;//表示完了後自動的に呼び出される。必要なら関数を登録
    public UnityEngine.Events.UnityAction closeBtnAction;//closebtnが押された時実行する処理。すぐに閉じたくない場合に必要
    public UnityEngine.Events.UnityAction closedAction;//閉じた後自動的に呼び出される。必要なら関数を登録

    //以下アニメーションのための設定
    const float ANIMATION_FRANE = 7;//アニメーションフレーム数
    /// <summary>
    /// Zero means the background's design size has not been captured yet. show() records it once.
    /// </summary>
    private Vector2 defaultDialogBGSize = Vector2.zero;//大きさのデフォルト
    /// <summary>
    /// Final background height for the current show, also used as the per-frame step base when
    /// closing.
    /// </summary>
    private float targetDialogHeight;
    private enum ANIMATION_STATUS
    {
        NONE,
        OPEN,
        CLOSE
    }

    void Update(){
        
        // Escape is ignored while the window is animating.
        if (animeState == ANIMATION_STATUS.NONE)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Only the last dialog in GameManager's list reacts, so Escape closes the stacked
                // dialogs one at a time.
                if (GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1] == this)
                {//最上位のダイアログの時だけ有効
                    if (closeBtnAction != null)
                    {
                        closeBtnAction();
                    }
                    else
                    {
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
                        disShow();
                    }
                }
            }
        }
        else{
            dialogAnimation();
        }
    }

    /// <summary>
    /// ダイアログを開く・閉じるアニメーション。
    /// </summary>
    void dialogAnimation()
    {
        float height = dialogBGRect.sizeDelta.y;
        switch (animeState)
        {
            case ANIMATION_STATUS.OPEN://開くとき
                // Each frame adds target/7. With a target of 700 the step is 100: heights go 20,
                // 120 … 620, and since 620+100 ≥ 700 the next frame snaps to exactly 700.
                if (height + targetDialogHeight / ANIMATION_FRANE >= targetDialogHeight)
                {//完了した
                    animeState = ANIMATION_STATUS.NONE;
                    dialogBGRect.sizeDelta = new Vector2(dialogBGRect.sizeDelta.x, targetDialogHeight);
                    //ダイアログをScrollパネルに入れてサイズを調整
                    mainContentsPanel.transform.SetParent(scrollPanel.transform);
                    // The contents are placed again at the scroll panel origin with unit scale
                    // once the window reaches full size.
                    mainContentsPanel.transform.localPosition = new Vector3(0, 0, 0);
                    mainContentsPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                    mainContentsPanel.transform.localScale = new Vector3(1, 1, 1);
                    if (showedAction != null)//呼び出す必要としているものがあればコールバック
                    {
                        GameManager.Instance.DelayAction(0.1f, showedAction);
                    }
                }
                else
                {
                    dialogBGRect.sizeDelta = new Vector2(dialogBGRect.sizeDelta.x, height + targetDialogHeight / ANIMATION_FRANE);//拡大アニメーション               
                }
                break;

            case ANIMATION_STATUS.CLOSE://閉じるとき
                // Closing ends once the next step would reach the 20 starting height.
                if (height - targetDialogHeight / ANIMATION_FRANE <= 20f)
                {//完了した
                    animeState = ANIMATION_STATUS.NONE;
                    //コンテンツの参加を外す、自分自身を削除する
                    if (mainContentsPanel != null && rootObject != null)
                    {
                        mainContentsPanel.transform.SetParent(rootObject.transform);
                    }
                    PrefabManager.Instance.ReleaseGameObject(gameObject);
                    GameManager.Instance.removeDialogList();
                    if (closedAction != null)//呼び出す必要としているものがあればコールバック
                    {
                        GameManager.Instance.DelayAction(0.1f, closedAction);
                    }
                    // Cleared so a later show of this instance does not call an old callback
                    // unless one is assigned again.
                    showedAction = null;
                }
                else
                {
                    dialogBGRect.sizeDelta = new Vector2(dialogBGRect.sizeDelta.x, height - targetDialogHeight / ANIMATION_FRANE);//圧縮アニメーション
                }
                break;
            case ANIMATION_STATUS.NONE:
            default:
                break;
        }
    }


    /// <summary>
    /// ダイアログを表示する。
    /// </summary>
    public void show()
    {
        dialogBGRect = dialogBG.transform.GetComponent<RectTransform>();
        RectTransform contentsRect = dialogContents.transform.GetComponent<RectTransform>();
        RectTransform scrollPanelRect = scrollPanel.transform.GetComponent<RectTransform>();

        // Captured only on the first show, so later shows start from the same design size.
        if (defaultDialogBGSize.Equals(Vector2.zero))
        {
            defaultDialogBGSize = dialogBGRect.sizeDelta;//設定されていない場合デフォルト値が小さくなっているので、取る必要ある
        }
        scrollRect.enabled = true;
        titleText.gameObject.SetActive(false);
        // Listeners from a previous show are removed so the added click handler does not pile up
        // on reuse.
        closeBtn.onClick.RemoveAllListeners();

        float titleHeight = 0;
        if (!string.IsNullOrEmpty(titleText.text))
        {//タイトルがTextにセットされている場合
            // The title is turned on only after a 0.05 s delay. Its height pushes the scroll panel
            // down by the same amount.
            GameManager.Instance.DelayAction(0.05f, () => { titleText.gameObject.SetActive(true); });//展開して画面外にいるのを見られない様にずらすため
            titleHeight = titleText.GetComponent<RectTransform>().sizeDelta.y;
            scrollPanelRect.anchoredPosition = new Vector2(0, -titleHeight);
        }
        else
        {
            scrollPanelRect.anchoredPosition = new Vector2(0, 0);
        }

        // For example, with contents 300 high, a default background of 600, a contents sizeDelta
        // of −100 and a 40 title, the result is 300−(600−100−40) = −160, so the target becomes
        // 440. Taller contents keep the default height and scroll instead.
        float contentsHeight = mainContentsPanel.GetComponent<RectTransform>().sizeDelta.y - (defaultDialogBGSize.y + contentsRect.sizeDelta.y - titleHeight);
        if (contentsHeight < 0)
        {
            targetDialogHeight = defaultDialogBGSize.y + contentsHeight;
        }
        else
        {
            targetDialogHeight = defaultDialogBGSize.y;
        }

        scrollPanelRect.sizeDelta = new Vector2(0, -titleHeight); //スクロールの枠はスクロールできるように調整
        // Every open animation starts from height 20, the same floor at which closing ends.
        dialogBGRect.sizeDelta = new Vector2 (defaultDialogBGSize.x, 20);//ダイアログの初期設定は20
        // Vertical position is half the target height, computed before the animation begins.
        dialogBGRect.anchoredPosition = new Vector2(0, targetDialogHeight / 2);//y位置は下側を基準にしているので、一番下を0に
        mainContentsPanel.transform.SetParent(scrollPanel.transform);
        mainContentsPanel.transform.localPosition = new Vector3(0, 0, 0);
        mainContentsPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        mainContentsPanel.transform.localScale = new Vector3(1, 1, 1);

        animeState = ANIMATION_STATUS.OPEN;

        if (closeBtnAction != null)
        {
            closeBtn.onClick.AddListener(() => {//カスタマイズされたクローズ
                // Clicks during an open or close animation are ignored.
                if (animeState != ANIMATION_STATUS.NONE)return;
                closeBtnAction();
            });
        }
        else
        {
            closeBtn.onClick.AddListener(() => {//通常閉じる場合
                if (animeState != ANIMATION_STATUS.NONE) return;
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
                disShow();
            });
        }

    }
    public void disShow()
    {
        animeState = ANIMATION_STATUS.CLOSE;//アニメーションステートを子クローズにする
        GameManager.Instance.DelayAction(0.05f, () => { titleText.gameObject.SetActive(false); });
        // Inertia is stopped and scrolling turned off so the contents do not move while the window
        // shrinks.
        scrollRect.StopMovement();//慣性を止める
        scrollRect.enabled = false;
    }

    public void disShow(UnityEngine.Events.UnityAction closedAction){
        // Replaces any previously stored closedAction before the close starts.
        this.closedAction = closedAction;
        disShow();
    }

}
