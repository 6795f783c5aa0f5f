/*
 * Drives the bar screen, where a standing character talks, the header is shown, and five footer
 * buttons open the meal, daily kill-quest, strategy-hint, collection and move menus. Every handler
 * first checks the shared isBtnLock flag and returns if it is set, so only one action runs at a
 * time. setBtnLock sets that flag, mirrors it to the header and dims the footer. Meal, quest and
 * collection lists all reuse the single listDialogComponent: each one clears it, adds cells at a
 * running height, sizes the content to their total, then opens it as a modal dialog. Idle lines
 * keep coming because each closed speech balloon queues a new random line.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Data;
using UnityEngine.UI;
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames;

/// <summary>
/// 酒場画面コンポーネント
/// </summary>
public class BarScene : MonoBehaviour {

	/// <summary>
	/// タップエフェクト
	/// </summary>
	public ParticleSystem touchEffect;
	/// <summary>
	/// Canvas
	/// </summary>
	public GameObject canvas;
	/// <summary>
	/// 立ち絵キャラクタ
	/// </summary>
	public StandCharacter standCharacter;
	/// <summary>
	/// ヘッダ
	/// </summary>
	public Header header;

	/// <summary>
	/// フッタ：左端ボタン
	/// </summary>
	public Button footerBtn1;
	/// <summary>
	/// フッタ：左2ボタン
	/// </summary>
	public Button footerBtn2;
	/// <summary>
	/// フッタ：中ボタン
	/// </summary>
	public Button footerBtn3;
	/// <summary>
	/// フッタ：右2ボタン
	/// </summary>
	public Button footerBtn4;
	/// <summary>
	/// フッタ：右端ボタン
	/// </summary>
	public Button footerBtn5;
	/// <summary>
	/// フッタ：左端ボタンテキスト
	/// </summary>
	public Text footerBtn1Txt;
	/// <summary>
	/// フッタ：左2ボタンテキスト
	/// </summary>
	public Text footerBtn2Txt;
	/// <summary>
	/// フッタ：中ボタンテキスト
	/// </summary>
	public Text footerBtn3Txt;
	/// <summary>
	/// フッタ：右2ボタンテキスト
	/// </summary>
	public Text footerBtn4Txt;
	/// <summary>
	/// フッタ：右端ボタンテキスト
	/// </summary>
	public Text footerBtn5Txt;

	/// <summary>
	/// 図鑑ダイアログ
	/// </summary>
	public GameObject collectDialog;
	/// <summary>
	/// 図鑑：左ボタン
	/// </summary>
	public Button demiCollectBtn;
	/// <summary>
	/// 図鑑：中ボタン
	/// </summary>
	public Button enemyCollectBtn;
	/// <summary>
	/// 図鑑：右ボタン
	/// </summary>
	public Button itemCollectBtn;
	/// <summary>
	/// 図鑑：左ボタンテキスト
	/// </summary>
	public Text demiCollectBtnTxt;
	/// <summary>
	/// 図鑑：中ボタンテキスト
	/// </summary>
	public Text enemyCollectBtnTxt;
	/// <summary>
	/// 図鑑：右ボタンテキスト
	/// </summary>
	public Text itemCollectBtnTxt;
	/// <summary>
	/// リストダイアログコンポーネント
	/// </summary>
	public ListDialog listDialogComponent;

	/// <summary>
	/// 読み込み中ロックボタン
	/// </summary>
	public Button loadingLockBtn;

	/// <summary>
	/// ボタン押下抑制フラグ
	/// true:抑制中
	/// </summary>
	private bool isBtnLock;

	/// <summary>
	/// 食事メニュー
	/// </summary>
	private enum MealType {
		/// <summary>
		/// Numeric values are declaration order (BREAD 0, WINE 1, MEAT 2, PIZZA 3) and are used as
		/// cell ids in showMealMenu; the menu lists them in a different order (bread, pizza, wine,
		/// meat).
		/// </summary>
		BREAD,
		WINE,
		MEAT,
		PIZZA,
	}

	/// <summary>
	/// 図鑑リストに表示する図鑑のタイプ
	/// </summary>
	private enum CollectListType {
		/// <summary>
		/// Picks the master table, the title, the achievement check and the ownership test in
		/// showCollectListDialog and existCollect.
		/// </summary>
		DEMI,
		ENEMY,
		ITEM,
	}


	/// <summary>
	/// 開始処理
	/// </summary>
	void Start () {
		// ゴールド/トロフィー状態
		header.setHeaderStatus();
		// Clears the shared list dialog before the header moves to another scene; MoveDialog gets
		// the same callback in footerBtnAction5.
		header.beforeTransferAction = () => { listDialogComponent.clearListDialog(); };

		// フッタの設定(配置と機能決定)
		footerBtn1.onClick.AddListener(footerBtnAction1);
		footerBtn2.onClick.AddListener(footerBtnAction2);
		footerBtn3.onClick.AddListener(footerBtnAction3);
		footerBtn4.onClick.AddListener(footerBtnAction4);
		footerBtn5.onClick.AddListener(footerBtnAction5);

		// フッタのテキスト
		footerBtn1Txt.text = LocalizeManager.Instance.Get("食事");
		footerBtn2Txt.text = LocalizeManager.Instance.Get("討伐依頼");
		footerBtn3Txt.text = LocalizeManager.Instance.Get("攻略情報");
		footerBtn4Txt.text = LocalizeManager.Instance.Get("図鑑");
		footerBtn5Txt.text = LocalizeManager.Instance.Get("場所移動");

		// 図鑑ボタンのイベント設定
		demiCollectBtn.onClick.AddListener(demiCollectBtnAction);
		enemyCollectBtn.onClick.AddListener(enemyCollectBtnAction);
		itemCollectBtn.onClick.AddListener(itemCollectBtnAction);

		demiCollectBtnTxt.text = LocalizeManager.Instance.Get("モン娘図鑑");
		enemyCollectBtnTxt.text = LocalizeManager.Instance.Get("モンスター図鑑");
		itemCollectBtnTxt.text = LocalizeManager.Instance.Get("アイテム図鑑");

		// ボタンアニメーション
		standCharacter.setCharacterBtnAction(null);

		// ボタン抑制のイベント処理
		standCharacter.messageStartAction = () => {
			setBtnLock(true);
		};

		standCharacter.messageEndAction = () => {
			setBtnLock(false);
		};

		// A returning visitor gets a single greeting line; a first visit instead locks input and
		// plays a four-line introduction.
		if (GameManager.Instance.nowData.isVisitedBar) {
			// 2回目以降
			setMessage(LocalizeManager.Instance.Get("あら、いらっしゃい。\n何か食べてく？"));
		} else {
			// メッセージ表示
			setBtnLock(true);

			// These lines are queued in this order and shown in sequence by the standing
			// character.
			standCharacter.messageList.Add(LocalizeManager.Instance.Get("いらっしゃい。\n食事？それとも宿泊かしら？"));
			standCharacter.messageList.Add(LocalizeManager.Instance.Get("あぁ、あなたがエインの言ってた召喚師なのね。"));
			standCharacter.messageList.Add(LocalizeManager.Instance.Get("私はミア。\n見てのとおり、この村で酒場をやってるわ。"));
			standCharacter.messageList.Add(LocalizeManager.Instance.Get("あなたの行くダンジョンの情報も集めておくから、食事がてら顔出すようにしてね。"));
			// After the introduction balloon closes, the visit flag is set and saved, so the intro
			// never plays again, and then the random idle chatter starts.
			standCharacter.balloonCloseAction = () => {
				GameManager.Instance.nowData.isVisitedBar = true;
				GameManager.Instance.saveGameData();
				setMessage();
			};
			standCharacter.CharacterBtnAction(0.2f);
		}
	}

	/// <summary>
	/// メッセージ設定
	/// </summary>
	private void setMessage() {
		// Picks one of two idle lines at random; the default label shares case 0, so any other
		// value would also give the first line.
		string message = string.Empty;
		// The integer overload of Random.Range excludes its upper bound, so this yields only 0 or
		// 1.
		switch (UnityEngine.Random.Range(0, 2)) {
			default:
			case 0: message = LocalizeManager.Instance.Get("お客も少ないし、ゆっくりしてていいわよ。"); break;
			case 1: message = LocalizeManager.Instance.Get("ダンジョンの情報が必要かしら？"); break;
		}

		// Hands off to the overload, which queues the line and re-arms the balloon callback.
		setMessage(message);
	}

	/// <summary>
	/// メッセージ設定
	/// </summary>
	/// <param name="message">表示メッセージ</param>
	private void setMessage(string message) {
		// Queues the line rather than replacing the queue, so anything already pending is shown
		// first.
		standCharacter.messageList.Add(message);

		// Each closed balloon calls the parameterless setMessage, which queues a new random line
		// and sets this callback again, so idle chatter repeats for as long as the scene is open.
		standCharacter.balloonCloseAction = () => {
			setMessage();
		};
	}

	void Update () {
		// タップエフェクト処理
		if (Input.GetMouseButtonDown(0)) {
			// Clear stops any burst already playing so the effect restarts at the new tap point.
			touchEffect.Clear();
			// Converts the tap's screen position to a world point 5 units in front of the camera,
			// so the particles appear under the finger or cursor.
			touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5.0f));
			touchEffect.Play();
		}
	}

	/// <summary>
	/// フッターボタン 食事
	/// </summary>
	private void footerBtnAction1() {
		// Shared guard used by every footer, collection and meal handler: a set flag means another
		// action or a message is in progress.
		if (isBtnLock) {
			return;
		}

		// Locks only for the call below; showEatMemberList also resets the flag itself once its
		// dialog is requested.
		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// Builds the member list and opens it; picking a member continues in showMealMenu.
		showEatMemberList();

		isBtnLock = false;
	}

	/// <summary>
	/// フッターボタン 討伐依頼
	/// </summary>
	private void footerBtnAction2() {
		if (isBtnLock) {
			return;
		}

		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// The loading lock button and indicator stay visible until the time callback arrives, and
		// are hidden first thing inside it, whether or not the lookup succeeded.
		loadingLockBtn.gameObject.SetActive(true);
		GameManager.Instance.startLoadingIndicator();
		// Quest refresh is decided from the time returned by GameManager.getUTCDateTime rather
		// than the device clock; a null result is shown as a network error and no list is opened.
		GameManager.Instance.getUTCDateTime((dateTime) => {
			GameManager.Instance.stopLoadingIndicator();
			loadingLockBtn.gameObject.SetActive(false);
			if (dateTime != null) {
				// Adds a fixed +9 hours to the UTC time; for example 16:00 UTC becomes 01:00 of
				// the next day, so the quest day rolls over at Japanese midnight.
				DateTime jstDatetime = ((DateTime)dateTime).AddHours(9); // UTCから日本時間（JST）に変換する
				// Drops the time of day so that only calendar days are compared with
				// killQuestRefreshDate.
				DateTime jstTime = jstDatetime.Date;

				// Quests are regenerated when the list is empty or the current day is strictly
				// later than the stored refresh date; on the same day the existing list, with its
				// progress, is shown unchanged.
				if (GameManager.Instance.nowData.killQuestList.Count <= 0 || jstTime.CompareTo(GameManager.Instance.nowData.killQuestRefreshDate) > 0) {
					// 討伐依頼の更新処理
					MessageDialogView refreshMsgDialog = GameManager.Instance.createMessageDialog(LocalizeManager.Instance.Get("本日の討伐依頼を確認しました。"));
					// The notice is shown first; when it closes, its object goes back to
					// PrefabManager, the list is rebuilt for today's date, and then the list
					// dialog opens.
					GameManager.Instance.showDialog(
							GameManager.Instance.createModalDialog(canvas, gameObject, refreshMsgDialog.gameObject, string.Empty), 
							() => {
								PrefabManager.Instance.ReleaseGameObject(refreshMsgDialog.gameObject);
								GameManager.Instance.refreshKillQuestList(jstTime);
								showDailyQuestList();
							}
						);
				} else {
					showDailyQuestList();
				}
			} else {
				// Error text and title go through showMessageDialog; nothing in the quest data is
				// changed on this path.
				GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("時間の取得に失敗しました。\n\nクエスト確認には\nインターネット接続が必要です。"), "【Error】");
			}
		});
		isBtnLock = false;
	}

	/// <summary>
	/// フッターボタン 攻略情報
	/// </summary>
	private void footerBtnAction3() {
		if (isBtnLock) {
			return;
		}

		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// Walks the dungeon rows in table order and stops at the first dungeon whose boss has not
		// been killed; if every boss is dead, targetDungeon ends up null.
		DataTable dungeonTable = SQLiteManager.Instance.getDataTable("dungeon");

		DungeonTable targetDungeon = null;
		foreach (DataRow row in dungeonTable.Rows) {
			targetDungeon = new DungeonTable(row);
			if (!GameManager.Instance.existKilledMonster(targetDungeon.bossId)) {
				break;
			} else {
				targetDungeon = null;
			}
		}

		// The balloon callback is detached before the queue is cleared, and set again below once
		// the new lines are queued.
		standCharacter.balloonCloseAction = null;
		standCharacter.clearMessage();

		// Null means every dungeon boss is recorded as killed, so the character says the closing
		// lines instead of a hint.
		if (targetDungeon == null) {
			standCharacter.messageList.Add(LocalizeManager.Instance.Get("あなたがあの魔導書を回収してからは、新しい魔物の報告は特に無くなったわね。"));
			standCharacter.messageList.Add(LocalizeManager.Instance.Get("とはいえ、暴れてる魔物は残ってるものね。\nまだまだよろしく頼むわよ♪"));
			// Outside China, the main-boss achievement is reported at 100% only when it exists and
			// is not yet unlocked; the report callback ignores its result.
			if (!GameManager.IsChina()) {
				GooglePlayGames.BasicApi.Achievement achievement = PlayGamesPlatform.Instance.GetAchievement("YOUR_ACHIEVEMENT_ID_MAIN_BOSS");
				if (achievement != null && !achievement.IsUnlocked) {
					PlayGamesPlatform.Instance.ReportProgress("YOUR_ACHIEVEMENT_ID_MAIN_BOSS", 100.0f, (bool success) => { });
				}
			}
		} else {
			// Each dungeon row provides two hint lines, shown in order.
			standCharacter.messageList.Add(targetDungeon.info1);
			standCharacter.messageList.Add(targetDungeon.info2);
		}

		// After the hint or closing lines finish, the idle chatter loop resumes.
		standCharacter.balloonCloseAction = () => {
			setMessage();
		};
		standCharacter.CharacterBtnAction(0.2f);
	}

	/// <summary>
	/// フッターボタン 収集物
	/// </summary>
	private void footerBtnAction4() {
		if (isBtnLock) {
			return;
		}

		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// Opens the scene's collectDialog as a modal; the lock is released right after the request
		// is made, so the three collection buttons inside it can respond.
		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(
				canvas,
				gameObject,
				collectDialog,
				LocalizeManager.Instance.Get("【図鑑選択】")
			)
		);

		isBtnLock = false;
	}

	/// <summary>
	/// フッターボタン 場所移動
	/// </summary>
	private void footerBtnAction5() {
		if (isBtnLock) {
			return;
		}

		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// Takes a MoveDialog instance from PrefabManager and configures it for the bar before
		// showing it; this scene's speech is stopped while it is open.
		GameObject moveDialogPrefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/MoveDialog"), Vector3.zero, Quaternion.identity);
		MoveDialog moveDialog = moveDialogPrefab.GetComponent<MoveDialog>();
		moveDialog.canvas = canvas;
		moveDialog.setButtonOnClick(MoveDialog.SceneType.Bar);
		// Same clean-up as the header's transfer callback, so the shared list dialog is cleared
		// before any scene change.
		moveDialog.beforeTransferAction = () => { listDialogComponent.clearListDialog(); };
		standCharacter.balloonCloseAction = null;
		standCharacter.clearMessage();

		// ダイアログ表示
		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(
				canvas,
				gameObject,
				moveDialogPrefab,
				LocalizeManager.Instance.Get("【移動メニュー】")
			),
			() => {
				// On close, the instance goes back to PrefabManager, and only then is the lock
				// released and idle chatter restarted; the lock set above is held for the whole
				// time the dialog is open.
				PrefabManager.Instance.ReleaseGameObject(moveDialogPrefab);
				isBtnLock = false;
				setMessage();
			}
		);
	}

	/// <summary>
	/// 食事相手一覧ダイアログ表示処理
	/// </summary>
	private void showEatMemberList() {
		// リストダイアログ初期化
		listDialogComponent.clearListDialog();

		// Running y offset: each cell is added at the sum of the heights before it, and the final
		// sum becomes the list height (for example three 120-high cells give offsets 0, 120, 240
		// and a height of 360).
		float contentHeight = 0.0f;

		GameObject expandCell;
		ImageTextButtonListCell cellScript;
		UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction;

		// One cell per party member; members who cannot eat still appear, but greyed out and
		// without an action.
		foreach (CharacterModel member in GameManager.Instance.nowData.memberList()) {
			// セルの追加
			expandCell = listDialogComponent.addImageTextButtonListCell(contentHeight);
			cellScript = expandCell.GetComponent<ImageTextButtonListCell>();

			cellBtnAction = null;

			bool disableCell = false;
			string detail1 = string.Empty;
			// HP and MP are shown as current/max on two indented lines, for example "  HP 40/120".
			string detail2 = "  HP " + member.hp.ToString() + "/" + member.maxHp.ToString() 
				+ "\n  MP " + member.mp.ToString() + "/" + member.maxMp.ToString();

			// A member on a rest trip is checked first and disabled; any other member with a
			// non-null tripEndTime is disabled too, and only the rest get a click action.
			if (member.isRestTrip) {
				disableCell = true;
				detail1 = "<color=#0BF>" + LocalizeManager.Instance.Get("治療中") + "</color>";
			} else {
				DateTime? tripEnd = member.tripEndTime;
				if (tripEnd != null) {
					disableCell = true;
					detail1 = "<color=#65F>" + LocalizeManager.Instance.Get("遠征中") + "</color>";
				} else {
					// 体調状態によりボタン押下の有無
					detail1 = "<color=" + Common.getConditionColorHex(member) + ">" + Common.getConditionName(member) + "</color>";
					// The list dialog is the topmost entry in modalDialogList; it is dismissed
					// first, and the meal menu is built in the disShow callback, because both
					// dialogs share listDialogComponent.
					cellBtnAction = (listCell) => {
						GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1]
							.disShow(() => {
								// The member is fetched again by the clicked cell's id through
								// loadMember, instead of reusing the loop variable.
								showMealMenu(GameManager.Instance.loadMember(listCell.id));
							});
					};
				}
			}

			// セルのパラメータ設定
			cellScript.initCellParameter(
				member.id,
				member.getName() + "  (Lv " + member.level.ToString() + ")",
				detail2,
				detail1,
				member.getTable().image + "_icon",
				cellBtnAction,
				disableCell
			);

			// 高さ設定
			contentHeight += ((RectTransform)expandCell.transform).sizeDelta.y;
		}

		// リスト(ContentProvider)のサイズを設定
		RectTransform listRectTrans = (RectTransform)listDialogComponent.gameObject.transform;
		// Only the height changes; the width keeps its current value.
		listRectTrans.sizeDelta = new Vector3(listRectTrans.sizeDelta.x, contentHeight);

		// ダイアログ表示
		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(
				canvas,
				gameObject,
				listDialogComponent.gameObject,
				LocalizeManager.Instance.Get("【食事相手】")
			)
		);

		// Clears the lock here as well; meal cells later take and release it again for each order.
		isBtnLock = false;
	}

	/// <summary>
	/// 食事メニュー一覧ダイアログ表示処理
	/// </summary>
	/// <param name="member">食事相手メンバー</param>
	private void showMealMenu(CharacterModel member) {
		// リストダイアログ初期化
		listDialogComponent.clearListDialog();

		// Builds four fixed menu cells; each has its own price, love gain and recovery, but all
		// follow the same confirm-then-pay flow.
		float contentHeight = 0.0f;
		GameObject expandCell;
		ImageTextButtonListCell cellScript;

		// パンを食べる
		expandCell = listDialogComponent.addImageTextButtonListCell(contentHeight);
		cellScript = expandCell.GetComponent<ImageTextButtonListCell>();
		// Bread: 100G, resets tiredness by 100 and raises love by 2 only when the member is HUNGRY
		// or VERY_HUNGRY; it restores no HP or MP.
		cellScript.initCellParameter(
			(int)MealType.BREAD,
			LocalizeManager.Instance.Get("ライ麦パン"),
			LocalizeManager.Instance.Get("シンプルなパン。\n味気ないがお腹は満たせる。"),
			LocalizeManager.Instance.Get("価格：") + "100G",
			"DiWoLootIcons/rye_bread",
			(listCell) => {
				// Each meal cell takes the shared lock for as long as its confirm dialog is open;
				// closedAct releases it.
				if (isBtnLock) {
					return;
				}
				isBtnLock = true;

				// The balance is checked before the dialog opens and is only deducted after
				// confirmation; with less than 100 the lock is released at once and a
				// not-enough-money message is shown.
				if (GameManager.Instance.nowData.money >= 100) {
					ConfirmDialogView orderConfirmDialog;
					// Confirm text and button label are chosen by language check: Japanese, then
					// Chinese, with English for everything else.
					if (GameManager.Instance.isJapanese()) {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								member.getName() + "に\nパンを食べさせますか？",
								"注文する [100G]"
							);
					} else if (GameManager.Instance.isChinese()) {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								"要和" + member.getName() + "一起品尝黑麦面包吗？",
								"点菜 [100G]"
							);
					} else {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								"Do you eat the bread with " + member.getName() + "?",
								"Order [100G]"
							);
					}

					// Releases the lock and returns the confirm dialog to PrefabManager; it is
					// used both as the dialog's close callback and at the start of the purchase
					// path.
					UnityAction closedAct = () => {
						isBtnLock = false;
						PrefabManager.Instance.ReleaseGameObject(orderConfirmDialog.gameObject);
					};

					// The single confirm button plays the payment sound, dismisses the top modal
					// (the confirm dialog), and applies the purchase in the dismiss callback.
					orderConfirmDialog.singleBtn.onClick.AddListener(() => {
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
						GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1]
							.disShow(() => {
								closedAct();

								// Stays 0 unless the member is hungry, so a love line is only
								// added to the result message after a real gain.
								int addedLove = 0;
								// 空腹時には親密上昇量アップ
								if (member.getConditionType() == CharacterModel.CONDITION_TYPE.HUNGRY
									|| member.getConditionType() == CharacterModel.CONDITION_TYPE.VERY_HUNGRY) {
									addedLove = member.addLove(2);
								}

								// The negative value lowers tiredness by up to 100; the same
								// amount is used for every menu item.
								member.addTired(-100);

								string deltaStatus = string.Empty;
								// The old value is rebuilt as current love minus the returned
								// gain; for example if love is now 12 and addLove returned 2, the
								// line reads "10 => 12".
								if (addedLove > 0) {
									deltaStatus = LocalizeManager.Instance.Get("\n親愛:") + (member.love - addedLove).ToString() + " => " + member.love.ToString();
								}

								// 実行
								GameManager.Instance.addMoney(-100);
								header.setHeaderStatus();
								if (GameManager.Instance.isJapanese()) {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										member.getName() + "といっしょに\nライ麦パンを食べました。" + deltaStatus);
								} else if (GameManager.Instance.isChinese()) {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										"和" + member.getName() + "一起品尝了黑麦面包。" + deltaStatus);
								} else {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										"Ate the bread along with " + member.getName() + "." + deltaStatus);
								}
							});
					});

					GameManager.Instance.showDialog(
						GameManager.Instance.createModalDialog(
							canvas,
							gameObject,
							orderConfirmDialog.gameObject,
							null
						),
						closedAct
					);
				} else {
					isBtnLock = false;
					GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("お金が足りません。"));
				}
			}
		);

		contentHeight += ((RectTransform)expandCell.transform).sizeDelta.y;

		// ピザを食べる
		expandCell = listDialogComponent.addImageTextButtonListCell(contentHeight);
		cellScript = expandCell.GetComponent<ImageTextButtonListCell>();
		// Pizza: 200G, resets tiredness by 100, restores HP through addHp(maxHp), and raises love
		// by 3 when the member is hungry.
		cellScript.initCellParameter(
			(int)MealType.PIZZA,
			LocalizeManager.Instance.Get("ピザ"),
			LocalizeManager.Instance.Get("酒場で定番のチーズピザ。\nHPが全快復する。"),
			LocalizeManager.Instance.Get("価格：") + "200G",
			"DiWoLootIcons/pizza",
			(listCell) => {
				if (isBtnLock) {
					return;
				}
				isBtnLock = true;

				// Same flow as bread with a 200G threshold; the amount removed after confirmation
				// also has to be 200, or the displayed and actual cost differ.
				if (GameManager.Instance.nowData.money >= 200) {
					ConfirmDialogView orderConfirmDialog;
					if (GameManager.Instance.isJapanese()) {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								member.getName() + "に\nピザを食べさせますか？",
								"注文する [200G]"
							);
					} else if (GameManager.Instance.isChinese()) {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								"要和" + member.getName() + "一起品尝披萨吗？",
								"点菜 [200G]"
							);
					} else {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								"Do you eat the pizza with " + member.getName() + "?",
								"Order [200G]"
							);
					}

					UnityAction closedAct = () => {
						isBtnLock = false;
						PrefabManager.Instance.ReleaseGameObject(orderConfirmDialog.gameObject);
					};

					orderConfirmDialog.singleBtn.onClick.AddListener(() => {
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
						GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1]
							.disShow(() => {
								closedAct();

								int addedLove = 0;
								// 空腹時には親密上昇量アップ
								if (member.getConditionType() == CharacterModel.CONDITION_TYPE.HUNGRY
									|| member.getConditionType() == CharacterModel.CONDITION_TYPE.VERY_HUNGRY) {
									// The pizza love gain is 3, compared with bread 2, wine 4 and
									// meat 5, and only for the two hungry states.
									addedLove = member.addLove(3);
								}

								member.addTired(-100);
								// addHp returns the HP actually gained; if HP ends at 100 and 70
								// was returned, the line reads "30 => 100", and a member already
								// at full HP gets no HP line.
								int recoveredHp = member.addHp(member.maxHp);

								string deltaStatus = string.Empty;
								if (recoveredHp > 0) {
									deltaStatus = "\nHP:" + (member.hp - recoveredHp).ToString() + " => " + member.hp.ToString();
								}

								string deltaStatus2 = string.Empty;
								if (addedLove > 0) {
									deltaStatus2 = LocalizeManager.Instance.Get("\n親愛:") + (member.love - addedLove).ToString() + " => " + member.love.ToString();
								}

								// 実行
								GameManager.Instance.addMoney(-200);
								header.setHeaderStatus();
								if (GameManager.Instance.isJapanese()) {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										member.getName() + "といっしょに\nピザを食べました。" + deltaStatus + deltaStatus2);
								} else if (GameManager.Instance.isChinese()) {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										"和" + member.getName() + "一起品尝了披萨。" + deltaStatus + deltaStatus2);
								} else {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										"Ate the pizza along with " + member.getName() + "." + deltaStatus + deltaStatus2);
								}
							});
					});

					GameManager.Instance.showDialog(
						GameManager.Instance.createModalDialog(
							canvas,
							gameObject,
							orderConfirmDialog.gameObject,
							null
						),
						closedAct
					);
				} else {
					isBtnLock = false;
					GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("お金が足りません。"));
				}
			}
		);

		contentHeight += ((RectTransform)expandCell.transform).sizeDelta.y;

		// ワインを飲む
		expandCell = listDialogComponent.addImageTextButtonListCell(contentHeight);
		cellScript = expandCell.GetComponent<ImageTextButtonListCell>();
		// Wine: 250G, resets tiredness by 100, restores MP through addMp(maxMp), and raises love
		// by 4 when the member is hungry.
		cellScript.initCellParameter(
			(int)MealType.WINE,
			LocalizeManager.Instance.Get("ホットワイン"),
			LocalizeManager.Instance.Get("村の名物でもある赤ワイン。\nMPが全快復する。"),
			LocalizeManager.Instance.Get("価格：") + "250G",
			"DiWoLootIcons/hot_wine",
			(listCell) => {
				if (isBtnLock) {
					return;
				}
				isBtnLock = true;

				if (GameManager.Instance.nowData.money >= 250) {
					ConfirmDialogView orderConfirmDialog;
					if (GameManager.Instance.isJapanese()) {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								member.getName() + "に\nワインを飲ませますか？",
								"注文する [250G]"
							);
					} else if (GameManager.Instance.isChinese()) {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								"要和" + member.getName() + "一起品尝热葡萄酒吗？",
								"点菜 [250G]"
							);
					} else {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								"Do you drink the wine with " + member.getName() + "?",
								"Order [250G]"
							);
					}

					UnityAction closedAct = () => {
						isBtnLock = false;
						PrefabManager.Instance.ReleaseGameObject(orderConfirmDialog.gameObject);
					};

					orderConfirmDialog.singleBtn.onClick.AddListener(() => {
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
						GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1]
							.disShow(() => {
								closedAct();

								int addedLove = 0;
								// 空腹時には親密上昇量アップ
								if (member.getConditionType() == CharacterModel.CONDITION_TYPE.HUNGRY
									|| member.getConditionType() == CharacterModel.CONDITION_TYPE.VERY_HUNGRY) {
									// The wine love gain is 4; it is added after the MP line in
									// the result text.
									addedLove = member.addLove(4);
								}

								member.addTired(-100);
								// Same delta logic as pizza HP: previous MP = current MP minus the
								// returned recovery, shown only when that recovery is positive.
								int recoveredMp = member.addMp(member.maxMp);

								string deltaStatus = string.Empty;
								if (recoveredMp > 0) {
									deltaStatus = "\nMP:" + (member.mp - recoveredMp).ToString() + " => " + member.mp.ToString();
								}

								string deltaStatus2 = string.Empty;
								if (addedLove > 0) {
									deltaStatus2 = LocalizeManager.Instance.Get("\n親愛:") + (member.love - addedLove).ToString() + " => " + member.love.ToString();
								}

								// 実行
								GameManager.Instance.addMoney(-250);
								header.setHeaderStatus();
								if (GameManager.Instance.isJapanese()) {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										member.getName() + "といっしょに\nホットワインを飲みました。" + deltaStatus + deltaStatus2);
								} else if (GameManager.Instance.isChinese()) {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										"和" + member.getName() + "一起品尝了热葡萄酒。" + deltaStatus + deltaStatus2);
								} else {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										"Drank the wine along with " + member.getName() + "." + deltaStatus + deltaStatus2);
								}
							});
					});

					GameManager.Instance.showDialog(
						GameManager.Instance.createModalDialog(
							canvas,
							gameObject,
							orderConfirmDialog.gameObject,
							null
						),
						closedAct
					);
				} else {
					isBtnLock = false;
					GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("お金が足りません。"));
				}
			}
		);

		contentHeight += ((RectTransform)expandCell.transform).sizeDelta.y;

		// 肉を食べる
		expandCell = listDialogComponent.addImageTextButtonListCell(contentHeight);
		cellScript = expandCell.GetComponent<ImageTextButtonListCell>();
		// Meat: 350G, resets tiredness by 100, restores both HP and MP, and raises love by 5 when
		// the member is hungry; it is the only item with three possible result lines.
		cellScript.initCellParameter(
			(int)MealType.MEAT,
			LocalizeManager.Instance.Get("肉料理"),
			LocalizeManager.Instance.Get("看板メニューの日替わり料理。\nHP/MPが全快復する。"),
			LocalizeManager.Instance.Get("価格：") + "350G",
			"DiWoLootIcons/ram_meat",
			(listCell) => {
				if (isBtnLock) {
					return;
				}
				isBtnLock = true;

				if (GameManager.Instance.nowData.money >= 350) {
					ConfirmDialogView orderConfirmDialog;
					if (GameManager.Instance.isJapanese()) {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								member.getName() + "に\n肉料理を食べさせますか？",
								"注文する [350G]"
							);
					} else if (GameManager.Instance.isChinese()) {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								"要和" + member.getName() + "一起品尝肉菜吗？",
								"点菜 [350G]"
							);
					} else {
						orderConfirmDialog = GameManager.Instance.createConfirmDialog(
								"Do you eat the meat dish with " + member.getName() + "?",
								"Order [350G]"
							);
					}

					UnityAction closedAct = () => {
						isBtnLock = false;
						PrefabManager.Instance.ReleaseGameObject(orderConfirmDialog.gameObject);
					};

					orderConfirmDialog.singleBtn.onClick.AddListener(() => {
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
						GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1]
							.disShow(() => {
								closedAct();

								int addedLove = 0;
								// 空腹時には親密上昇量アップ
								if (member.getConditionType() == CharacterModel.CONDITION_TYPE.HUNGRY
									|| member.getConditionType() == CharacterModel.CONDITION_TYPE.VERY_HUNGRY) {
									// The meat love gain is 5, the highest of the four items.
									addedLove = member.addLove(5);
								}

								member.addTired(-100);
								// HP is restored and its line built before MP, so the message
								// lists HP, then MP, then love.
								int recoveredHp = member.addHp(member.maxHp);
								string deltaStatus = string.Empty;
								if (recoveredHp > 0) {
									deltaStatus = "\nHP:" + (member.hp - recoveredHp).ToString() + " => " + member.hp.ToString();
								}

								// MP recovery is computed after the HP line, on its own; either
								// line is left out when that stat was already full.
								int recoveredMp = member.addMp(member.maxMp);

								string deltaStatus2 = string.Empty;
								if (recoveredMp > 0) {
									deltaStatus2 = "\nMP:" + (member.mp - recoveredMp).ToString() + " => " + member.mp.ToString();
								}

								string deltaStatus3 = string.Empty;
								if (addedLove > 0) {
									deltaStatus3 = LocalizeManager.Instance.Get("\n親愛:") + (member.love - addedLove).ToString() + " => " + member.love.ToString();
								}

								// 実行
								GameManager.Instance.addMoney(-350);
								header.setHeaderStatus();
								if (GameManager.Instance.isJapanese()) {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										member.getName() + "といっしょに\n肉料理を食べました。" + deltaStatus + deltaStatus2 + deltaStatus3);
								} else if (GameManager.Instance.isChinese()) {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										"和" + member.getName() + "一起品尝了肉菜。" + deltaStatus + deltaStatus2 + deltaStatus3);
								} else {
									GameManager.Instance.showMessageDialog(canvas, gameObject,
										"Ate the meat dish along with " + member.getName() + "." + deltaStatus + deltaStatus2 + deltaStatus3);
								}
							});
					});

					GameManager.Instance.showDialog(
						GameManager.Instance.createModalDialog(
							canvas,
							gameObject,
							orderConfirmDialog.gameObject,
							null
						),
						closedAct
					);
				} else {
					isBtnLock = false;
					GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("お金が足りません。"));
				}
			}
		);

		contentHeight += ((RectTransform)expandCell.transform).sizeDelta.y;

		// リスト(ContentProvider)のサイズを設定
		RectTransform listRectTrans = (RectTransform)listDialogComponent.gameObject.transform;
		listRectTrans.sizeDelta = new Vector3(listRectTrans.sizeDelta.x, contentHeight);

		// ダイアログ表示
		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(
				canvas,
				gameObject,
				listDialogComponent.gameObject,
				LocalizeManager.Instance.Get("【食事メニュー】")
			)
		);
	}

	/// <summary>
	/// 討伐依頼リストダイアログ表示処理
	/// </summary>
	private void showDailyQuestList() {
		// リストダイアログ初期化
		listDialogComponent.clearListDialog();

		float contentHeight = 0.0f;
		// One cell per stored kill quest, in list order.
		foreach (KillQuestModel quest in GameManager.Instance.nowData.killQuestList) {
			GameObject cell = listDialogComponent.addImageTextButtonListCell(contentHeight);
			ImageTextButtonListCell listCell = cell.GetComponent<ImageTextButtonListCell>();

			UnityAction<ImageTextButtonListCell> cellBtnAction = null;
			bool isClearQuest = false;
			// Status 2 counts as finished: the cell is greyed out and gets no action; any other
			// status can be tapped.
			if (quest.status == 2) {
				// 終了済みは処理不要
				isClearQuest = true;
			} else {
				// Tapping opens the quest's reward dialog, then refreshes the cell text, and the
				// header because money may change.
				cellBtnAction = (targetCell) => {
					// The quest is looked up by indexing killQuestList with the cell id, so each
					// quest's id must equal its position in the list.
					KillQuestModel target = GameManager.Instance.nowData.killQuestList[targetCell.id];
					target.showQuestRewardDialog(canvas, gameObject);
					// The cell text is refreshed right after the reward dialog is requested, using
					// the quest's own getDetail2.
					targetCell.detail2.text = target.getDetail2();
					// When the quest has now reached status 2, the cell is greyed and its action
					// removed, so the reward cannot be collected twice from the same list.
					if (target.status == 2) {
						targetCell.disableCellColor(true);
						targetCell.setCellBtnAction(null);
					}
					header.setHeaderStatus();
				};
			}
			
			listCell.initCellParameter(
				quest.id,
				quest.getTarget().name,
				quest.getDetail(),
				quest.getDetail2(),
				quest.getTarget().image + "_icon",
				cellBtnAction,
				isClearQuest
			);

			contentHeight += ((RectTransform)cell.transform).sizeDelta.y;
		}

		// リスト(ContentProvider)のサイズを設定
		RectTransform listRectTrans = (RectTransform)listDialogComponent.gameObject.transform;
		listRectTrans.sizeDelta = new Vector3(listRectTrans.sizeDelta.x, contentHeight);

		// ダイアログ表示
		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(
				canvas,
				gameObject,
				listDialogComponent.gameObject,
				LocalizeManager.Instance.Get("【討伐依頼") + GameManager.Instance.nowData.killQuestRefreshDate.ToString(LocalizeManager.Instance.Get("(M月d日)】"))
			)
		);
	}

	/// <summary>
	/// モン娘図鑑イベント
	/// </summary>
	private void demiCollectBtnAction() {
		// The lock is held only while the list is built and shown, and released right after.
		if (isBtnLock) {
			return;
		}

		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// Opens the character collection, built from the "character" table and the owned-member
		// check.
		showCollectListDialog(CollectListType.DEMI);

		isBtnLock = false;
	}

	/// <summary>
	/// モンスター図鑑イベント
	/// </summary>
	private void enemyCollectBtnAction() {
		if (isBtnLock) {
			return;
		}

		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		showCollectListDialog(CollectListType.ENEMY);

		isBtnLock = false;
	}

	/// <summary>
	/// アイテム図鑑イベント
	/// </summary>
	private void itemCollectBtnAction() {
		if (isBtnLock) {
			return;
		}

		isBtnLock = true;
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		showCollectListDialog(CollectListType.ITEM);

		isBtnLock = false;
	}

	/// <summary>
	/// 図鑑リスト表示処理
	/// </summary>
	/// <param name="listType">図鑑種別</param>
	private void showCollectListDialog(CollectListType listType) {
		// リストダイアログ初期化
		listDialogComponent.clearListDialog();

		string dialogTitle = string.Empty;
		DataTable dataTable;

		// Each branch picks the master table and title and, outside China, reports the matching
		// achievement at 100% when it is not yet unlocked and the owned count is at least the
		// table's row count.
		Achievement achievement = null;
		if (listType == CollectListType.DEMI) {
			dataTable = SQLiteManager.Instance.getDataTable("character");
			dialogTitle = "【" + LocalizeManager.Instance.Get("モン娘図鑑") + "】";
			if (!GameManager.IsChina()) {
				achievement = PlayGamesPlatform.Instance.GetAchievement("YOUR_ACHIEVEMENT_ID_DEMI_COLLECTION");
				// Completion is judged by count only: memberDict.Count compared with the number of
				// character rows.
				if (achievement != null && !achievement.IsUnlocked && GameManager.Instance.nowData.memberDict.Count >= dataTable.Rows.Count) {
					PlayGamesPlatform.Instance.ReportProgress("YOUR_ACHIEVEMENT_ID_DEMI_COLLECTION", 100.0f, (bool success) => { });
				}
			}
		} else if (listType == CollectListType.ENEMY) {
			dataTable = SQLiteManager.Instance.getDataTable("monster");
			dialogTitle = "【" + LocalizeManager.Instance.Get("モンスター図鑑") + "】";
			if (!GameManager.IsChina()) {
				achievement = PlayGamesPlatform.Instance.GetAchievement("YOUR_ACHIEVEMENT_ID_MONSTER_COLLECTION");
				if (achievement != null && !achievement.IsUnlocked && GameManager.Instance.nowData.killedMonsterIdDict.Count >= dataTable.Rows.Count) {
					PlayGamesPlatform.Instance.ReportProgress("YOUR_ACHIEVEMENT_ID_MONSTER_COLLECTION", 100.0f, (bool success) => { });
				}
			}
		} else {
			dataTable = SQLiteManager.Instance.getDataTable("item");
			dialogTitle = "【" + LocalizeManager.Instance.Get("アイテム図鑑") + "】";
			if (!GameManager.IsChina()) {
				achievement = PlayGamesPlatform.Instance.GetAchievement("YOUR_ACHIEVEMENT_ID_ITEM_COLLECTION");
				if (achievement != null && !achievement.IsUnlocked && GameManager.Instance.nowData.itemDict.Count >= dataTable.Rows.Count) {
					PlayGamesPlatform.Instance.ReportProgress("YOUR_ACHIEVEMENT_ID_ITEM_COLLECTION", 100.0f, (bool success) => { });
				}
			}
		}

		float contentHeight = 0.0f;
		// Cell contents are gathered here but applied later, in the dialog's showedAction, while
		// the cells themselves are created and sized now.
		List<UnityAction> cellSetAction = new List<UnityAction>();
		foreach (DataRow data in dataTable.Rows) {
			string title;
			string detail;
			string image;
			string detail2 = string.Empty;
			// Each row's id is checked for ownership; unowned entries are shown as question marks,
			// with no type line.
			if (existCollect(listType, (int)data["id"])) {
				image = (string)data["image"];
				title = (string)data["name"];
				detail = (string)data["detail"];

				// Characters and monsters get a type name from their "type" column and the "_icon"
				// variant of their image; items keep the raw image and an empty second detail
				// line.
				if (listType == CollectListType.DEMI || listType == CollectListType.ENEMY) {
					detail2 = CharacterModel.getTypeName((int)data["type"]);
					image += "_icon";
				}
			} else {
				// The placeholder image and masked text replace the entry's real name, detail and
				// picture for anything not yet collected.
				image = "image/mark_question";
				title = "？？？";
				detail = "？？？？？？";
			}

			// The cell object is created right away at the running offset, so the list height can
			// be summed before any contents are filled in.
			GameObject cell = listDialogComponent.addImageTextButtonListCell(contentHeight);
			// Each closure captures its own loop-local cell, title, detail, detail2 and image, so
			// running them later fills each cell with its own row's values.
			cellSetAction.Add(() => {
				cell.GetComponent<ImageTextButtonListCell>().initCellParameter(
					title,
					detail,
					detail2,
					image,
					(UnityAction<ImageTextButtonListCell>)null
				);
			});

			// Uses the cell's height before initialisation; the layout relies on the height being
			// fixed at creation time.
			contentHeight += ((RectTransform)cell.transform).sizeDelta.y;
		}

		// リスト(ContentProvider)のサイズを設定
		RectTransform listRectTrans = (RectTransform)listDialogComponent.gameObject.transform;
		listRectTrans.sizeDelta = new Vector3(listRectTrans.sizeDelta.x, contentHeight);

		ModalDialog modalDialog = GameManager.Instance.createModalDialog(
				canvas,
				gameObject,
				listDialogComponent.gameObject,
				dialogTitle
		);

		// Runs every deferred cell setup once the modal dialog reports it has been shown.
		modalDialog.showedAction = () => {
			foreach (UnityAction cellSet in cellSetAction) {
				cellSet();
			}
		};

		// ダイアログ表示
		GameManager.Instance.showDialog(modalDialog);
	}

	/// <summary>
	/// 図鑑データを所持しているかの判定
	/// </summary>
	/// <param name="listType">図鑑タイプ</param>
	/// <param name="id">判定するID</param>
	/// <returns>true:所持している</returns>
	private bool existCollect(CollectListType listType, int id) {
		// Sends the check to GameManager by collection type: owned members, killed monsters or
		// collected items.
		switch (listType) {
			case CollectListType.DEMI:
				return GameManager.Instance.existMember(id);
			case CollectListType.ENEMY:
				return GameManager.Instance.existKilledMonster(id);
			case CollectListType.ITEM:
				return GameManager.Instance.existCollectItem(id);
			// Only reached for a value outside the three enum members, which counts as not
			// collected.
			default:
				return false;
		}
	}

	/// <summary>
	/// 操作ロックボタンの状態を設定します
	/// </summary>
	/// <param name="isBtnLock">trueで操作ロック</param>
	public void setBtnLock(bool isBtnLock) {
		// This field is what every handler checks; the header gets the same state so its buttons
		// follow the lock too.
		this.isBtnLock = isBtnLock;
		header.setBtnLock(isBtnLock);

		// Locked footer buttons are tinted to 40% alpha and unlocked ones go back to full opacity;
		// only the colour changes, and the buttons stay interactable, so blocking input depends on
		// the flag checks.
		if (this.isBtnLock) {
			footerBtn1.image.color = new Color(1f, 1f, 1f, .4f);
			footerBtn2.image.color = new Color(1f, 1f, 1f, .4f);
			footerBtn3.image.color = new Color(1f, 1f, 1f, .4f);
			footerBtn4.image.color = new Color(1f, 1f, 1f, .4f);
			footerBtn5.image.color = new Color(1f, 1f, 1f, .4f);
		} else {
			footerBtn1.image.color = new Color(1f, 1f, 1f, 1f);
			footerBtn2.image.color = new Color(1f, 1f, 1f, 1f);
			footerBtn3.image.color = new Color(1f, 1f, 1f, 1f);
			footerBtn4.image.color = new Color(1f, 1f, 1f, 1f);
			footerBtn5.image.color = new Color(1f, 1f, 1f, 1f);
		}
	}
}
