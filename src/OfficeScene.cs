/*
 * Runs a scene where the player's partner stands on screen and a footer of five buttons opens
 * status, equipment, expedition, item and move menus. Start loads the partner, wires the footer
 * and character callbacks, and shows the partner with a repeating message, or an empty stand while
 * the partner is away. Each menu fills the shared ListDialog with one cell per member or item,
 * sizes it to the summed cell heights and opens it as a modal through GameManager; tapping a cell
 * closes the top modal and opens the next step. The isBtnLock flag keeps menus from overlapping
 * and is released by the builders or by dialog close callbacks. Expeditions fetch UTC time once,
 * Update advances it locally for a countdown, and ending or cancelling a trip transfers to
 * OfficeScene again.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


/// <summary>
/// A MonoBehaviour whose public fields are scene references that this class reads but never
/// assigns; the private fields hold the per-scene lock, the partner and the expedition countdown
/// state.
/// </summary>
public class OfficeScene : MonoBehaviour {

    // Animator "emotion" の値 (DungeonScene と同じ)
    private enum EMOTION : int { DEF = 0, LOVE, GLAD, YES, HAPPY, USUAL, SAD, CRY, INJURY }
    //タッチエフェクト
    public ParticleSystem touchEffect;
    /// <summary>
    /// Parent passed to every modal, the move dialog and each SceneManager.transfer call made from
    /// this class.
    /// </summary>
    public GameObject canvas;

    //スタンドキャラ
    public StandCharacter standCharacter;
    /// <summary>
    /// Turned on in Start only when the partner's love type is LOVE; nothing in this class turns it
    /// off again.
    /// </summary>
    public GameObject charaEmit;
    /// <summary>
    /// Its integer parameter "emotion" takes EMOTION values. The object is shown only after a
    /// character tap, and it is hidden again by the two-second timer or by Update when a modal
    /// opens.
    /// </summary>
    public Animator emotion_anime;
    /// <summary>
    /// The sprite is set to null each time the emotion object is hidden, so no old face is visible
    /// when the object is next activated.
    /// </summary>
    public SpriteRenderer emotion;

    //ヘッダー
    public Header header;

    //フッタ
    public Button footerBtn1;
    public Button footerBtn2;
    public Button footerBtn3;
    public Button footerBtn4;
    public Button footerBtn5;
    /// <summary>
    /// These five labels are filled from localization keys in Start; the buttons themselves get
    /// their click handlers there too.
    /// </summary>
    public Text footerBtn1Txt;
    public Text footerBtn2Txt;
    public Text footerBtn3Txt;
    public Text footerBtn4Txt;
    public Text footerBtn5Txt;

    //ステータスダイアログ
    public GameObject statusDialog;
    /// <summary>
    /// Receives a single localized string in Start whose rows are separated by newlines; status
    /// receives the text that Common.getPartnerStatus builds for the tapped member.
    /// </summary>
    public Text statusTitle;
    public Text status;
    /// <summary>
    /// Its listeners are replaced each time a member is chosen in the status list, so it acts on
    /// the member whose status was opened last.
    /// </summary>
    public Button skillBtn;
    public Text skillBtnTxt;

    //一時的
    public Button debugBtn;

    //リストダイアログ
    public ListDialog listDialogComponent;

    /// <summary>
    /// Guard against overlapping taps: each footer and list handler returns at once while it is
    /// true. The synchronous menu builders and dialog close callbacks clear it, and the paths that
    /// end in a scene transfer set it true again so nothing can be tapped during the transfer.
    /// </summary>
    private bool isBtnLock = false;

    /// <summary>
    /// Loaded once in Start and reused by the message, emotion and skill code; the member lists
    /// fetch other members by id through loadMember.
    /// </summary>
    private CharacterModel partner;

    /// <summary>
    /// UTC time from GameManager.getUTCDateTime, then advanced in Update by each frame's deltaTime.
    /// It is null before a fetch, when the fetch fails, and after the expedition dialogs close;
    /// Update runs the countdown only while this and trippingMember are both set.
    /// </summary>
    private DateTime? ntpTime;
    /// <summary>
    /// The member found on an expedition that is not a rest trip during the latest
    /// showTripMemberList scan, or null when none was found; cancelTrip, tripResult and
    /// trippingTextStr act on it.
    /// </summary>
    private CharacterModel trippingMember;
    /// <summary>
    /// Message text of the open countdown dialog. Update rewrites it once per second, and the
    /// dialog's close action sets it to null so Update stops writing to a dialog that has been
    /// released.
    /// </summary>
    private HyphenationJpn trippingText;
    /// <summary>
    /// Cancel button of the countdown dialog. Update dims it and removes its listeners once the
    /// remaining time reaches zero, and the close action restores full opacity before the prefab is
    /// released.
    /// </summary>
    private Button trippingBtn;
    /// <summary>
    /// Active only from the moment the UTC time request is sent until its callback runs, so the
    /// expedition flow cannot be started twice while the request is pending.
    /// </summary>
    public Button loadingLockBtn;

    /// <summary>
    /// Sets up the scene once: localized labels first, then the partner, the header, the footer
    /// handlers and the stand callbacks. The stand's start and end callbacks lock the footer and
    /// header only while a balloon message is playing.
    /// </summary>
    void Start() {
        debugBtn.gameObject.SetActive(false);

        footerBtn1Txt.text = LocalizeManager.Instance.Get("ステータス");
        footerBtn2Txt.text = LocalizeManager.Instance.Get("装備");
        footerBtn3Txt.text = LocalizeManager.Instance.Get("遠征");
        footerBtn4Txt.text = LocalizeManager.Instance.Get("アイテム");
        footerBtn5Txt.text = LocalizeManager.Instance.Get("場所移動");

        skillBtnTxt.text = LocalizeManager.Instance.Get("スキル詳細");

        // A single localization key holding every status row label separated by newlines, fetched
        // as one string for the title column.
        statusTitle.text = LocalizeManager.Instance.Get("名前\nLv\nHP\nMP\n攻撃力\n防御力\n魔力\n敏捷\n固有スキル\n装備\n出身\n属性\n状態\n親愛度\n次のレベルまで");

        partner = GameManager.Instance.loadPartner();
        // A partner at zero or fewer HP gets addHp(1) on entering this scene; for example hp 0
        // goes through addHp(1) before any message or status is shown.
        if (partner.hp <= 0) {
            partner.addHp(1);
        }

        header.setHeaderStatus();
        // Empties the shared list dialog before the header starts a transfer, the same cleanup the
        // move dialog's beforeTransferAction does.
        header.beforeTransferAction = delegate () {
            listDialogComponent.clearListDialog();
        };


        footerBtn1.onClick.AddListener(footerBtnAction1);
        footerBtn2.onClick.AddListener(footerBtnAction2);
        footerBtn3.onClick.AddListener(footerBtnAction3);
        footerBtn4.onClick.AddListener(footerBtnAction4);
        footerBtn5.onClick.AddListener(footerBtnAction5);

        // While the stand plays a balloon message, setBtnLock(true) dims the footer and locks the
        // header; the end callback reverses it.
        standCharacter.messageStartAction = delegate () {
            setBtnLock(true);
        };
        standCharacter.messageEndAction = delegate () {
            setBtnLock(false);
        };

        // A non-null tripEndTime means the partner is away on an expedition or a rest trip. Only a
        // partner at home gets an image, the LOVE effect, the message loop and the achievement
        // check.
        if (partner.tripEndTime == null) {
            CharacterTable partnerTable = partner.getTable();
            standCharacter.setCharaImage(Resources.Load<Sprite>(partnerTable.image));

            if (partner.getLoveType() == CharacterModel.LOVE_TYPE.LOVE) {
                charaEmit.SetActive(true);
            }

            setPartnerMessage();


			// The achievement is reported at 100 percent only when the partner has reached
			// Common.MAX_LEVEL, the build is not the China one, the achievement is found and it is
			// still locked; the result callback ignores the success flag.
			if (partner.level >= Common.MAX_LEVEL && !GameManager.IsChina()) {
                Achievement achievement = PlayGamesPlatform.Instance.GetAchievement("YOUR_ACHIEVEMENT_ID");
                if (achievement != null) {
                    if (!achievement.IsUnlocked) {
                        PlayGamesPlatform.Instance.ReportProgress("YOUR_ACHIEVEMENT_ID", 100d, (bool success) => { });
                    }
                }
            }
        }
        else {
            // With the partner away, the stand shows no image, its close action is removed and its
            // messages are cleared, so closing a balloon cannot start the message loop.
            standCharacter.setCharaImage(null);
            standCharacter.balloonCloseAction = null;
            standCharacter.clearMessage();
        }
    }

    /// <summary>
    /// For Japanese and Chinese, queues one partner line and sets the balloon close action to call
    /// this method again, so each closed balloon queues a fresh random line. Other languages get
    /// tap-for-emotion instead. Also called after the move menu closes and after an item is used;
    /// the early return keeps an absent partner silent.
    /// </summary>
    private void setPartnerMessage() {
        if (partner.tripEndTime != null) {
            return;
        }
        CharacterTable partnerTable = partner.getTable();
        if (GameManager.Instance.isJapanese() || GameManager.Instance.isChinese()) {
            // In the message mode the character tap action is cleared, so tapping the partner does
            // not start the emotion animation.
            standCharacter.setCharacterBtnAction(null);

            string partnerMessage;
            // An injured partner always gets the injury line. Otherwise Random.Range(0, 3) yields
            // 0, 1 or 2 because the integer upper bound is exclusive, and each value picks one of
            // the three lines; the default label only completes the switch.
            if (partner.injury) {
                partnerMessage = partnerTable.messageInjury;
            }
            else {
                switch (UnityEngine.Random.Range(0, 3)) {
                    case 0:
                        partnerMessage = partnerTable.message1;
                        break;
                    case 1:
                        partnerMessage = partnerTable.message2;
                        break;
                    case 2:
                    default:
                        partnerMessage = partnerTable.message3;
                        break;
                }
            }

            // The close action is removed before clearing and set again only after the new line is
            // queued, so the clear step runs with no close action attached.
            standCharacter.balloonCloseAction = null;
            standCharacter.clearMessage();
            standCharacter.messageList.Add(partnerMessage);
            standCharacter.balloonCloseAction = delegate () {
                setPartnerMessage();
            };
        }
        else {
            setOnClickEmotion();
        }
    }

    /// <summary>
    /// Arms a one-shot tap on the partner: the tap shows an emotion, replaces itself with an empty
    /// action, and after two seconds resets the parameter to 0, hides the object and calls this
    /// method again to re-arm.
    /// </summary>
    private void setOnClickEmotion() {

        standCharacter.setCharacterBtnAction(delegate () {

            emotion_anime.gameObject.SetActive(true);
            emotionAnime();

            //２秒間はクリックしないように、再セットする
            standCharacter.setCharacterBtnAction(delegate () {
            });

            // The delay always runs its reset and re-arm, even when Update has already hidden the
            // emotion because a modal opened in the meantime.
            GameManager.Instance.DelayAction(2.0f, delegate () {
                emotion_anime.SetInteger("emotion", 0);
                emotion.sprite = null;
                emotion_anime.gameObject.SetActive(false);
                setOnClickEmotion();

            });
        });
    }

    /// <summary>
    /// Picks the emotion value from the partner's state. INJURY condition wins outright. Otherwise
    /// Random.Range(0, 10) gives 0 to 9: values 5 to 9 use the condition table below, values 0 to 4
    /// use the love type.
    /// </summary>
    private void emotionAnime() {
        if (partner.getConditionType() == CharacterModel.CONDITION_TYPE.INJURY) {

            emotion_anime.SetInteger("emotion", (int)EMOTION.INJURY);
        }
        else {
            //返事をする確率は50%
            if (UnityEngine.Random.Range(0, 10) >= 5) {
                // Condition table: GOOD shows HAPPY, NORMAL shows USUAL, HUNGRY shows SAD and
                // VERY_HUNGRY shows CRY. A condition outside these four leaves the parameter at
                // its previous value, which setOnClickEmotion resets to 0 after each tap.
                switch (partner.getConditionType()) {
                    case CharacterModel.CONDITION_TYPE.GOOD:
                        emotion_anime.SetInteger("emotion", (int)EMOTION.HAPPY);
                        break;
                    case CharacterModel.CONDITION_TYPE.NORMAL:
                        emotion_anime.SetInteger("emotion", (int)EMOTION.USUAL);
                        break;
                    case CharacterModel.CONDITION_TYPE.HUNGRY:
                        emotion_anime.SetInteger("emotion", (int)EMOTION.SAD);
                        break;
                    case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
                        emotion_anime.SetInteger("emotion", (int)EMOTION.CRY);
                        break;
                }
            }
            else {
                // LOVE shows LOVE, LIKE and TRUST share GLAD, FRIEND shows YES; any other love
                // type falls back to the same condition table as the other branch.
                switch (partner.getLoveType()) {
                    case CharacterModel.LOVE_TYPE.LOVE:
                        emotion_anime.SetInteger("emotion", (int)EMOTION.LOVE);
                        break;
                    case CharacterModel.LOVE_TYPE.LIKE:
                    case CharacterModel.LOVE_TYPE.TRUST:
                        emotion_anime.SetInteger("emotion", (int)EMOTION.GLAD);
                        break;
                    case CharacterModel.LOVE_TYPE.FRIEND:
                        emotion_anime.SetInteger("emotion", (int)EMOTION.YES);
                        break;
                    default:
                        switch (partner.getConditionType()) {
                            case CharacterModel.CONDITION_TYPE.GOOD:
                                emotion_anime.SetInteger("emotion", (int)EMOTION.HAPPY);
                                break;
                            case CharacterModel.CONDITION_TYPE.NORMAL:
                                emotion_anime.SetInteger("emotion", (int)EMOTION.USUAL);
                                break;
                            case CharacterModel.CONDITION_TYPE.HUNGRY:
                                emotion_anime.SetInteger("emotion", (int)EMOTION.SAD);
                                break;
                            case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
                                emotion_anime.SetInteger("emotion", (int)EMOTION.CRY);
                                break;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Runs each frame: the expedition countdown, the touch particle and hiding the emotion while a
    /// modal is open.
    /// </summary>
    void Update() {
        //遠征カウントダウン
        if (ntpTime != null && trippingMember != null) {
            // The fetched time is advanced by the frame's deltaTime, so the countdown follows
            // local frame time after the single fetch. The text is rebuilt only when the Second
            // field changes: 10:00:05.9 plus 0.2 s gives 10:00:06.1, seconds go from 5 to 6 and
            // the text refreshes once; a 0.016 s step inside the same second does nothing.
            DateTime befNtpTime = (DateTime)ntpTime;
            ntpTime = ((DateTime)ntpTime).AddSeconds(Time.deltaTime);
            if (trippingText != null && !((DateTime)ntpTime).Second.Equals(befNtpTime.Second)) {
                long remainTime = trippingMember.tripRemainSecond((DateTime)ntpTime);
                trippingText.SetText(trippingTextStr(remainTime));
                // When the remaining time reaches zero, the cancel button is dimmed to 0.4 alpha
                // and loses its listeners, so only closing the dialog is left; the close callback
                // then finds no time remaining and runs tripResult.
                if (remainTime <= 0 && trippingBtn != null) {
                    trippingBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
                    trippingBtn.onClick.RemoveAllListeners();
                }
            }
        }

        // Each left click or touch-down clears and replays the touch particle at the pointer,
        // placed at depth 5 from the main camera through ScreenToWorldPoint.
        if (Input.GetMouseButtonDown(0)) {
            touchEffect.Clear();
            touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5.0f));
            touchEffect.Play();
        }

        //モーダルダイアログが開いている間は表情を消す
        if (GameManager.Instance.modalDialogList.Count > 0 && emotion_anime.gameObject.activeSelf) {
            // This check runs every frame, so a modal opened during the two-second emotion window
            // hides the face at once.
            emotion_anime.SetInteger("emotion", (int)EMOTION.DEF);
            emotion.sprite = null;
            emotion_anime.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Footer handlers 1, 2 and 4 share one pattern: return if locked, lock, play the decision
    /// sound, build and open the menu synchronously, then unlock. The builders also clear the lock
    /// themselves before returning.
    /// </summary>
    private void footerBtnAction1() {
        if (isBtnLock) return;
        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        showStatusMemberList();
        isBtnLock = false;
    }

    private void footerBtnAction2() {
        if (isBtnLock) return;
        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        showEquipMemberList();
        isBtnLock = false;
    }

    /// <summary>
    /// Unlike the other footer handlers this one leaves the lock set: showTripMemberList waits on
    /// an asynchronous time request and clears the lock in its callback or in its dialogs' close
    /// actions.
    /// </summary>
    private void footerBtnAction3() {
        if (isBtnLock) return;
        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        showTripMemberList();
    }

    private void footerBtnAction4() {
        if (isBtnLock) return;
        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        showUseItemMemberList();
        isBtnLock = false;
    }

    /// <summary>
    /// Opens the move dialog from a pooled prefab. The partner's message loop is stopped while the
    /// dialog is open; its close callback returns the prefab to PrefabManager, clears the lock and
    /// restarts the partner message, so the lock stays set while the dialog is open.
    /// </summary>
    private void footerBtnAction5() {
        if (isBtnLock) return;
        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        GameObject moveDialogPrefab = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/MoveDialog") as GameObject, Vector3.zero, Quaternion.identity);
        MoveDialog moveDialog = moveDialogPrefab.GetComponent<MoveDialog>();
        moveDialog.canvas = canvas;
        moveDialog.setButtonOnClick(MoveDialog.SceneType.Office);
        // Empties the shared list before a move, matching the header's beforeTransferAction.
        moveDialog.beforeTransferAction = delegate () {
            listDialogComponent.clearListDialog();
        };
        standCharacter.balloonCloseAction = null;
        standCharacter.clearMessage();
        GameManager.Instance.showDialog(
            GameManager.Instance.createModalDialog(canvas, gameObject, moveDialogPrefab, LocalizeManager.Instance.Get("【移動メニュー】")),
            delegate () {
                PrefabManager.Instance.ReleaseGameObject(moveDialogPrefab);

                isBtnLock = false;

                setPartnerMessage();
            }
        );


    }

    /// <summary>
    /// Lists every member. Each cell is added with the running total of earlier cell heights, and
    /// the container height is then set to the full total; for example three cells 120 high receive
    /// 0, 120 and 240, and the container becomes 360 high.
    /// </summary>
    private void showStatusMemberList() {
        listDialogComponent.clearListDialog();

        float imageTextButtonListHeight = 0f;
        foreach (CharacterModel member in GameManager.Instance.nowData.memberList()) {
            GameObject imageTextButtonListCellClone = listDialogComponent.addImageTextButtonListCell(imageTextButtonListHeight);
            ImageTextButtonListCell imageTextButtonListCell = imageTextButtonListCellClone.GetComponent<ImageTextButtonListCell>();

            string tagStr = string.Empty;
            string detailStr = "  HP " + member.hp.ToString() + "/" + member.maxHp.ToString() + "\n  MP " + member.mp.ToString() + "/" + member.maxMp.ToString();
            // The partner is loaded again for each member and only its id is compared, so just the
            // partner's cell gets the partner tag.
            if (member.id == GameManager.Instance.loadPartner().id) {
                tagStr = LocalizeManager.Instance.Get("パートナー");
            }

            imageTextButtonListCell.initCellParameter(
                    member.id,
                    member.getName() + "  (Lv " + member.level.ToString() + ")",
                    detailStr,
                    tagStr,
                    member.getTable().image + "_icon",
                    delegate (ImageTextButtonListCell listCell) {
                        // A tap first closes the topmost modal, which is this member list, and
                        // only in disShow's callback loads the member by id, fills the status text
                        // and opens the status dialog.
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                            CharacterModel selectMember = GameManager.Instance.loadMember(listCell.id);
                            status.text = Common.getPartnerStatus(selectMember);
                            // Old listeners are removed first; without this each earlier tap would
                            // leave a handler that calls skillBtnAction for a member shown before.
                            skillBtn.onClick.RemoveAllListeners();
                            skillBtn.onClick.AddListener(() =>
                            {
                                skillBtnAction(selectMember);
                            });
                            GameManager.Instance.showDialog(
                                GameManager.Instance.createModalDialog(canvas, gameObject, statusDialog, LocalizeManager.Instance.Get("【ステータス】"))
                            );
                        });
                    }
                );
            imageTextButtonListHeight += ((RectTransform)imageTextButtonListCellClone.transform).sizeDelta.y;
        }

        RectTransform rectTransform = (RectTransform)listDialogComponent.gameObject.transform;
        rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, imageTextButtonListHeight, 0);

        GameManager.Instance.showDialog(
            GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【ステータス】"))
        );

        isBtnLock = false;
    }

    /// <summary>
    /// Opens the expedition flow. A single asynchronous UTC time fetch decides the branch: with a
    /// member already away, it shows a forced-return offer, a live countdown or the results;
    /// otherwise it shows the member list that leads to showDungeonList.
    /// </summary>
    private void showTripMemberList() {
        //探索済みのダンジョンがあるかチェック
        DataTable dungeonSQL = SQLiteManager.Instance.getDataTable("dungeon");
        // Only the first row of the dungeon table is checked: when its boss has no recorded kill,
        // no expedition is offered and the lock is released.
        DungeonTable lastDungeon = new DungeonTable(dungeonSQL.Rows[0]);
        if (!GameManager.Instance.existKilledMonster(lastDungeon.bossId)) {
            GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("攻略済みのダンジョンが\nありません。"));
            isBtnLock = false;
            return;
        }

        listDialogComponent.clearListDialog();

        float imageTextButtonListHeight = 0f;
        // Reset before the scan so a member found on an earlier open is not carried over.
        trippingMember = null;
        foreach (CharacterModel member in GameManager.Instance.nowData.memberList()) {
            // The first member on an expedition that is not a rest trip ends the scan. Cells built
            // before that stay in the list, but this path never shows the list, because the
            // callback goes to the forced-return offer, the countdown or the results instead.
            if (member.tripEndTime != null && !member.isRestTrip) {
                trippingMember = member;
                break;
            }

            GameObject imageTextButtonListCellClone = listDialogComponent.addImageTextButtonListCell(imageTextButtonListHeight);
            ImageTextButtonListCell imageTextButtonListCell = imageTextButtonListCellClone.GetComponent<ImageTextButtonListCell>();

            UnityAction<ImageTextButtonListCell> buttonOnClick = null;
            bool vsBtnActive = false;
            string tagStr = string.Empty;
            string detailStr = "  HP " + member.hp.ToString() + "/" + member.maxHp.ToString() + "\n  MP " + member.mp.ToString() + "/" + member.maxMp.ToString();

            CharacterModel.CONDITION_TYPE conditionType = member.getConditionType();
            // Members on a rest trip get vsBtnActive set and no tap action, with a fixed-colour
            // tag from a localized key.
            if (member.isRestTrip) {
                vsBtnActive = true;
                tagStr = "<color=#0BF>" + LocalizeManager.Instance.Get("治療中") + "</color>";
            }
            else if (conditionType.Equals(CharacterModel.CONDITION_TYPE.VERY_HUNGRY) || conditionType.Equals(CharacterModel.CONDITION_TYPE.INJURY)) {
                // Very hungry or injured members get vsBtnActive set and a tag with their
                // condition name in its colour. Only the other members get a tap action leading to
                // the dungeon list.
                vsBtnActive = true;
                tagStr = "<color=" + Common.getConditionColorHex(member) + ">" + Common.getConditionName(member) + "</color>";
            }
            else {
                buttonOnClick = delegate (ImageTextButtonListCell listCell) {
                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                        showDungeonList(dungeonSQL, GameManager.Instance.loadMember(listCell.id));
                    });
                };
            }

            imageTextButtonListCell.initCellParameter(
                member.id,
                member.getName() + "  (Lv " + member.level.ToString() + ")",
                detailStr,
                tagStr,
                member.getTable().image + "_icon",
                buttonOnClick,
                vsBtnActive
            );

            imageTextButtonListHeight += ((RectTransform)imageTextButtonListCellClone.transform).sizeDelta.y;
        }

        // The time request is asynchronous, so everything after it runs in the callback, where
        // ntpTime is null if the fetch failed.
        loadingLockBtn.gameObject.SetActive(true);
        GameManager.Instance.startLoadingIndicator();
        GameManager.Instance.getUTCDateTime(delegate (DateTime? dateTime) {
            ntpTime = dateTime;

            GameManager.Instance.stopLoadingIndicator();
            loadingLockBtn.gameObject.SetActive(false);

            if (trippingMember != null) {
                //時間の取得に失敗
                if (ntpTime == null) {
                    // Without a time the remaining duration cannot be computed, so only a forced
                    // return is offered; the three language branches differ only in where the
                    // member's name goes in the text.
                    ConfirmDialogView confirmDialog;
                    if (GameManager.Instance.isJapanese()) {
                        confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("遠征時間の取得に失敗しました。\n\n") + trippingMember.getName() + "を強制的に\n帰還させますか？", LocalizeManager.Instance.Get("遠征中止"));
                    }
                    else if (GameManager.Instance.isChinese()) {
                        confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("遠征時間の取得に失敗しました。\n\n要强制") + trippingMember.getName() + "回来吗？", LocalizeManager.Instance.Get("遠征中止"));
                    }
                    else {
                        confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("遠征時間の取得に失敗しました。\n\n") + trippingMember.getName() + "\nForced to return?", LocalizeManager.Instance.Get("遠征中止"));
                    }

                    // cancelTrip gets null because this dialog has no countdown references to
                    // clear.
                    confirmDialog.singleBtn.onClick.AddListener(
                        delegate () {
                            //ダイアログを閉じる際に呼ばれるのでコール不要
                            cancelTrip(null);
                        }
                    );
                    GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject, string.Empty));
                    isBtnLock = false;
                    return;
                }

                //現在遠征中
                long remainTime = trippingMember.tripRemainSecond((DateTime)ntpTime);
                // Time left: a countdown dialog opens and Update keeps it current. No time left:
                // the reward is granted at once.
                if (remainTime > 0) {
                    ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(trippingTextStr(remainTime), LocalizeManager.Instance.Get("遠征中止"));
                    // Kept in fields so Update can rewrite the message and disable the button
                    // while this dialog is open.
                    trippingText = confirmDialog.messageText;
                    trippingBtn = confirmDialog.singleBtn;

                    // Shared by the cancel path and the close callback: clears the countdown
                    // references, restores the button opacity that Update may have lowered,
                    // returns the prefab and unlocks. Setting trippingText to null first stops
                    // Update from writing to the released dialog.
                    UnityAction closedConfirmAct = delegate () {
                        trippingText = null;
                        trippingBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                        trippingBtn = null;
                        PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                        isBtnLock = false;
                    };
                    confirmDialog.singleBtn.onClick.AddListener(
                        delegate () {
                            cancelTrip(closedConfirmAct);
                        }
                    );
                    GameManager.Instance.showDialog(
                        GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject),
                        delegate () {
                            //「戻るボタン」による場合は中断処理を実行、または終了処理
                            closedConfirmAct();
                            // Runs after closedConfirmAct but before ntpTime is set to null,
                            // because the remaining-time check needs ntpTime. If the countdown
                            // reached zero while the dialog was open, the reward is granted when
                            // it closes.
                            if (trippingMember.tripRemainSecond((DateTime)ntpTime) <= 0) {
                                tripResult();
                            }
                            ntpTime = null;
                        }
                    );
                }
                else {
                    // The trip was already over at fetch time, so the countdown is skipped and the
                    // result is granted directly.
                    ntpTime = null;
                    tripResult();
                }
            }
            else {
                //時間の取得に失敗
                if (ntpTime == null) {
                    // With nobody away but no time available, a departure cannot be timed, so the
                    // list is not shown and only the error message appears.
                    GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("遠征時間の取得に失敗しました。\n\n") + LocalizeManager.Instance.Get("インターネット接続が必要です。"));
                    isBtnLock = false;
                    return;
                }


                // The container is sized only here, on the path that actually shows the list; its
                // close callback clears ntpTime and the lock.
                RectTransform rectTransform = (RectTransform)listDialogComponent.gameObject.transform;
                rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, imageTextButtonListHeight, 0);

                GameManager.Instance.showDialog(
                    GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【遠征メンバー選択】")),
                    delegate () {
                        ntpTime = null;
                        isBtnLock = false;
                    }
                );
            }
        });
    }

    /// <summary>
    /// Closes the topmost modal, then in its callback runs the caller's cleanup if given, ends the
    /// trip with trip(null) and applies addTired(100), the same two calls tripResult makes. Closing
    /// the notice returns its prefab, keeps the lock set and transfers to OfficeScene.
    /// </summary>
    private void cancelTrip(UnityAction closedConfirmAct) {
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
            if (closedConfirmAct != null) {
                closedConfirmAct();
            }

            trippingMember.trip(null);
            trippingMember.addTired(100);

            MessageDialogView messageDialog = GameManager.Instance.createMessageDialog(trippingMember.getName() + LocalizeManager.Instance.Get("\nの遠征を中止しました。"));
            UnityAction closedAct = delegate ()
            {
                PrefabManager.Instance.ReleaseGameObject(messageDialog.gameObject);

                isBtnLock = true;

                listDialogComponent.clearListDialog();

                SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
            };
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, messageDialog.gameObject), closedAct);
        });
    }

    /// <summary>
    /// Builds the countdown text from trippingMember's name, a localized key and the remaining time
    /// as HH:MM:SS inside a size tag; returns null when trippingMember has no trip end time.
    /// </summary>
    private string trippingTextStr(long remainTime) {
        if (trippingMember.tripEndTime == null) {
            return null;
        }
        return trippingMember.getName() + LocalizeManager.Instance.Get("が\nダンジョン探索中です。\n\n<size=35>帰還まで  ") + (secondToStr(remainTime)) + "</size>";
    }

    /// <summary>
    /// Duration is the dungeon id times 1200 seconds, halved by integer division when the equipped
    /// item's type is 1023, 1024 or 1025. Dungeon 3 gives 3600 s, or 1800 s with such an item;
    /// because 1200 times an id is even, the half is exact.
    /// </summary>
    private int getTripSecond(int dungeonId, CharacterModel member) {
        int tripSecond = dungeonId * 1200;
        ItemModel equipItem = member.getEquippedItem();
        if (equipItem != null) {
            switch (equipItem.getTable().type) {
                case 1023:
                case 1024:
                case 1025:
                    tripSecond = tripSecond / 2;
                    break;
            }
        }
        return tripSecond;
    }

    /// <summary>
    /// Formats seconds as hours, minutes and seconds with at least two digits each; negative input
    /// is clamped to 0. For 3725: hour 1, min 62 minus 60 is 2, seconds 3725 minus 3720 is 5,
    /// giving "01:02:05". 360000 gives "100:00:00", since the format only sets a minimum width.
    /// </summary>
    private string secondToStr(long sec) {
        if (sec < 0) {
            sec = 0;
        }

        long hour = sec / 3600;
        long min = sec / 60 - hour * 60;
        long remainSec = sec - (hour * 3600 + min * 60);
        return string.Format("{0:00}", hour) + ":" +
                string.Format("{0:00}", min) + ":" +
                string.Format("{0:00}", remainSec);
    }

    /// <summary>
    /// Lists dungeons for the chosen member. A tap opens a confirmation, and confirming records the
    /// trip, closes both dialogs and transfers to OfficeScene.
    /// </summary>
    private void showDungeonList(DataTable dungeonSQL, CharacterModel member) {
        listDialogComponent.clearListDialog();

        float imageTextButtonListHeight = 0f;
        foreach (DataRow row in dungeonSQL.Rows) {
            DungeonTable dungeonTable = new DungeonTable(row);
            // Rows are read in table order and the loop stops at the first dungeon whose boss has
            // no recorded kill, so later rows are not listed even if their bosses were defeated.
            if (!GameManager.Instance.existKilledMonster(dungeonTable.bossId)) {
                break;
            }

            GameObject imageTextButtonListCellClone = listDialogComponent.addImageTextButtonListCell(imageTextButtonListHeight);
            ImageTextButtonListCell imageTextButtonListCell = imageTextButtonListCellClone.GetComponent<ImageTextButtonListCell>();
            // The tag shows this member's own duration, so a member whose equipped item halves the
            // time sees the shorter value in the list.
            imageTextButtonListCell.initCellParameter(
                dungeonTable.id,
                dungeonTable.name,
                dungeonTable.detail,
                LocalizeManager.Instance.Get("所要時間 ") + (secondToStr(getTripSecond(dungeonTable.id, member))),
                dungeonTable.image + "_icon",
                delegate (ImageTextButtonListCell listCell) {
                    // Each tap checks the lock on its own; showDungeonList clears it just before
                    // opening the list.
                    if (isBtnLock) return;
                    isBtnLock = true;

                    // The dungeon is loaded again by the tapped cell's id to build the
                    // confirmation text and the duration.
                    DungeonTable dungeon = new DungeonTable(listCell.id);
                    ConfirmDialogView confirmDialog;

                    if (GameManager.Instance.isJapanese()) {
                        confirmDialog = GameManager.Instance.createConfirmDialog(member.getName() + "に『" + dungeon.name + "』を探索して貰いますか？\n\n所要時間 " + secondToStr(getTripSecond(dungeon.id, member)), LocalizeManager.Instance.Get("遠征出発"));
                    }
                    else if (GameManager.Instance.isChinese()) {
                        confirmDialog = GameManager.Instance.createConfirmDialog("要让" + member.getName() + "去探索『" + dungeon.name + "』吗？\n\n所需时间 " + secondToStr(getTripSecond(dungeon.id, member)), LocalizeManager.Instance.Get("遠征出発"));
                    }
                    else {
                        confirmDialog = GameManager.Instance.createConfirmDialog(member.getName() + "\nMake an Expedition to\n[" + dungeon.name + "]\n\nRequired Time " + secondToStr(getTripSecond(dungeon.id, member)), LocalizeManager.Instance.Get("遠征出発"));
                    }

                    // Returns the confirmation prefab and unlocks; used both as the dialog's close
                    // callback and inside the confirm path.
                    UnityAction closedAct = delegate () {
                        PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                        isBtnLock = false;
                    };

                    confirmDialog.singleBtn.onClick.AddListener(delegate () {
                        isBtnLock = true;
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                        //帰還時間を記録
                        int tripSecond = getTripSecond(dungeon.id, member);
                        // The end time is ntpTime, the fetched time advanced since, plus the
                        // duration; for example 1800 s for a halved dungeon 3. tripResult later
                        // reads tripDungeonId from this call to size the reward.
                        member.trip(((DateTime)ntpTime).AddSeconds(tripSecond), false, dungeonTable.id);

                        // The partner's message loop is stopped because the scene is about to be
                        // transferred.
                        standCharacter.balloonCloseAction = null;
                        standCharacter.clearMessage();

                        // Two nested closes: the first dismisses the confirmation, the second the
                        // dungeon list, and only then does the transfer start.
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                                closedAct();
                                // closedAct has just unlocked, so the lock is set again at once to
                                // block taps during the transfer.
                                isBtnLock = true;

                                listDialogComponent.clearListDialog();

                                SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
                            });
                        });
                    });

                    GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject), closedAct);
                }
                );

            imageTextButtonListHeight += ((RectTransform)imageTextButtonListCellClone.transform).sizeDelta.y;
        }

        RectTransform rectTransform = (RectTransform)listDialogComponent.gameObject.transform;
        rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, imageTextButtonListHeight, 0);

        // When the dungeon list closes, ntpTime is set to null so a later open fetches the time
        // again.
        UnityAction closedAct = delegate () {
            ntpTime = null;
        };

        // Cleared before the list is shown so its cells can take taps; each cell sets the lock
        // again for its own confirmation.
        isBtnLock = false;
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("遠征先")), closedAct);
    }

    /// <summary>
    /// Grants the expedition reward for trippingMember, ends its trip, and shows a summary whose
    /// close transfers to OfficeScene.
    /// </summary>
    private void tripResult() {
        int dungeonId = trippingMember.tripDungeonId;
        // The base value is the dungeon id times 5, raised to 1 when that is zero or negative;
        // dungeon 2 gives 10, dungeon 0 gives 1.
        int returnExp = dungeonId * 5;
        if (returnExp <= 0) {
            returnExp = 1;
        }

        // Experience is monsterExp of the base value times 10, and money is the base value times
        // 200, so dungeon 2 yields 2000 money.
        long getExp = MonsterModel.monsterExp(returnExp) * 10;
        trippingMember.addExp(getExp);


        int getMoney = returnExp * 200;
        GameManager.Instance.addMoney(getMoney);

        // Same trip end and tiredness as cancelTrip, applied after the reward has been granted.
        trippingMember.trip(null);
        trippingMember.addTired(100);

        //ドロップ材
        int rand = UnityEngine.Random.Range(0, 10) - 5;
        string dropText = string.Empty;
        // Random.Range(0, 10) minus 5 yields -5 to 4. Only 1 to 4, four of ten outcomes, drop
        // anything, and that value is the item count; for example a roll of 8 gives 3 items.
        if (rand > 0) {

            ItemTable dropItem = ItemTable.getTradeStone();
            if (dropItem != null) {
                GameManager.Instance.addItem(dropItem.id, rand);

                if (GameManager.Instance.isJapanese()) {
                    dropText = "\n" + dropItem.name + "を" + rand.ToString() + "個持ち帰りました。";
                }
                else if (GameManager.Instance.isChinese()) {

                    dropText = "\n" + dropItem.name + "\n得到了" + rand.ToString() + "个回来了";
                }
                else {
                    dropText = "\n" + dropItem.name + rand.ToString() + "pcs GET!!";
                }
            }
        }

        // The summary joins localized pieces with the exp, the drop line if there is one, and the
        // money.
        MessageDialogView messageDialog = GameManager.Instance.createMessageDialog(
                                            trippingMember.getName() + LocalizeManager.Instance.Get("が戻りました。\n\n") + getExp.ToString() + LocalizeManager.Instance.Get("Expを取得。") + dropText + "\n" + getMoney.ToString() + LocalizeManager.Instance.Get("Gを取得。")
                                        );
        // Closing the summary returns its prefab, keeps the lock set, empties the list and
        // transfers to OfficeScene.
        UnityAction closedAct = delegate () {
            PrefabManager.Instance.ReleaseGameObject(messageDialog.gameObject);

            isBtnLock = true;

            listDialogComponent.clearListDialog();

            SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
        };
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, messageDialog.gameObject), closedAct);
    }

    /// <summary>
    /// Lists members for item use; members on a rest trip or an expedition are disabled with a tag,
    /// the others open their item list.
    /// </summary>
    private void showUseItemMemberList() {
        listDialogComponent.clearListDialog();

        float imageTextButtonListHeight = 0f;


        foreach (CharacterModel member in GameManager.Instance.nowData.memberList()) {

            GameObject imageTextButtonListCellClone = listDialogComponent.addImageTextButtonListCell(imageTextButtonListHeight);
            ImageTextButtonListCell imageTextButtonListCell = imageTextButtonListCellClone.GetComponent<ImageTextButtonListCell>();

            UnityAction<ImageTextButtonListCell> buttonOnClick = null;
            bool vsBtnActive = false;
            string tagStr = string.Empty;
            string detailStr = "  HP " + member.hp.ToString() + "/" + member.maxHp.ToString() + "\n  MP " + member.mp.ToString() + "/" + member.maxMp.ToString();

            // Rest trips are checked before other trips because a rest trip also has a
            // tripEndTime, so it gets its own tag.
            if (member.isRestTrip) {
                vsBtnActive = true;
                tagStr = "<color=#0BF>" + LocalizeManager.Instance.Get("治療中") + "</color>";
            }
            else if (member.tripEndTime != null) {
                vsBtnActive = true;
                tagStr = "<color=#65F>" + LocalizeManager.Instance.Get("遠征中") + "</color>";
            }
            else {
                buttonOnClick = delegate (ImageTextButtonListCell listCell) {
                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                        showUseItemList(GameManager.Instance.loadMember(listCell.id));
                    });
                };
            }

            imageTextButtonListCell.initCellParameter(
                member.id,
                member.getName() + "  (Lv " + member.level.ToString() + ")",
                detailStr,
                tagStr,
                member.getTable().image + "_icon",
                buttonOnClick,
                vsBtnActive
            );

            imageTextButtonListHeight += ((RectTransform)imageTextButtonListCellClone.transform).sizeDelta.y;
        }

        RectTransform rectTransform = (RectTransform)listDialogComponent.gameObject.transform;
        rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, imageTextButtonListHeight, 0);
        GameManager.Instance.showDialog(
            GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("アイテム使用"))
            );
        isBtnLock = false;
    }

    /// <summary>
    /// Lists every held item for the member. Items become tappable only when the member is at home
    /// and ItemModel.canUseItem allows the item type.
    /// </summary>
    private void showUseItemList(CharacterModel member) {
        float imageTextButtonListHeight = 0f;

        // The list is fetched before the shared dialog is cleared, and the container is sized only
        // when at least one cell was added.
        List<ItemModel> itemModelList = ItemModel.getItemList();
        listDialogComponent.clearListDialog();


        for (int i = 0; i < itemModelList.Count; i++) {
            ItemModel itemModel = itemModelList[i];

            GameObject imageTextButtonListCellClone = listDialogComponent.addImageTextButtonListCell(imageTextButtonListHeight);
            ImageTextButtonListCell imageTextButtonListCell = imageTextButtonListCellClone.GetComponent<ImageTextButtonListCell>();

            ItemTable itemTable = itemModel.getTable();
            UnityAction<ImageTextButtonListCell> buttonOnClick = null;
            bool vsBtnActive = true;
            // vsBtnActive starts true and is turned off only for usable items, so every other item
            // is shown without a tap action.
            if (member.tripEndTime == null && ItemModel.canUseItem(itemTable) ) {
                vsBtnActive = false;
                buttonOnClick = delegate (ImageTextButtonListCell listCell) {
                    if (isBtnLock) return;
                    isBtnLock = true;

                    ItemModel useItem = GameManager.Instance.loadItem(listCell.id);
                    ItemTable useItemTable = useItem.getTable();

                    string confirmMessage = string.Empty;
                    if (GameManager.Instance.isJapanese()) {
                        confirmMessage = member.getName() + "に\n『" + useItemTable.name + "』\nを使用しますか？";
                    }
                    else if (GameManager.Instance.isChinese()) {
                        confirmMessage = "要对" + member.getName() + "使用『" + useItemTable.name + "』吗？";
                    }
                    else {
                        confirmMessage = "Do you want to use\n" + useItemTable.name + "\nto " + member.getName() + "?";
                    }


                    ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(confirmMessage, LocalizeManager.Instance.Get("使用する"));
                    UnityAction closedAct = delegate () {
                        PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                        isBtnLock = false;
                    };

                    confirmDialog.singleBtn.onClick.AddListener(delegate () {
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                        // Two nested closes dismiss the confirmation and then the item list before
                        // the item is used, so the result message opens with no menu under it.
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {

                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                                closedAct();

                                // The count before and after use tells whether the item was
                                // consumed. Only then are the header and the partner message
                                // refreshed; either way the returned text is shown.
                                int beforeHaveCount = useItem.haveCount;
                                string useItemResult = useItem.use(member);

                                if (beforeHaveCount != useItem.haveCount) {
                                    GameManager.Instance.showMessageDialog(canvas, gameObject, useItemResult);
                                    header.setHeaderStatus();
                                    setPartnerMessage();
                                }
                                else {
                                        GameManager.Instance.showMessageDialog(canvas, gameObject, useItemResult);
                                }
                            });
                        });
                    });

                    GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject), closedAct);
                };
            }

            imageTextButtonListCell.initCellParameter(
                    itemModel.id,
                    itemTable.name,
                    itemTable.detail,
                    LocalizeManager.Instance.Get("所持：") + itemModel.haveCount.ToString() + LocalizeManager.Instance.Get("個"),
                    itemTable.getSprite(),
                    buttonOnClick,
                    vsBtnActive
                );

            imageTextButtonListHeight += ((RectTransform)imageTextButtonListCellClone.transform).sizeDelta.y;
        }

        // A total height of zero means no cell was added, so an empty-inventory message is shown
        // instead of an empty list.
        if (imageTextButtonListHeight == 0) {
            GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("アイテムを持っていません。"));
        }
        else {
            RectTransform rectTransform = (RectTransform)listDialogComponent.gameObject.transform;
            rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, imageTextButtonListHeight, 0);

            GameManager.Instance.showDialog(
                GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【アイテム】"))
            );
        }
    }

    /// <summary>
    /// Lists members with their equipped item in the detail line; members on a rest trip or an
    /// expedition are disabled, the others open the equipment list.
    /// </summary>
    private void showEquipMemberList() {
        listDialogComponent.clearListDialog();

        float imageTextButtonListHeight = 0f;
        foreach (CharacterModel member in GameManager.Instance.nowData.memberList()) {
            GameObject imageTextButtonListCellClone = listDialogComponent.addImageTextButtonListCell(imageTextButtonListHeight);
            ImageTextButtonListCell imageTextButtonListCell = imageTextButtonListCellClone.GetComponent<ImageTextButtonListCell>();

            UnityAction<ImageTextButtonListCell> buttonOnClick = null;
            bool vsBtnActive = false;
            string tagStr = string.Empty;
            // The default detail comes from a localized key, replaced by the item's name when the
            // member has something equipped.
            string detailStr = LocalizeManager.Instance.Get("  E: なし");
            ItemModel equippedItem = member.getEquippedItem();
            if (equippedItem != null) {
                detailStr = "  E: " + equippedItem.getTable().name;
            }

            if (member.isRestTrip) {
                vsBtnActive = true;
                tagStr = "<color=#0BF>" + LocalizeManager.Instance.Get("治療中") + "</color>";
            }
            else if (member.tripEndTime != null) {
                vsBtnActive = true;
                tagStr = "<color=#65F>" + LocalizeManager.Instance.Get("遠征中") + "</color>";
            }
            else {
                buttonOnClick = delegate (ImageTextButtonListCell listCell) {
                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                        showEquipItemList(GameManager.Instance.loadMember(listCell.id));
                    }
                    );
                };
            }

            imageTextButtonListCell.initCellParameter(
                member.id,
                member.getName() + "  (Lv " + member.level.ToString() + ")",
                detailStr,
                tagStr,
                member.getTable().image + "_icon",
                buttonOnClick,
                vsBtnActive
            );

            imageTextButtonListHeight += ((RectTransform)imageTextButtonListCellClone.transform).sizeDelta.y;
        }

        RectTransform rectTransform = (RectTransform)listDialogComponent.gameObject.transform;
        rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, imageTextButtonListHeight, 0);

        GameManager.Instance.showDialog(
            GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【装備変更】"))
            );

        isBtnLock = false;
    }

    /// <summary>
    /// Lists equippable items for the chosen member. Each item gets one of four states, checked in
    /// order: worn by someone away, worn by this member (unequip), not allowed for this member's
    /// type, or free to equip.
    /// </summary>
    private void showEquipItemList(CharacterModel member) {
        float imageTextButtonListHeight = 0f;

        List<ItemModel> itemModelList = ItemModel.getEquipItemList();
        // Returns before the list is cleared, so with nothing equippable only a message appears.
        if (itemModelList == null || itemModelList.Count <= 0) {
            GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("装備可能なアイテムを\n持っていません。"));
            return;
        }

        listDialogComponent.clearListDialog();



        foreach (ItemModel itemModel in itemModelList) {
            GameObject imageTextButtonListCellClone = listDialogComponent.addImageTextButtonListCell(imageTextButtonListHeight);
            ImageTextButtonListCell imageTextButtonListCell = imageTextButtonListCellClone.GetComponent<ImageTextButtonListCell>();
            ItemTable itemTable = itemModel.getTable();

            string detailText = itemTable.detail;
            string tagText = string.Empty;
            // A non-negative equippedDemiId marks the item as worn, and the tag names the wearer.
            if (itemModel.equippedDemiId >= 0) {
                tagText = "E:" + GameManager.Instance.loadMember(itemModel.equippedDemiId).getName();
            }

            UnityAction<ImageTextButtonListCell> buttonOnClick = null;
            bool vsBtnActive = false;

            // An item worn by a member who is away cannot be changed from here; this is checked
            // first, so it holds even when that member is the one chosen.
            if (itemModel.equippedDemiId >= 0 && GameManager.Instance.loadMember(itemModel.equippedDemiId).tripEndTime != null) {
                vsBtnActive = true;
            }
            else if (member.id == itemModel.equippedDemiId) {
                // The item worn by this member offers unequipping; after both dialogs close,
                // unEquip runs and a localized notice is shown.
                buttonOnClick = delegate (ImageTextButtonListCell listCell) {
                    if (isBtnLock) return;
                    isBtnLock = true;

                    ItemModel equipItem = GameManager.Instance.loadItem(listCell.id);
                    ItemTable equipItemTable = equipItem.getTable();
                    ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(equipItemTable.name + LocalizeManager.Instance.Get("\nを外しますか？"), LocalizeManager.Instance.Get("装備を外す"));

                    UnityAction closedAct = delegate () {
                        isBtnLock = false;
                        PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                    };

                    confirmDialog.singleBtn.onClick.AddListener(delegate () {
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {

                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                                closedAct();
                                equipItem.unEquip();

                                string unEquipText = string.Empty;
                                if (GameManager.Instance.isJapanese()) {
                                    unEquipText = member.getName() + "の装備を\n外しました。";
                                }
                                else if (GameManager.Instance.isChinese()) {
                                    unEquipText = "卸下了" + member.getName() + "的装备。";
                                }
                                else {
                                    unEquipText = "took " + member.getName() + "'s equipment off.";
                                }
                                GameManager.Instance.showMessageDialog(canvas, gameObject, unEquipText);
                            });
                        });
                    });

                    GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject), closedAct);
                };
            }
            else if ((member.getTable().type == 1 && (itemTable.type == 1024 || itemTable.type == 1025)) ||
                     (member.getTable().type == 2 && (itemTable.type == 1023 || itemTable.type == 1025)) ||
                     (member.getTable().type == 3 && (itemTable.type == 1024 || itemTable.type == 1023))) {
                // Type rule for items 1023, 1024 and 1025: member type 1 may use only 1023, type 2
                // only 1024, type 3 only 1025. For example a type 2 member sees 1023 and 1025
                // disabled. Items of any other type pass this check.
                vsBtnActive = true;
            }
            else {
                // Free items offer equipping after a localized confirmation; the confirm path
                // closes the confirmation and the list before calling equip.
                buttonOnClick = delegate (ImageTextButtonListCell listCell) {
                    if (isBtnLock) return;
                    isBtnLock = true;

                    ItemModel equipItem = GameManager.Instance.loadItem(listCell.id);
                    ItemTable equipItemTable = equipItem.getTable();

                    string equipText = string.Empty;
                    if (GameManager.Instance.isJapanese()) {
                        equipText = member.getName() + "に\n『" + equipItemTable.name + "』\nを装備させますか？";
                    }
                    else if (GameManager.Instance.isChinese()) {
                        equipText = "要给" + member.getName() + "装备『" + equipItemTable.name + "』吗？";
                    }
                    else {
                        equipText = "Do you want to equip\n" + equipItemTable.name + "\nto " + member.getName() + "?";
                    }


                    ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(equipText, LocalizeManager.Instance.Get("装備する"));
                    UnityAction closedAct = delegate () {
                        isBtnLock = false;
                        PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                    };

                    confirmDialog.singleBtn.onClick.AddListener(delegate () {
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {

                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                                closedAct();
                                // Equips the item to this member by id; the result message is
                                // built after the call in the player's language.
                                equipItem.equip(member.id);
                                string resultMessage = string.Empty;
                                if (GameManager.Instance.isJapanese()) {
                                    resultMessage = member.getName() + "が\n『" + equipItemTable.name + "』\nを装備しました。";
                                }
                                else if (GameManager.Instance.isChinese()) {
                                    resultMessage = member.getName() + "装备了『" + equipItemTable.name + "』";
                                }
                                else {
                                    resultMessage = member.getName() + " has equipped\n" + equipItemTable.name + ".";
                                }

                                GameManager.Instance.showMessageDialog(canvas, gameObject, resultMessage);
                            });
                        });
                    });

                    GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject), closedAct);
                };
            }

            imageTextButtonListCell.initCellParameter(
                    itemModel.id,
                    itemTable.name,
                    detailText,
                    tagText,
                    itemTable.getSprite(),
                    buttonOnClick,
                    vsBtnActive
                );

            imageTextButtonListHeight += ((RectTransform)imageTextButtonListCellClone.transform).sizeDelta.y;
        }

        RectTransform rectTransform = (RectTransform)listDialogComponent.gameObject.transform;
        rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, imageTextButtonListHeight, 0);

        GameManager.Instance.showDialog(
            GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【装備アイテム】"))
            );
    }

    /// <summary>
    /// Explains the member's skill and, for skills of type 0, offers a heal on the partner. The
    /// confirm button's colour, label and listener are chosen by the checks below; a button left
    /// grey gets no listener, so tapping it does nothing.
    /// </summary>
    private void skillBtnAction(CharacterModel member) {
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        SkillTable skillTable = member.getTable().skill;
        if (skillTable == null) {
            GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("スキルを覚えていません。"));
            return;
        }

        string str = skillTable.detail + LocalizeManager.Instance.Get("\n(消費MP:") + skillTable.getUseMp(member).ToString() + ")";

        // Non-zero skill types are only described, with no action offered.
        if (skillTable.type != 0) {
            GameManager.Instance.showMessageDialog(canvas, gameObject, str, LocalizeManager.Instance.Get("固有スキル") + "【" + skillTable.name + "】");
        }
        else {
            // closedAct returns the prefab and unlocks, and it is passed as the close callback
            // when the dialog is shown at the end.
            ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(str, LocalizeManager.Instance.Get("スキル使用"));
            UnityAction closedAct = delegate () {
                PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                isBtnLock = false;
            };

            //治療中の場合はボタン押下不可
            if (member.tripEndTime != null) {
                // The member's own absence is checked first, then the partner's; both leave a grey
                // button labelled with the reason.
                if (member.isRestTrip) {
                    confirmDialog.singleBtnText.text = LocalizeManager.Instance.Get("治療中");
                }
                else {
                    confirmDialog.singleBtnText.text = LocalizeManager.Instance.Get("遠征中");
                }
                confirmDialog.singleBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
            }
            else if (partner.tripEndTime != null) {
                // The heal always targets the partner, so a partner who is away blocks it for
                // every member.
                if (partner.isRestTrip) {
                    confirmDialog.singleBtnText.text = LocalizeManager.Instance.Get("パートナー治療中");
                }
                else {
                    confirmDialog.singleBtnText.text = LocalizeManager.Instance.Get("パートナー遠征中");
                }
                confirmDialog.singleBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
            }
            else if (partner.id != member.id) {
                // A member other than the partner heals the partner by spending an item instead of
                // MP. An item of type SUMMON_BOOK is preferred and is not consumed; otherwise the
                // item matching the member's type is used.
                CharacterTable memberTable = member.getTable();
                List<ItemModel> nonameItemList = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_BOOK);
                ItemModel summonItem = null;
                // The first SUMMON_BOOK item found is used without checking its count or reducing
                // it, so the heal can be repeated.
                if (nonameItemList.Count > 0) {
                    summonItem = nonameItemList[0];
                    confirmDialog.singleBtnText.fontSize = 26;
                    confirmDialog.singleBtnText.text = LocalizeManager.Instance.Get("無名祭祀書\n(無制限)");
                    confirmDialog.singleBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    confirmDialog.singleBtn.onClick.AddListener(delegate () {
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                            closedAct();

                            // Every heal path checks full HP first, so a full partner costs
                            // nothing: no item and no MP is spent.
                            if (partner.hp >= partner.maxHp) {
                                GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("回復の必要がありません。"));
                            }
                            else {
                                SoundManager.Instance.PlayOneShotSE(skillTable.sound);
                                // The cure uses the member's mag, not the partner's; addHp returns
                                // the amount actually added, which is what the message shows.
                                int cure = partner.addHp(skillTable.getCure(member.mag));
                                if (GameManager.Instance.isJapanese()) {
                                    GameManager.Instance.showMessageDialog(canvas, gameObject, "HPが" + cure.ToString() + "回復しました。");
                                }
                                else if (GameManager.Instance.isChinese()) {
                                    GameManager.Instance.showMessageDialog(canvas, gameObject, "恢复了" + cure.ToString() + "点HP。");
                                }
                                else {
                                    GameManager.Instance.showMessageDialog(canvas, gameObject, "HP has " + cure.ToString() + "pt recovery.");
                                }

                                header.setHeaderStatus(partner);
                            }
                        });
                    });
                }
                else {
                    // Member types 1, 2 and 3 map to SUMMON_GOOD, SUMMON_NEUTRAL and SUMMON_EVIL
                    // items; any other type finds no item and ends with the grey button.
                    if (memberTable.type == 1) {
                        List<ItemModel> goodHaveItem = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_GOOD);
                        if (goodHaveItem.Count > 0) {
                            summonItem = goodHaveItem[0];
                        }
                    }
                    else if (memberTable.type == 2) {
                        List<ItemModel> neutralHaveItem = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_NEUTRAL);
                        if (neutralHaveItem.Count > 0) {
                            summonItem = neutralHaveItem[0];
                        }
                    }
                    else if (memberTable.type == 3) {
                        List<ItemModel> evilHaveItem = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_EVIL);
                        if (evilHaveItem.Count > 0) {
                            summonItem = evilHaveItem[0];
                        }
                    }

                    // This path requires at least one item held; each heal removes one through
                    // addItem with -1.
                    if (summonItem != null && summonItem.haveCount > 0) {
                        confirmDialog.singleBtnText.fontSize = 26;
                        confirmDialog.singleBtnText.text = summonItem.getTable().name + LocalizeManager.Instance.Get("\n(残り") + summonItem.haveCount.ToString() + LocalizeManager.Instance.Get("枚)");
                        confirmDialog.singleBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                        confirmDialog.singleBtn.onClick.AddListener(delegate () {
                            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                                closedAct();

                                if (partner.hp >= partner.maxHp) {
                                    GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("回復の必要がありません。"));
                                }
                                else {
                                    SoundManager.Instance.PlayOneShotSE(skillTable.sound);
                                    int cure = partner.addHp(skillTable.getCure(member.mag));
                                    // The item is removed only after the heal, and only on the
                                    // path where HP was below its maximum.
                                    GameManager.Instance.addItem(summonItem.id, -1);
                                    if (GameManager.Instance.isJapanese()) {
                                        GameManager.Instance.showMessageDialog(canvas, gameObject, "HPが" + cure.ToString() + "回復しました。");
                                    }
                                    else if (GameManager.Instance.isChinese()) {
                                        GameManager.Instance.showMessageDialog(canvas, gameObject, "恢复了" + cure.ToString() + "点HP。");
                                    }
                                    else {
                                        GameManager.Instance.showMessageDialog(canvas, gameObject, "HP has " + cure.ToString() + "pt recovery.");
                                    }

                                    header.setHeaderStatus(partner);
                                }
                            });
                        });
                    }
                    else {
                        confirmDialog.singleBtnText.text = LocalizeManager.Instance.Get("召喚書未所持");
                        confirmDialog.singleBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
                    }
                }
            }
            else if (partner.mp < skillTable.getUseMp(partner)) {
                // The partner's own skill needs MP at least equal to getUseMp; for example 8 MP
                // against a cost of 10 shows the grey MP-shortage button.
                confirmDialog.singleBtnText.text = LocalizeManager.Instance.Get("MP不足");
                confirmDialog.singleBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
            }
            else {
                confirmDialog.singleBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                confirmDialog.singleBtn.onClick.AddListener(delegate () {
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                        closedAct();

                        if (partner.hp >= partner.maxHp) {
                            GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("回復の必要がありません。"));
                        }
                        else {
                            SoundManager.Instance.PlayOneShotSE(skillTable.sound);
                            // The partner heals itself with its own mag, then MP is reduced by the
                            // same getUseMp value that the check above compared against.
                            int cure = partner.addHp(skillTable.getCure(partner.mag));
                            partner.addMp(-skillTable.getUseMp(partner));
                            if (GameManager.Instance.isJapanese()) {
                                GameManager.Instance.showMessageDialog(canvas, gameObject, "HPが" + cure.ToString() + "回復しました。");
                            }
                            else if (GameManager.Instance.isChinese()) {
                                GameManager.Instance.showMessageDialog(canvas, gameObject, "恢复了" + cure.ToString() + "点HP。");
                            }
                            else {
                                GameManager.Instance.showMessageDialog(canvas, gameObject, "HP has " + cure.ToString() + "pt recovery.");
                            }

                            header.setHeaderStatus(partner);
                        }
                    });
                });
            }
            // Shown with closedAct as its close callback, so closing without confirming still
            // returns the prefab and unlocks.
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject, LocalizeManager.Instance.Get("固有スキル") + "【" + skillTable.name + "】"), closedAct);
        }
    }

    /// <summary>
    /// Also called by the stand's message callbacks. It sets the lock, passes it to the header, and
    /// dims or restores the five footer buttons.
    /// </summary>
    public void setBtnLock(bool isBtnLock) {
        this.isBtnLock = isBtnLock;
        header.setBtnLock(this.isBtnLock);

        // Locked buttons drop to 0.4 alpha and unlocked ones return to full opacity; only the
        // colour changes, while the handlers check the flag themselves.
        if (this.isBtnLock) {
            footerBtn1.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            footerBtn2.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            footerBtn3.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            footerBtn4.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            footerBtn5.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
        }
        else {
            footerBtn1.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            footerBtn2.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            footerBtn3.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            footerBtn4.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            footerBtn5.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }

    }




}
