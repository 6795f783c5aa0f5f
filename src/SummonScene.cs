/*
 * Runs a Unity scene where the player summons characters from summon items, puts injured members
 * into timed healing, swaps the partner, watches an ad for an item reward, and opens a move menu.
 * Footer buttons open modal dialogs through GameManager, and most handlers are guarded by a shared
 * isBtnLock flag; setBtnLock also dims or restores the header and footer buttons. Healing uses a
 * UTC time fetched when the healing list opens, which Update advances by frame time to refresh
 * running timers once per second. A summon plays a fade-in, hold, fade-out coroutine and then
 * calls summonResult, which also ends the first-run tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class SummonScene : MonoBehaviour {

	/// <summary>
	/// Seconds for each fade in summonAnime. With WAIT_TIME held between the two fades, a summon
	/// animation lasts about 1 + 3 + 1 = 5 seconds, plus up to a frame per loop.
	/// </summary>
	private const float FADE_INTERVAL = 1.0f;
	private const float WAIT_TIME = 3.0f;

	public ParticleSystem touchEffect;
	public GameObject canvas;

	public StandCharacter standCharacter;
	/// <summary>
	/// True only while the player has no partner yet. While it is set, footer buttons 1, 2, 4 and 5
	/// ignore taps and stay dimmed, and only summoning is available.
	/// </summary>
	private bool isTutorial;

	public Header header;

	public Button footerBtn1;
	public Button footerBtn2;
	public Button footerBtn3;
	public Button footerBtn4;
	public Button footerBtn5;

	public Text footerBtn1Txt;
	public Text footerBtn2Txt;
	public Text footerBtn3Txt;
	public Text footerBtn4Txt;
	public Text footerBtn5Txt;

	public ListDialog listDialog;

	public GameObject summonDialog;
	public Button summonBtn;
	public Text summonBtnTxt;
	public Image summonBtnImage;
	public Button summonItemBtn;
	public Text summonItemName;
	public Image summonAnimeTexture;
	public ParticleSystem summonParticle;

	public GameObject SummonResultDialog;
	public StandCharacter summonResultCharacter;
	public Text summonResultText;

	// 広告動画視聴中は各ボタンイベントは処理を行わない
	private bool isMovie;

	// ボタンイベント多重起動ガード
	private bool isBtnLock;

	/// <summary>
	/// Set by onClickSummonItemBtn and cleared in summonResult. summonBtn is enabled only while an
	/// item is selected.
	/// </summary>
	private ItemTable selectSummonItem;

	/// <summary>
	/// Shown while waiting on the network time or an ad, and hidden again when the wait ends or
	/// fails.
	/// </summary>
	public Button loadingLockBtn;

	/// <summary>
	/// Null except while the healing list is open. It is set from the network callback, advanced in
	/// Update, and reset when the list closes. rest and showRestListDialog cast it directly, so
	/// they rely on it being set.
	/// </summary>
	private System.DateTime? ntpTime;
	/// <summary>
	/// Cells whose healing timer is still running. Update drops cells as their timers finish,
	/// cancellRest drops the one it cancels, and the list is cleared when the healing dialog
	/// closes.
	/// </summary>
	private List<ImageTextButtonListCell> trippingCellList = new List<ImageTextButtonListCell> ();

	// Use this for initialization
	void Start () {
		// AppLovin events registered under this name are handled by onAppLovinEventReceived.
		AppLovin.SetUnityAdListener ("SummonScene");
		footerBtn1.onClick.AddListener (footerBtnAction1);
		footerBtn2.onClick.AddListener (footerBtnAction2);
		footerBtn3.onClick.AddListener (footerBtnAction3);
		footerBtn4.onClick.AddListener (footerBtnAction4);
		footerBtn5.onClick.AddListener (footerBtnAction5);

		footerBtn1Txt.text = LocalizeManager.Instance.Get ("治療封印");
		footerBtn2Txt.text = LocalizeManager.Instance.Get ("動画広告");
		footerBtn3Txt.text = LocalizeManager.Instance.Get ("召喚");
		footerBtn4Txt.text = LocalizeManager.Instance.Get ("交代");
		footerBtn5Txt.text = LocalizeManager.Instance.Get ("場所移動");

		summonBtn.onClick.AddListener (summonBtnAction);
		summonItemBtn.onClick.AddListener (summonItemBtnAction);
		// The summon button starts disabled and greyed at half alpha until an item is chosen in
		// onClickSummonItemBtn.
		summonBtn.enabled = false;
		summonBtnImage.color = new Color (0.5f, 0.5f, 0.5f, 0.5f);

		// Tapping the character does nothing here. While it speaks, every button is locked, and
		// the lock lifts when its messages end.
		standCharacter.setCharacterBtnAction (null);
		standCharacter.messageStartAction = () => setBtnLock(true);
		standCharacter.messageEndAction = () => setBtnLock(false);

		// A header transfer clears the shared list dialog's cells before leaving the scene.
		header.beforeTransferAction = () => listDialog.clearListDialog ();

		// A partnerId of 0 starts the tutorial. Buttons are locked and the menu button is hidden
		// while the intro lines play. When the lines end, messageEndAction unlocks the buttons,
		// but with isTutorial set only footer button 3 comes back to full color.
		if (GameManager.Instance.nowData.partnerId == 0) {
			isTutorial = true;
			setBtnLock (true);
			header.menuBtn.gameObject.SetActive (false);
			standCharacter.messageList.Add (LocalizeManager.Instance.Get ("あの、もしかして、教会から派遣された召喚師の方ですか…？"));
			standCharacter.messageList.Add (LocalizeManager.Instance.Get ("やっぱり！\nわたし、この村のゲート管理をしているエインといいます！"));
			standCharacter.messageList.Add (LocalizeManager.Instance.Get ("ご存知とは思いますが、今、世界各地で魔物による事件が急増しています…。"));
			standCharacter.messageList.Add (LocalizeManager.Instance.Get ("この村も例外ではなくて、召喚師さんには近隣の魔物の主を討伐していただきたいのです。"));
			standCharacter.messageList.Add (LocalizeManager.Instance.Get ("ただ、召喚師さんが魔物と戦うにはパートナーとなる神霊が必要ですよね。"));
			standCharacter.messageList.Add (LocalizeManager.Instance.Get ("3種類の召喚書を用意しておきましたので、お好きなもので召喚してみてください！"));
			standCharacter.CharacterBtnAction (0.2f);
		} else {
			isTutorial = false;
			// A returning player gets a greeting. setMessage(string) then chains random tips after
			// it.
			setMessage (LocalizeManager.Instance.Get ("あ、おかえりなさい！\n調子はいかがです？"));
			header.setHeaderStatus ();
		}
	}

	/// <summary>
	/// Random.Range with int bounds excludes the maximum, so it returns only 0 or 1, and the
	/// default label shares case 1's tip.
	/// </summary>
	private void setMessage(){
		string message = string.Empty;

		switch (Random.Range (0, 2)) {
		case 0:
			message = LocalizeManager.Instance.Get ("怪我をした子の治療も忘れちゃダメですよ！");
			break;
		case 1:
		default:
			message = LocalizeManager.Instance.Get ("パートナー以外の子もしっかり育てましょう！");
			break;
		}

		setMessage (message);
	}

	/// <summary>
	/// Each time the balloon closes, another random tip is queued, so the tips rotate without end.
	/// footerBtnAction5 breaks the chain by nulling balloonCloseAction and restarts it when its
	/// dialog closes.
	/// </summary>
	private void setMessage(string message){
		standCharacter.messageList.Add (message);
		standCharacter.balloonCloseAction = () => {
			setMessage();
		};
	}

	// Update is called once per frame
	void Update () {
		// The clock moves by frame delta, and cells refresh only when the whole-second field
		// changes. For example, 10:00:00.9 plus 0.2 gives 10:00:01.1, which is a new second, so
		// the cells refresh about once a second.
		if (ntpTime != null) {
			System.DateTime preDate = (System.DateTime)ntpTime;
			ntpTime = ((System.DateTime)ntpTime).AddSeconds (Time.deltaTime);
			if (((System.DateTime)ntpTime).Second != preDate.Second) {
				// Finished cells are collected and removed after the loop, because removing from a
				// List during its foreach throws.
				List<ImageTextButtonListCell> overList = new List<ImageTextButtonListCell> ();
				foreach (ImageTextButtonListCell cell in trippingCellList) {
					// The member is reloaded on each tick, so the remaining time comes from its
					// current trip end.
					CharacterModel chara = GameManager.Instance.loadMember (cell.id);
					long sec = chara.tripRemainSecond ((System.DateTime)ntpTime);
					if (chara.isRestTrip) {
						if (sec > 0) {
							cell.detail.SetText ("\n    <size=28><color=#088>" + LocalizeManager.Instance.Get ("治療中 @") + secondToStr (sec) + "</color></size>");
						} else {
							cell.detail.SetText ("\n    <size=28><color=#070>" + LocalizeManager.Instance.Get ("治療完了！") + "</color></size>");
							// When a timer ends, a tap on the cell now collects the healing
							// result. Because the cell leaves trippingCellList, later ticks skip
							// it.
							cell.setCellBtnAction((ImageTextButtonListCell cellComp) => restResult(chara, cell));
							overList.Add (cell);
						}
					}
				}

				if (overList.Count > 0) {
					foreach (ImageTextButtonListCell cell in overList) {
						trippingCellList.Remove (cell);
					}
				}
			}
		}

		// The touch particle replays at the tapped screen point, placed 5 world units in front of
		// the main camera.
		if (Input.GetMouseButtonDown (0)) {
			touchEffect.Clear ();
			touchEffect.gameObject.transform.position 
				= Camera.main.ScreenToWorldPoint (new Vector3 (
					Input.mousePosition.x, 
					Input.mousePosition.y, 
					5f)
				);
			touchEffect.Play ();
		}
	}

	/// <summary>
	/// Healing list. It needs network UTC time first, so the buttons stay locked and the loading
	/// blocker is shown until the callback runs. A null time shows an error instead of the list,
	/// and either way the lock is released at the end of the callback.
	/// </summary>
	private void footerBtnAction1(){
		if (isBtnLock || isTutorial) {
			return;
		}
		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		loadingLockBtn.gameObject.SetActive (true);
		GameManager.Instance.startLoadingIndicator ();
		GameManager.Instance.getUTCDateTime ((dateTime) => {
			ntpTime = dateTime;
			GameManager.Instance.stopLoadingIndicator ();
			loadingLockBtn.gameObject.SetActive (false);
			if (ntpTime != null) {
				showRestListDialog ();
			} else {
				GameManager.Instance.showMessageDialog (canvas, gameObject, LocalizeManager.Instance.Get ("遠征時間の取得に失敗しました。\n\n遠征には\nインターネット接続が必要です。"));
			}
			isBtnLock = false;
		});
	}

	/// <summary>
	/// Rewarded ad flow. After the player confirms, the Unity Ads rewarded zone plays if it is
	/// ready. Otherwise an AppLovin interstitial plays, and its completion arrives through
	/// onAppLovinEventReceived. isMovie marks that an ad is in progress.
	/// </summary>
	private void footerBtnAction2(){
		if (isBtnLock || isTutorial) {
			return;
		}
		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
			
		System.Action<ShowResult> resultCallback = (result) => {
			isMovie = false;
			GameManager.Instance.stopLoadingIndicator ();
			loadingLockBtn.gameObject.SetActive (false);
			// Only a Finished result grants the reward. Skipped or failed views just unlock.
			if (result == UnityEngine.Advertisements.ShowResult.Finished) {
				rewardVideoAction ();
			} else {
				setBtnLock (false);
			}
		};

		UnityEngine.Events.UnityAction checkTouchAction;
		// Readiness is checked when the dialog is built, not when the player confirms.
		if (Advertisement.IsReady ("rewardedVideoZone")) {
			checkTouchAction = () => {
				Advertisement.Show ("rewardedVideoZone", new ShowOptions () {
					resultCallback = resultCallback
				});
			};
		} else {
			checkTouchAction = () => {
				AppLovin.ShowInterstitial ();
			};			
		}
		ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog (LocalizeManager.Instance.Get ("異世界の広告映像を視聴しますか？\n報酬として稀鉱石が貰えます。"), LocalizeManager.Instance.Get ("動画視聴"));
		// Used both as the dialog's close callback and as the first step of the confirm path. The
		// confirm path re-locks right after it, so the buttons stay locked through the ad.
		UnityEngine.Events.UnityAction closedConfirmAct = () => {
			PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
			isBtnLock = false;
		};
		confirmDialog.singleBtn.onClick.AddListener (() => {
			SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
			setBtnLock(true);
			// The last modalDialogList entry is the top dialog, here the confirm dialog. The ad
			// starts only after it has finished closing.
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=>{
				closedConfirmAct();

				setBtnLock(true);
				isMovie = true;
				loadingLockBtn.gameObject.SetActive (true);
				GameManager.Instance.startLoadingIndicator ();
				checkTouchAction();
			});
		});
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, confirmDialog.gameObject), closedConfirmAct);
	}

	/// <summary>
	/// AppLovin event names are matched by substring. A load failure shows a message and undoes the
	/// waiting state. A hidden interstitial counts as a completed view only while isMovie is set,
	/// so hide events outside the ad flow grant nothing. A completed view preloads the next ad,
	/// grants the reward and restarts the scene music.
	/// </summary>
	private void onAppLovinEventReceived(string ev) {
		if (ev.Contains ("LOADINTERFAILED")) {
			GameManager.Instance.showMessageDialog (canvas, null, LocalizeManager.Instance.Get ("広告動画が取得できませんでした。\n時間をおいて再試行してください。"));
			isMovie = false;
			setBtnLock (false);
			GameManager.Instance.stopLoadingIndicator ();
			loadingLockBtn.gameObject.SetActive (false);
		} else if (!ev.Contains ("LOADEDINTER") && isMovie && ev.Contains ("HIDDENINTER")) {
			AppLovin.PreloadInterstitial ();
			isMovie = false;
			setBtnLock (false);
			GameManager.Instance.stopLoadingIndicator ();
			loadingLockBtn.gameObject.SetActive (false);
			rewardVideoAction ();
			SoundManager.Instance.fadeStartBGM (SoundManager.Instance.getSceneBGM ("SummonScene"));
		}
		Debug.Log (ev);
	}

	private void rewardVideoAction(){
		// With int bounds the maximum is excluded, so the reward is 2 to 5 items.
		int stockCount = Random.Range (2, 6);
		ItemTable itemTable = ItemTable.getTradeStone ();
		// When no trade-stone table entry exists, nothing is granted and the buttons are only
		// unlocked.
		if (itemTable != null) {
			GameManager.Instance.addItem (itemTable.id, stockCount);
			MessageDialogView msgDialog;
			// The reward text is built per language in code, with the count placed inside the
			// sentence.
			if (GameManager.Instance.isJapanese()) {
				msgDialog = GameManager.Instance.createMessageDialog(
					"動画視聴の報酬として\n" +
					"稀鉱石を" + stockCount.ToString() + "個入手しました。"
				);
			} else if (GameManager.Instance.isChinese()) {
				msgDialog = GameManager.Instance.createMessageDialog(
					"作为观看广告的报酬得到了" +
					stockCount.ToString() + "个稀有矿石"
				);
			} else {
				msgDialog = GameManager.Instance.createMessageDialog (
					"Got Rare Metal[" + stockCount.ToString() + "pcs] as reward."
				);
			}
			// The lock is released only when the reward dialog closes.
			GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, null, msgDialog.gameObject), ()=>{
				PrefabManager.Instance.ReleaseGameObject (msgDialog.gameObject);
				setBtnLock (false);
			});
		} else {
			setBtnLock (false);
		}
	}

	// 召喚施設
	private void footerBtnAction3(){
		// This button stays usable during the tutorial. The lock is released as soon as the summon
		// dialog is shown, not when it closes.
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		summonBtnTxt.text = LocalizeManager.Instance.Get ("召喚実行");
		summonItemName.text = LocalizeManager.Instance.Get ("召喚書を選択");
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, summonDialog, LocalizeManager.Instance.Get ("【召喚】")));
		isBtnLock = false;
	}

	// パートナー交代
	private void footerBtnAction4(){
		// Opens the partner list. The lock covers only building the list, and onClickPartnerChange
		// takes it again on selection.
		if (isBtnLock || isTutorial) {
			return;
		}
		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		showPartnerListDialog ();
		isBtnLock = false;
	}

	// 移動メニュー
	private void footerBtnAction5(){
		if (isBtnLock || isTutorial) {
			return;
		}
		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		// The move dialog comes from the prefab pool, and the close callback returns it there.
		GameObject prefab = PrefabManager.Instance.GetGameObject ((GameObject)Resources.Load ("Prefabs/MoveDialog"), Vector3.zero, Quaternion.identity);

		MoveDialog moveDialog = prefab.GetComponent<MoveDialog> ();
		moveDialog.canvas = canvas;
		moveDialog.setButtonOnClick (MoveDialog.SceneType.Summon);
		moveDialog.beforeTransferAction = () => listDialog.clearListDialog ();

		// Stops the tip rotation and clears the balloon while the menu is open. setMessage() in
		// the close callback starts it again.
		standCharacter.balloonCloseAction = null;
		standCharacter.clearMessage ();

		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, prefab, LocalizeManager.Instance.Get ("【移動メニュー】")), ()=>{
			PrefabManager.Instance.ReleaseGameObject(prefab);
			isBtnLock = false;
			setMessage();
		});
	}

	// 治療封印
	private void showRestListDialog(){
		float totalHeight = 0;

		listDialog.clearListDialog ();

		List<UnityEngine.Events.UnityAction> cellSetAction = new List<UnityEngine.Events.UnityAction> ();
		foreach (CharacterModel model in GameManager.Instance.nowData.memberList()) {
			CharacterModel chara = GameManager.Instance.loadMember (model.id);
			CharacterTable charaTable = chara.getTable ();

			GameObject cell = null;
			ImageTextButtonListCell cellComponent = null;
			UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellAction = null;
			string detail = string.Empty;

			// A healing member with time left gets a running timer, and a tap asks to cancel. With
			// zero or less remaining, the cell shows completion and a tap collects the result.
			if (model.tripEndTime != null && model.isRestTrip) {
				cell = listDialog.addImageTextButtonListCell (totalHeight);
				cellComponent = cell.GetComponent<ImageTextButtonListCell> ();
				long sec = model.tripRemainSecond ((System.DateTime)ntpTime);
				if (sec > 0) {
					trippingCellList.Add (cellComponent);
					detail = "\n    <size=28><color=#088>" + LocalizeManager.Instance.Get ("治療中 @") + secondToStr (sec) + "</color></size>";
					cellAction = cancellRest;
				} else {
					detail = "\n    <size=28><color=#070>" + LocalizeManager.Instance.Get ("治療完了！") + "</color></size>";
					// cellComponent is declared inside the loop, so each closure captures its own
					// cell.
					cellAction = (ImageTextButtonListCell cellComp) => restResult (chara, cellComponent);
				}
			} else {
				if (model.getConditionType () == CharacterModel.CONDITION_TYPE.INJURY) {
					cell = listDialog.addImageTextButtonListCell (totalHeight);
					cellComponent = cell.GetComponent<ImageTextButtonListCell> ();
					cellAction = rest;
					detail = "\n    <size=28><color=#f00>" + LocalizeManager.Instance.Get ("負傷中") + "</color></size>";
				} else {
					// Members who are neither healing nor injured get no cell and add nothing to
					// the height.
					continue;
				}
			}
			cellSetAction.Add (() => {
				cellComponent.initCellParameter (chara.id,
					chara.getName () + "  (Lv " + chara.level.ToString () + ")",
					detail,
					CharacterModel.getTypeName (charaTable.type),
					charaTable.image + "_icon",
					cellAction
				);
			});
			// The running total also serves as the y offset passed to the next
			// addImageTextButtonListCell call.
			totalHeight += cell.GetComponent<RectTransform> ().sizeDelta.y;
		}

		System.Action disShowAction = () => {
			ntpTime = null;
			trippingCellList.Clear ();
		};

		// A total height of zero means no cell was added. The time state is reset at once, because
		// the list dialog never opens to reset it on close.
		if (totalHeight <= 0) {
			disShowAction ();
			GameManager.Instance.showMessageDialog (canvas, gameObject, LocalizeManager.Instance.Get("治療が必要な娘がいません。"));
		} else {
			RectTransform rt = listDialog.gameObject.transform as RectTransform;
			rt.sizeDelta = new Vector3 (rt.sizeDelta.x, totalHeight, 0);
			ModalDialog modalDialog = GameManager.Instance.createModalDialog (canvas, gameObject,listDialog.gameObject, LocalizeManager.Instance.Get ("【治療封印】"));
			modalDialog.showedAction = () => {
				foreach (UnityEngine.Events.UnityAction cellAction in cellSetAction) {
					cellAction();
				}
			};
			GameManager.Instance.showDialog (modalDialog, () => disShowAction ());
		}
	}

	// 治療の中断
	private void cancellRest(ImageTextButtonListCell cell){
		CharacterModel chara = GameManager.Instance.loadMember (cell.id);
		ConfirmDialogView confirmDialog;
		if (GameManager.Instance.isJapanese()) {
			confirmDialog = GameManager.Instance.createConfirmDialog (chara.getName () + "の\n治療封印を解除しますか？", LocalizeManager.Instance.Get ("封印解除"));
		} else if (GameManager.Instance.isChinese()) {
			confirmDialog = GameManager.Instance.createConfirmDialog("要结束" + chara.getName() + "的治疗吗？", LocalizeManager.Instance.Get("封印解除"));
		} else {
			confirmDialog = GameManager.Instance.createConfirmDialog(chara.getName() + "\nDo you abort the recovery seal?", LocalizeManager.Instance.Get("封印解除"));
		}
		UnityEngine.Events.UnityAction closedConfirmAct = () => {
			PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
		};
		confirmDialog.singleBtn.onClick.AddListener (() => {
			SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=>{
				closedConfirmAct();

				trippingCellList.Remove (cell);
				chara.trip (null);
				cell.detail.SetText ("\n    <size=28><color=#f00>" + LocalizeManager.Instance.Get ("負傷中") + "</color></size>");
				cell.setCellBtnAction (rest);
				header.setHeaderStatus ();
			});
		});
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, confirmDialog.gameObject), closedConfirmAct);
	}

	/// <summary>
	/// Heal time grows linearly with level. For example, level 10 gives 1200 seconds, shown as
	/// 00:20:00.
	/// </summary>
	private long getRestTripSecond(CharacterModel member){
		return member.level * 120;
	}

	/// <summary>
	/// Splits seconds into h:m:s. For example, 3725 gives hour 1, min 62 - 60 = 2 and s 3725 - 3720
	/// = 5, so "01:02:05". {0:00} pads to two digits, and values of 100 hours or more print more
	/// digits.
	/// </summary>
	private string secondToStr(long sec){
		long hour = sec / 3600;
		long min = (sec / 60) - (hour * 60);
		long s = sec - ((hour * 3600) + (min * 60));
		return string.Format ("{0:00}", hour) + ":" + string.Format ("{0:00}", min) + ":" + string.Format ("{0:00}", s);
	}

	// 治療実施
	private void rest(ImageTextButtonListCell cell){
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;

		CharacterModel chara = GameManager.Instance.loadMember (cell.id);
		ConfirmDialogView confirmDialog;
		if (GameManager.Instance.isJapanese()) {
			confirmDialog = GameManager.Instance.createConfirmDialog (chara.getName () + "を\n治療のために封印しますか？\n\n所要時間  " + secondToStr(getRestTripSecond(chara)), LocalizeManager.Instance.Get ("治療封印"));
		} else if (GameManager.Instance.isChinese()) {
			confirmDialog = GameManager.Instance.createConfirmDialog("要对" + chara.getName() + "进行治疗吗？\n所需时间  " + secondToStr(getRestTripSecond(chara)), LocalizeManager.Instance.Get("治療封印"));
		} else {
			confirmDialog = GameManager.Instance.createConfirmDialog(chara.getName() + "\n\nDo you recover?\nTime " + secondToStr(getRestTripSecond(chara)), LocalizeManager.Instance.Get("治療封印"));
		}
		UnityEngine.Events.UnityAction closedConfirmAct = () => {
			isBtnLock = false;
			PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
		};
		confirmDialog.singleBtn.onClick.AddListener (() => {
			SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
			long sec = getRestTripSecond (chara);
			// This cast needs ntpTime, which is set while the healing list that owns these cells
			// is open.
			chara.trip (((System.DateTime)ntpTime).AddSeconds (sec), true);
			cell.detail.SetText ("\n    <size=28><color=#088>" + LocalizeManager.Instance.Get ("治療中 @") + secondToStr (sec) + "</color></size>");
			cell.setCellBtnAction(cancellRest);
			trippingCellList.Add (cell);
			header.setHeaderStatus ();
			// Member state and the cell are updated before the confirm dialog closes. The close
			// path then releases the lock and the prefab.
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=>{
				closedConfirmAct();
			});
		});
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, confirmDialog.gameObject), closedConfirmAct);
	}

	// 治療結果
	private void restResult(CharacterModel member, ImageTextButtonListCell cell){
		member.setInjury (false);
		member.addTired (-100);
		member.addHp (member.maxHp);
		int addLove = member.addLove (Random.Range (5, 11));
		member.trip (null);

		string addLoveStr = "";
		if (addLove > 0) {
			if (GameManager.Instance.isJapanese()) {
				addLoveStr = "\n\n親愛度が" + addLove.ToString () + "回復しました。";
			} else if (GameManager.Instance.isChinese()) {
				addLoveStr = "\n\n亲密度恢复了" + addLove.ToString() + "点";
			} else {
				addLoveStr = "\n\nReliability has " + addLove.ToString() + "pt recovery.";
			}
		}

		// The cell is greyed and given no action, so one heal cannot be collected twice.
		cell.detail.SetText (string.Empty);
		cell.disableCellColor (true);
		cell.setCellBtnAction (null);
		header.setHeaderStatus ();

		GameManager.Instance.showMessageDialog (
			canvas,
			gameObject,
			member.getName () + LocalizeManager.Instance.Get ("の治療が終わり、\n封印を解きました。") + addLoveStr
		);
	}

	/// <summary>
	/// Checks the lock but does not take it, so the item list opens over the summon dialog without
	/// changing button state.
	/// </summary>
	private void summonItemBtnAction(){
		if (isBtnLock) {
			return;
		}
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		showSummonItemListDialog ();
	}

	/// <summary>
	/// Lists owned items of the four summon types. Unlike the other lists, these cells are filled
	/// immediately rather than after the dialog shows. A null or empty result shows a message and
	/// opens no list.
	/// </summary>
	private void showSummonItemListDialog(){
		List<ItemModel.ITEM_TYPE> typeList = new List<ItemModel.ITEM_TYPE> ();
		typeList.Add (ItemModel.ITEM_TYPE.SUMMON_GOOD);
		typeList.Add (ItemModel.ITEM_TYPE.SUMMON_NEUTRAL);
		typeList.Add (ItemModel.ITEM_TYPE.SUMMON_EVIL);
		typeList.Add (ItemModel.ITEM_TYPE.SUMMON_BOOK);
		List<ItemModel> haveItems = GameManager.Instance.getHaveItemList (typeList);
		if (haveItems == null || haveItems.Count <= 0) {
			GameManager.Instance.showMessageDialog (canvas, gameObject, LocalizeManager.Instance.Get ("召喚書を持っていません。"));
			return;
		}

		listDialog.clearListDialog ();

		float cellHeight = 0;
		foreach (ItemModel item in haveItems) {
			ItemTable itemTable = item.getTable ();
			string itemName = itemTable.name;
			string detail = itemTable.detail;

			GameObject cell = listDialog.addImageTextButtonListCell (cellHeight);
			ImageTextButtonListCell cellComponent = cell.GetComponent<ImageTextButtonListCell>();
			cellComponent.initCellParameter (
				item.id,
				itemName,
				detail,
				LocalizeManager.Instance.Get("所持：") + item.haveCount.ToString () + LocalizeManager.Instance.Get("個"),
				itemTable.getSprite (),
				onClickSummonItemBtn
			);
			cellHeight += cell.GetComponent<RectTransform> ().sizeDelta.y;
		}

		RectTransform rt = listDialog.gameObject.transform as RectTransform;
		rt.sizeDelta = new Vector3 (rt.sizeDelta.x, cellHeight, 0);

		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, listDialog.gameObject, LocalizeManager.Instance.Get ("【召喚アイテム選択】")));
	}

	/// <summary>
	/// Records the chosen item, shows its name and sprite on the summon dialog, enables the summon
	/// button, and closes the top dialog, which is the item list.
	/// </summary>
	private void onClickSummonItemBtn(ImageTextButtonListCell cell){
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;

		selectSummonItem = GameManager.Instance.loadItem (cell.id).getTable ();
		summonItemName.text = selectSummonItem.name;
		summonItemBtn.image.sprite = cell.image.sprite;
		summonBtn.enabled = true;
		summonBtnImage.color = new Color (1f, 1f, 1f, 1f);
		GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow();

		isBtnLock = false;
	}

	/// <summary>
	/// Clears the scene character's messages and closes the summon dialog. The animation coroutine
	/// starts only after the close finishes.
	/// </summary>
	private void summonBtnAction(){
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		standCharacter.clearMessage ();
		GameManager.Instance.modalDialogList [GameManager.Instance.modalDialogList.Count - 1].disShow (()=>{
			isBtnLock = false;
			StartCoroutine(summonAnime());
		});
	}

	/// <summary>
	/// Keeps the buttons locked for the whole animation. Mathf.Lerp clamps t, so alpha stays within
	/// 0 to 1 even when time passes FADE_INTERVAL on the last loop.
	/// </summary>
	private IEnumerator summonAnime(){
		summonAnimeTexture.gameObject.SetActive (true);
		ParticleSystem.EmissionModule em = summonParticle.emission;
		em.enabled = true;
		summonParticle.Play ();
		isBtnLock = true;

		float time = 0.0f;
		while (time <= FADE_INTERVAL) {
			float alpha = Mathf.Lerp (0f, 1f, time / FADE_INTERVAL);
			summonAnimeTexture.color = new Color (1f, 1f, 1f, alpha);
			time += Time.deltaTime;
			// Yielding 0 waits one frame, so each pass advances time by that frame's deltaTime.
			yield return 0;
		}

		time = 0.0f;
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/magic-attack-holy1");
		while (time <= WAIT_TIME) {
			time += Time.deltaTime;
			yield return 0;
		}

		summonParticle.Stop ();
		// In the tutorial, setBtnLock also dims the footer. Outside it, the lock is released later
		// by the result dialog's showedAction.
		if (isTutorial) {
			setBtnLock (true);
		}

		time = 0.0f;
		while (time <= FADE_INTERVAL) {
			float alpha = Mathf.Lerp (1f, 0f, time / FADE_INTERVAL);
			summonAnimeTexture.color = new Color (1f, 1f, 1f, alpha);
			time += Time.deltaTime;
			yield return 0;
		}
		summonAnimeTexture.gameObject.SetActive (false);

		summonResult ();
	}

	/// <summary>
	/// Compares the member count before and after GameManager.summon to tell a new character from a
	/// duplicate. The summon UI is then reset to its unselected state, so the next summon needs a
	/// fresh item choice.
	/// </summary>
	private void summonResult(){
		int beforeCount = GameManager.Instance.nowData.memberDict.Count;
		CharacterModel member = GameManager.Instance.summon(selectSummonItem);

		summonItemName.text = LocalizeManager.Instance.Get ("召喚書を選択");
		summonItemBtn.image.sprite = Resources.Load<Sprite>("image/mark_question");
		summonBtn.enabled = false;
		summonBtnImage.color = new Color (0.5f, 0.5f, 0.5f, 0.5f);
		selectSummonItem = null;

		ModalDialog resultDialog = GameManager.Instance.createModalDialog (canvas, gameObject, SummonResultDialog, string.Empty);
		summonResultCharacter.charaImage.sprite = Resources.Load<Sprite> (member.getTable().image);
		summonResultCharacter.autoClearFlag = false;
		// The close button does nothing until the dialog has shown. After that, the first tap
		// either closes the dialog, when no message is pending, or advances the message and sets
		// the next tap to close.
		resultDialog.closeBtnAction = () => {};
		// Captured now because isTutorial is set false further down this method, before
		// showedAction runs.
		bool tmpTutorial = isTutorial;
		resultDialog.showedAction = () => {
			// 閉じるボタンの挙動をメッセージに応じて変化させる
			resultDialog.closeBtnAction = () => {
				// 閉じるボタンを「メッセージ破棄」「文字送り」「ダイアログ閉じる」の挙動に使い分ける処理
				if (summonResultCharacter.isMessageStrEmpty()) {
					SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/cancel2");
					resultDialog.disShow ();
				} else {
					summonResultCharacter.CharacterBtnAction();
					resultDialog.closeBtnAction = () => {
						SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/cancel2");
						resultDialog.disShow ();
					};
				}
			};

			// ボタンをロック解除
			if (!tmpTutorial) {
				isBtnLock = false;
			}
		};

		// When the count did not grow, the summon is a duplicate. It gives 10 affection, adds
		// nextLevelExp when the member is below Common.MAX_LEVEL, and the text reports the
		// level-up and any affection gain. The re-summon line is queued only for Japanese or
		// Chinese.
		if (beforeCount >= GameManager.Instance.nowData.memberDict.Count) {
			if (GameManager.Instance.isJapanese() || GameManager.Instance.isChinese()) {
				summonResultCharacter.messageList.Add (member.getTable ().messageReSummon);
			}
			int addLove = member.addLove (10);
			string message;
			if (member.level < Common.MAX_LEVEL) {
				member.addExp (member.nextLevelExp);
				message = member.getTable ().name + LocalizeManager.Instance.Get ("が召喚されて\nレベルアップしました！");
			} else {
				message = member.getTable ().name + LocalizeManager.Instance.Get ("が召喚されました。");
			}
			if (addLove > 0) {
				message = message + LocalizeManager.Instance.Get("\n親愛度が") + addLove.ToString() + LocalizeManager.Instance.Get("上昇しました。");
			}
			summonResultText.text = message;
			GameManager.Instance.showDialog (resultDialog);
			header.setHeaderStatus ();
		} else {
			// A new member. In the tutorial, it becomes the partner, the menu button returns, and
			// follow-up lines are queued to play after the result dialog closes. Then the tutorial
			// ends and the header refreshes.
			if (GameManager.Instance.isJapanese() || GameManager.Instance.isChinese()) {
				summonResultCharacter.messageList.Add (member.getTable ().messageSummon);
			}
			if (isTutorial) {
				GameManager.Instance.setPartner (member);
			}
			summonResultText.text = member.getTable ().name + LocalizeManager.Instance.Get ("が召喚されました。");
			if (isTutorial) {
				GameManager.Instance.setPartner (member);
				header.menuBtn.gameObject.SetActive (true);
				standCharacter.messageList.Add (LocalizeManager.Instance.Get ("す、すごいです召喚師さん！\nこんな高位の神霊をいきなり召喚してしまうなんて…。"));
				standCharacter.messageList.Add (LocalizeManager.Instance.Get ("と、とにかく！\nすごい力を持ってる子ですから、大事に育ててあげてくださいね！"));
				GameManager.Instance.showDialog (resultDialog, ()=>{
					standCharacter.CharacterBtnAction(0.1f);
				});
				isTutorial = false;
				header.setHeaderStatus ();
			} else {
				GameManager.Instance.showDialog (resultDialog);
			}
		}
		// Starts the result character's queued message, if any.
		summonResultCharacter.CharacterBtnAction ();
	}

	// パートナー交代
	private void showPartnerListDialog(){
		if (GameManager.Instance.nowData.memberDict.Count < 2) {
			GameManager.Instance.showMessageDialog (canvas, gameObject, LocalizeManager.Instance.Get("交代できる娘がいません。"));
			return;
		}

		float totalHeight = 0;

		listDialog.clearListDialog ();

		List<UnityEngine.Events.UnityAction> cellSetAction = new List<UnityEngine.Events.UnityAction> ();
		foreach (CharacterModel model in GameManager.Instance.nowData.memberList()) {
			if(GameManager.Instance.nowData.partnerId == model.id){
				continue;
			}

			CharacterModel chara = GameManager.Instance.loadMember (model.id);
			CharacterTable charaTable = model.getTable ();

			bool isDisable = false;
			UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellAction = null;

			string conditionColorStr = string.Empty;
			if (model.tripEndTime != null) {
				if (chara.isRestTrip) {
					conditionColorStr = LocalizeManager.Instance.Get ("\n  状態  <color=#088>治療中</color>");
				} else {
					conditionColorStr = LocalizeManager.Instance.Get ("\n  状態  <color=#65F>遠征中</color>");
				}
				isDisable = true;
			} else {
				conditionColorStr = "\n  " + LocalizeManager.Instance.Get("状態") + "  <color=" + Common.getConditionColorHex (model) + ">" + Common.getConditionName (model) + "</color>";
				cellAction = onClickPartnerChange;
			}
			string detail =
					  "  HP " + model.hp.ToString () + "/" + model.maxHp.ToString ()
					+ "   MP " + model.mp.ToString () + "/" + model.maxMp.ToString ()
					+ conditionColorStr;

			string image = charaTable.image + "_icon";

			GameObject cell = listDialog.addImageTextButtonListCell (totalHeight);
			ImageTextButtonListCell cellComponent = cell.GetComponent<ImageTextButtonListCell>();
			cellSetAction.Add (() => {
				cellComponent.initCellParameter (chara.id,
					chara.getName () + "  (Lv " + chara.level.ToString () + ")",
					detail,
					Common.getElementName(charaTable.element),
					image,
					cellAction,
					isDisable
				);
			});
			totalHeight += cell.GetComponent<RectTransform> ().sizeDelta.y;
		}

		RectTransform rt = listDialog.gameObject.transform as RectTransform;
		rt.sizeDelta = new Vector3 (rt.sizeDelta.x, totalHeight, 0);

		ModalDialog modalDialog = GameManager.Instance.createModalDialog (canvas, gameObject, listDialog.gameObject, LocalizeManager.Instance.Get ("【パートナー交代】"));
		modalDialog.showedAction = () => {
			foreach (UnityEngine.Events.UnityAction cellAction in cellSetAction) {
				cellAction();
			}
		};
		GameManager.Instance.showDialog (modalDialog);
	}

	// 交代完了
	private void onClickPartnerChange(ImageTextButtonListCell cell){
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;

		GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=>{
			GameManager.Instance.setPartner(GameManager.Instance.loadMember(cell.id));
			header.setHeaderStatus();
			isBtnLock = false;
		});		
	}

	/// <summary>
	/// Stores the lock and mirrors it to the header. Locking dims all five footer buttons to alpha
	/// 0.4. Unlocking always restores button 3, and restores the others only outside the tutorial.
	/// Handlers that set isBtnLock directly leave the colors unchanged.
	/// </summary>
	public void setBtnLock(bool isBtnLock){
		this.isBtnLock = isBtnLock;
		header.setBtnLock(isBtnLock);
		if (this.isBtnLock) {
			// button color change
			footerBtn1.image.color = new Color (1f, 1f, 1f, 0.4f);
			footerBtn2.image.color = new Color (1f, 1f, 1f, 0.4f);
			footerBtn3.image.color = new Color (1f, 1f, 1f, 0.4f);
			footerBtn4.image.color = new Color (1f, 1f, 1f, 0.4f);
			footerBtn5.image.color = new Color (1f, 1f, 1f, 0.4f);
		} else {
			// button color change
			footerBtn3.image.color = new Color (1f, 1f, 1f, 1f);
			if (isTutorial) {
				footerBtn1.image.color = new Color (1f, 1f, 1f, 0.4f);
				footerBtn2.image.color = new Color (1f, 1f, 1f, 0.4f);
				footerBtn4.image.color = new Color (1f, 1f, 1f, 0.4f);
				footerBtn5.image.color = new Color (1f, 1f, 1f, 0.4f);
			} else {
				footerBtn1.image.color = new Color (1f, 1f, 1f, 1f);
				footerBtn2.image.color = new Color (1f, 1f, 1f, 1f);
				footerBtn4.image.color = new Color (1f, 1f, 1f, 1f);
				footerBtn5.image.color = new Color (1f, 1f, 1f, 1f);
			}
		}
	}
}
