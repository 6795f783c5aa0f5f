/*
 * Runs the dungeon exploration screen. On start it loads the saved dungeon progress and sets up
 * the background, the localized footer and the partner portrait, then either resumes a stored
 * encounter or reports the result of the last search. The footer buttons open status, summon,
 * item, search and return dialogs through GameManager's modal dialog list; each confirm button
 * closes the topmost entry of modalDialogList before it acts. A search either stores a drop id in
 * dungeonData and calls SceneManager.transferDungeon, or stores an encounter and calls
 * transferBattle, after which Update fills the battle mask and then destroys this object. The
 * isBtnLock flag is shared by the footer actions, the list cells and the partner's message
 * callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Each footer action runs only while isBtnLock is false, and dungeonData.partner is the copy of
/// the partner that this screen heals, shows and refreshes in the header.
/// </summary>
public class DungeonScene : MonoBehaviour {

	public ParticleSystem touchEffect;
	public GameObject canvas;
	public Image background;
	public StandCharacter standCharacter;
	public GameObject charaEmit;
	public Animator emotion_anime;
	public SpriteRenderer emotion;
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
	public GameObject statusDialog;
	public Text statusTitle;
	public Text status;
	public Button skillBtn;
	public Text skillBtnTxt;
	public GameObject dropItemDialog;
	public Image dropItemImage;
	public HyphenationJpn dropItemText;
	public ListDialog listDialogComponent;
	/// <summary>
	/// The footer actions set and clear this flag within one call, so it blocks them only while
	/// someone else holds it: the partner's message balloon, or an item or summon confirm dialog,
	/// which release it in their closedAct.
	/// </summary>
	private bool isBtnLock = false;

	public DungeonDataModel dungeonData;
	public DungeonTable dungeon;
	public GameObject dungeonMaterial;
	public Image battleSceneMask;
	public BattleScene battleScene;
	/// <summary>
	/// Set only by the delayed step of transferBattle; while it is true, Update grows the battle
	/// mask each frame.
	/// </summary>
	private bool toBattleScene = false;

	// Use this for initialization
	void Start () {
		// The saved progress decides this screen's flow: monsterList marks a pending battle and
		// droppedItemId marks the result of the last search.
		dungeonData = GameManager.Instance.loadDungeonData();
		dungeon = new DungeonTable(dungeonData.dungeonId);

		background.sprite = Resources.Load<Sprite>(dungeon.image);

		footerBtn1Txt.text = LocalizeManager.Instance.Get("ステータス");
		footerBtn2Txt.text = LocalizeManager.Instance.Get("補助召喚");
		footerBtn3Txt.text = LocalizeManager.Instance.Get("探索");
		footerBtn4Txt.text = LocalizeManager.Instance.Get("アイテム");
		footerBtn5Txt.text = LocalizeManager.Instance.Get("村へ戻る");
		skillBtnTxt.text = LocalizeManager.Instance.Get("スキル詳細");
		// All status labels are one localized string, with one label per line.
		statusTitle.text = LocalizeManager.Instance.Get("名前\nLv\nHP\nMP\n攻撃力\n防御力\n魔力\n敏捷\n固有スキル\n装備\n出身\n属性\n状態\n親愛度\n次のレベルまで");
		
		header.setHeaderStatus();
		// Clears the shared list dialog before the header moves to another scene, as search and
		// returnTown also do before their own transfers.
		header.beforeTransferAction = () => {
			listDialogComponent.clearListDialog();
		};

		CharacterModel partner = GameManager.Instance.loadPartner();
		CharacterTable table = partner.getTable();

		standCharacter.setCharaImage(Resources.Load<Sprite>(table.image));
		// The heart emitter appears only at the LOVE bond level and is never switched off again
		// here.
		if (GameManager.Instance.loadPartner().getLoveType() == CharacterModel.LOVE_TYPE.LOVE) {
			charaEmit.SetActive(true);
		}
		skillBtn.onClick.AddListener(skillBtnAction);

		// The buttons stay locked for as long as the partner's speech balloon is showing a
		// message.
		standCharacter.messageStartAction = () => {
			setBtnLock(true);
		};
		standCharacter.messageEndAction = () => {
			setBtnLock(false);
		};

		// A non-empty monsterList means an encounter was stored before this screen loaded. The
		// battle restarts after 0.2 s, and the footer listeners are never attached in this branch.
		if (dungeonData.monsterList != null && dungeonData.monsterList.Count > 0) {
			// バトル回想の場合
			GameManager.Instance.DelayAction(0.2f, () => {
				transferBattle();
			});
		} else {
			setPartnerMessage();

			footerBtn1.onClick.AddListener(footerBtnAction1);
			footerBtn2.onClick.AddListener(footerBtnAction2);
			footerBtn3.onClick.AddListener(footerBtnAction3);
			footerBtn4.onClick.AddListener(footerBtnAction4);
			footerBtn5.onClick.AddListener(footerBtnAction5);
			// droppedItemId follows a three-way rule: search sets -1 for "nothing found", a
			// positive value is an item id to award, and 0 means nothing is pending. It is reset
			// to 0 before the dialog so that a later start does not repeat the message or the
			// award.
			if (dungeonData.droppedItemId < 0) {
				dungeonData.setDroppedItemId(0);
				GameManager.Instance.showMessageDialog(canvas, this.gameObject, LocalizeManager.Instance.Get("探索しましたが\n何も見つかりませんでした。"));
			} else if (dungeonData.droppedItemId > 0) {
				ItemTable droppedItem = new ItemTable(dungeonData.droppedItemId);
				dropItemImage.sprite = droppedItem.getSprite();
				dropItemText.SetText("\n" + droppedItem.name);
				dungeonData.setDroppedItemId(0);

				// The found item is added to the inventory once, before its dialog opens, so the
				// dialog only reports an item already granted.
				GameManager.Instance.addItem(droppedItem.id, 1);

				ModalDialog dialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, dropItemDialog, LocalizeManager.Instance.Get("【アイテム発見！】"));
				GameManager.Instance.showDialog(dialog);
			}
		}
	}

	// パートナーメッセージを設定
	private void setPartnerMessage() {
		// Japanese and Chinese players get a speech balloon, and tapping the portrait is switched
		// off. Every other language gets the tap-to-emote handler instead.
		CharacterTable table = dungeonData.partner.getTable();
		if (GameManager.Instance.isJapanese() || GameManager.Instance.isChinese()) {
			standCharacter.setCharacterBtnAction (null);
			string message;
			// Both hunger levels use the tired line, and every other condition uses the normal
			// dungeon line.
			switch (dungeonData.partner.getConditionType()) {
			case CharacterModel.CONDITION_TYPE.HUNGRY:
			case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
				message = table.messageDungeonTired;
				break;
			default:
				message = table.messageDungeon;
				break;
			}

			// The close callback is detached while the message list is reset, then attached again
			// after the new message is added. Closing the balloon therefore queues the same
			// message again, in an endless loop.
			standCharacter.balloonCloseAction = null;
			standCharacter.clearMessage ();
			standCharacter.messageList.Add(message);
			standCharacter.balloonCloseAction = () => {
				setPartnerMessage();
			};
		} else {
			setOnClickEmotion ();
		}
	}

	// タップしたら表情変更
	private void setOnClickEmotion() {
		// A tap shows the emotion overlay, then swaps in a do-nothing handler, so further taps are
		// ignored. After 2 s the overlay is reset and hidden, and the tap handler is armed again.
		standCharacter.setCharacterBtnAction (() => {
			emotion_anime.gameObject.SetActive(true);
			emotionAnime();
			standCharacter.setCharacterBtnAction (() => {});

			GameManager.Instance.DelayAction(2.0f, () => {
				emotion_anime.SetInteger("emotion", 0);
				emotion.sprite = null;
				emotion_anime.gameObject.SetActive(false);
				setOnClickEmotion();
			});
		});
	}

	// 表情によるアニメーション変更
	private void emotionAnime() {
		// Injury always shows emotion 8. Otherwise Range(0, 10) picks 0 to 9, so values 5 to 9
		// (half the cases) show a condition face from 4 to 7. Values 0 to 4 show a bond face from
		// 1 to 3, and any other bond level falls back to the condition face. A condition outside
		// these cases leaves the animator value as it was.
		if (dungeonData.partner.getConditionType() == CharacterModel.CONDITION_TYPE.INJURY) {
			emotion_anime.SetInteger ("emotion", 8);
		} else if (UnityEngine.Random.Range(0, 10) >= 5) {
			switch (dungeonData.partner.getConditionType ()) {
			case CharacterModel.CONDITION_TYPE.GOOD:
				emotion_anime.SetInteger ("emotion", 4);
				break;
			case CharacterModel.CONDITION_TYPE.NORMAL:
				emotion_anime.SetInteger ("emotion", 5);
				break;
			case CharacterModel.CONDITION_TYPE.HUNGRY:
				emotion_anime.SetInteger ("emotion", 6);
				break;
			case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
				emotion_anime.SetInteger ("emotion", 7);
				break;
			}
		} else {
			switch (dungeonData.partner.getLoveType ()) {
			case CharacterModel.LOVE_TYPE.LOVE:
				emotion_anime.SetInteger ("emotion", 1);
				break;
			case CharacterModel.LOVE_TYPE.LIKE:
			case CharacterModel.LOVE_TYPE.TRUST:
				emotion_anime.SetInteger ("emotion", 2);
				break;
			case CharacterModel.LOVE_TYPE.FRIEND:
				emotion_anime.SetInteger ("emotion", 3);
				break;
			default:
				switch (dungeonData.partner.getConditionType ()) {
				case CharacterModel.CONDITION_TYPE.GOOD:
					emotion_anime.SetInteger ("emotion", 4);
					break;
				case CharacterModel.CONDITION_TYPE.NORMAL:
					emotion_anime.SetInteger ("emotion", 5);
					break;
				case CharacterModel.CONDITION_TYPE.HUNGRY:
					emotion_anime.SetInteger ("emotion", 6);
					break;
				case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
					emotion_anime.SetInteger ("emotion", 7);
					break;
				}
				break;
			}
		}
	}

	// Update is called once per frame
	void Update () {
		// Each click restarts the touch particles at the cursor, placed 5 units in front of the
		// main camera.
		if(Input.GetMouseButtonDown(0)) {
			touchEffect.Clear();
			touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x , Input.mousePosition.y, 5));
			touchEffect.Play();
		}

		if (toBattleScene) {
			// The mask grows by 0.05 per frame, so it fills from 0 in roughly 20 frames. Only then
			// is the battle scene armed, and this scene and its reparented background are
			// destroyed.
			if (battleSceneMask.fillAmount < 1) {
				battleSceneMask.fillAmount += 0.05f;
			} else {
				toBattleScene = false;
				battleScene.initOnClick ();
				Destroy (this.gameObject);
				Destroy (background.gameObject);
			}
		}

		// While any modal dialog is open, the emotion overlay is forced off and reset to the
		// neutral state.
		if (GameManager.Instance.modalDialogList.Count > 0
			&& emotion_anime.gameObject.activeSelf){
			emotion_anime.SetInteger ("emotion", 0);
			emotion.sprite = null;
			emotion_anime.gameObject.SetActive(false);
		}
	}

	// ▼フッターボタン

	// ステータス画面
	private void footerBtnAction1() {
		if (isBtnLock) return;
		// The lock is released before this method returns, so it only guards against a click that
		// arrives while another flow already holds the lock.
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		CharacterModel partner = dungeonData.partner;

		// The status text is built from dungeonData.partner, so it shows any healing done on this
		// screen.
		status.text = Common.getPartnerStatus(partner);

		ModalDialog dialog = GameManager.Instance.createModalDialog (canvas, this.gameObject, statusDialog, LocalizeManager.Instance.Get("【ステータス】"));
		GameManager.Instance.showDialog (dialog);
		isBtnLock = false;
	}

	// 召喚画面
	private void footerBtnAction2() {
		if (isBtnLock) return;
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
		showSummonList ();
		isBtnLock = false;
	}

	// 探索
	private void footerBtnAction3() {
		if (isBtnLock) return;
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("ダンジョン内を探索しますか？"), LocalizeManager.Instance.Get("探索する"));
		// Returns the pooled confirm prefab. It is called both from the confirm path and through
		// showDialog's closed action.
		UnityEngine.Events.UnityAction closedAct = () => {
			PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
		};
		ModalDialog transferConfirm = GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject);
		confirmDialog.singleBtn.onClick.AddListener(() => {
			SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
			// The topmost modal dialog is the confirm itself. It is closed first, and the search
			// starts in its completion callback.
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow( () => {
				closedAct();
				search();
			});
		});
		GameManager.Instance.showDialog(transferConfirm, closedAct);
		isBtnLock = false;
	}

	// アイテム
	private void footerBtnAction4() {
		if (isBtnLock) return;
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		// One cell is stacked per owned item, each placed at the running total of the previous
		// cell heights. Items that cannot be used get no action and are drawn disabled.
		List<ItemModel> itemList = ItemModel.getItemList ();
		listDialogComponent.clearListDialog ();
		float height = 0;
		foreach (ItemModel item in itemList) {
			GameObject cell = listDialogComponent.addImageTextButtonListCell (height);
			ImageTextButtonListCell cellComponent = cell.GetComponent<ImageTextButtonListCell> ();
			ItemTable itemTable = item.getTable ();

			UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellAction = null;
			bool isDisable = true;
			if (ItemModel.canUseItem (itemTable)) {
				isDisable = false;
				cellAction = (ImageTextButtonListCell listCell) => {
					// This lock is held until closedAct runs, so the footer and other cells stay
					// blocked while the use-confirm dialog is open.
					if (isBtnLock) return;
					isBtnLock = true;

					// The item is reloaded by the cell's id when tapped, so its count is current
					// even if the list was built earlier.
					ItemModel useItem = GameManager.Instance.loadItem (listCell.id);
					ItemTable table = useItem.getTable ();
					string title;
					if (GameManager.Instance.isJapanese()) {
						title = table.name + "\nを使用しますか？";
					} else if (GameManager.Instance.isChinese()) {
						title = "要使用" + table.name + "吗？";
					} else {
						title = table.name + "\nDo you use this?";
					}

					ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog (title, LocalizeManager.Instance.Get("使用する"));
					UnityEngine.Events.UnityAction closedAct = () => {
						isBtnLock = false;
						PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
					};
					ModalDialog transferConfirm = GameManager.Instance.createModalDialog (canvas, this.gameObject, confirmDialog.gameObject);
					confirmDialog.singleBtn.onClick.AddListener (() => {
						SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
						GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=> {
							// The count before and after use shows whether the item was consumed.
							// For example, 3 becoming 2 takes the first branch: a second disShow
							// closes the item list as well, then the partner is reloaded and the
							// header and balloon are refreshed. An unchanged count closes only the
							// confirm and leaves the list open.
							int before = useItem.haveCount;
							string usedMessage = useItem.use(GameManager.Instance.loadPartner());
							if (before != useItem.haveCount) {
								GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=> {
									closedAct();
									GameManager.Instance.showMessageDialog (canvas, this.gameObject, usedMessage);
									dungeonData.partner = GameManager.Instance.loadPartner();
									header.setHeaderStatus(dungeonData.partner);
									standCharacter.messageList.Clear();
									setPartnerMessage();
								});
							} else {
								closedAct();
								GameManager.Instance.showMessageDialog (canvas, this.gameObject, usedMessage);
							}
						});
					});
					GameManager.Instance.showDialog(transferConfirm, closedAct);
				};
			}
			cellComponent.initCellParameter (item.id, itemTable.name, itemTable.detail, LocalizeManager.Instance.Get("所持：") + item.haveCount + LocalizeManager.Instance.Get("個"), itemTable.getSprite(), cellAction, isDisable);
			height += cell.transform.GetComponent<RectTransform> ().sizeDelta.y;
		}

		// A total height of 0 means no cells were added, that is, the inventory is empty.
		if (height == 0) {
			GameManager.Instance.showMessageDialog (canvas, this.gameObject, LocalizeManager.Instance.Get("アイテムを持っていません。"));
		} else {
			RectTransform listDialogRect = listDialogComponent.gameObject.transform as RectTransform;
			// The list dialog is resized to the summed cell heights before it is shown.
			listDialogRect.sizeDelta = new Vector3 (listDialogRect.sizeDelta.x, height);
			ModalDialog dialog = GameManager.Instance.createModalDialog (canvas, this.gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【アイテム】"));
			GameManager.Instance.showDialog (dialog);
		}
		isBtnLock = false;
	}

	// 村へ戻る
	private void footerBtnAction5() {
		if (isBtnLock) return;
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("探索を終えて村に戻りますか？"), LocalizeManager.Instance.Get("村に戻る"));
		UnityEngine.Events.UnityAction closedAct = () => {
			PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
		};
		ModalDialog backConfirm = GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject);
		confirmDialog.singleBtn.onClick.AddListener(() => {
			SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=> {
				closedAct();
				returnTown();
			});
		});
		GameManager.Instance.showDialog(backConfirm, closedAct);
		isBtnLock = false;
	}

	// ▲フッターボタン

	// ▼召喚

	// 癒術一覧
	private void showSummonList() {
		// The partner counts as one member, so fewer than two members means there is nobody to
		// summon.
		if (GameManager.Instance.nowData.memberDict.Count < 2) {
			GameManager.Instance.showMessageDialog (canvas, this.gameObject, LocalizeManager.Instance.Get("召喚できる娘がいません。"));
			return;
		}

		float height = 0;
		listDialogComponent.clearListDialog ();
		List<UnityEngine.Events.UnityAction> cellSetAction = new List<UnityEngine.Events.UnityAction> ();
		foreach (CharacterModel chara in GameManager.Instance.nowData.memberList()) {
			// The current partner cannot summon itself and is skipped.
			if (GameManager.Instance.nowData.partnerId == chara.id) {
				continue;
			}
			CharacterModel memberChara = GameManager.Instance.loadMember(chara.id);
			CharacterTable memberCharaTable = chara.getTable ();

			GameObject cell = listDialogComponent.addImageTextButtonListCell (height);
			ImageTextButtonListCell cellComponent = cell.GetComponent<ImageTextButtonListCell> ();
			SkillTable table = chara.getTable ().skill;

			string detail = string.Empty;
			string title = string.Empty;
			UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellAction = null;
			bool isDisable = false;
			// The checks run in a fixed order: injury, then a trip (rest shows "treating",
			// otherwise "expedition"), then no skill learned, then the skill type. Only a type 0
			// skill gets a tap action; any other type is listed but disabled.
			if (chara.injury) {
				detail = "\n    <size=28><color=#f00>" + LocalizeManager.Instance.Get("負傷中") + "</color></size>";
				isDisable = true;
			} else if(chara.tripEndTime != null) {
				if (chara.isRestTrip)
				{
					detail = "\n    <size=28><color=#088>" + LocalizeManager.Instance.Get("治療中") + "</color></size>";
				} else {
					detail = "\n    <size=28><color=#65F>" + LocalizeManager.Instance.Get("遠征中") + "</color></size>";
				}
				isDisable = true;
			} else if (table == null) {
				detail = "\n    <size=28>" + LocalizeManager.Instance.Get("スキル未修得") + "</size>";
				isDisable = true;
			} else {
				detail = table.detail;
				if (table.type != 0) {
					isDisable = true;
				} else {
					cellAction = (ImageTextButtonListCell listCell) => {
						onClickSummonDemi(listCell);
					};
				}
			}
			// A member with no skill keeps an empty title; its detail line explains why.
			if(table != null) {
				title = table.name + "  (Lv " + memberChara.level.ToString() + ")";
			}
			// Filling the cells is put off until the dialog reports it has been shown. Every
			// closure captures locals declared inside the loop body, so each cell gets its own
			// member, texts and action.
			cellSetAction.Add( () => {
				cellComponent.initCellParameter (memberChara.id, title, detail, CharacterModel.getTypeName(memberCharaTable.type), memberCharaTable.image + "_icon", cellAction, isDisable);
			});
			height += cell.transform.GetComponent<RectTransform> ().sizeDelta.y;
		}
		RectTransform listDialogRect = listDialogComponent.gameObject.transform as RectTransform;
		listDialogRect.sizeDelta = new Vector3(listDialogRect.sizeDelta.x, height);

		ModalDialog dialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【習得スキル】"));
		dialog.showedAction = () => {
			foreach (UnityEngine.Events.UnityAction act in cellSetAction) {
				act();
			}
		};
		GameManager.Instance.showDialog(dialog);
	}

	// 召喚する
	private void onClickSummonDemi(ImageTextButtonListCell cell) {
		// Released either on the early failure messages or in closedAct, so it stays held while
		// the summon confirm is open.
		if (isBtnLock) return;
		isBtnLock = true;

		CharacterModel chara = GameManager.Instance.loadMember(cell.id);
		CharacterTable charaTable = chara.getTable ();

		List<ItemModel> haveSummonBookList = GameManager.Instance.getHaveItemList (ItemModel.ITEM_TYPE.SUMMON_BOOK);
		ItemModel summonItem = null;
		string title = string.Empty;
		// A held summon book is preferred, and its label reads as unlimited. Without one, the
		// member's table type picks the scroll kind: 1 is good, 2 is neutral and 3 is evil. Any
		// other type finds no item.
		if (haveSummonBookList.Count > 0) {
			summonItem = haveSummonBookList [0];
			if (GameManager.Instance.isJapanese()) {
				title = charaTable.name + "\nの力を召喚しますか？\n\n" + summonItem.getTable().name + "(無制限)";
			} else if (GameManager.Instance.isChinese()) {
				title = "要召唤" + charaTable.name + "的力量吗？\n\n" + summonItem.getTable().name + "(无限制)";
			} else {
				title = "Do you Summon " + charaTable.name + "'s Skill?\n\n" + summonItem.getTable().name + "(No Limit)";
			}
		} else {
			List<ItemModel> haveSummonItemList = null;
			if (charaTable.type == 1) {
				haveSummonItemList = GameManager.Instance.getHaveItemList (ItemModel.ITEM_TYPE.SUMMON_GOOD);
				if (haveSummonItemList.Count > 0) {
					summonItem = haveSummonItemList [0];
				}
			} else if (charaTable.type == 2) {
				haveSummonItemList = GameManager.Instance.getHaveItemList (ItemModel.ITEM_TYPE.SUMMON_NEUTRAL);
				if (haveSummonItemList.Count > 0) {
					summonItem = haveSummonItemList [0];
				}
			} else if (charaTable.type == 3) {
				haveSummonItemList = GameManager.Instance.getHaveItemList (ItemModel.ITEM_TYPE.SUMMON_EVIL);
				if (haveSummonItemList.Count > 0) {
					summonItem = haveSummonItemList [0];
				}
			}
			if (summonItem != null && summonItem.haveCount > 0) {
				if (GameManager.Instance.isJapanese()) {
					title = charaTable.name + "\nの力を召喚しますか？\n\n" + summonItem.getTable().name + "(残り" + summonItem.haveCount + "枚)";
				} else if (GameManager.Instance.isChinese()) {
					title = "要召唤" + charaTable.name + "的力量吗？\n\n" + summonItem.getTable().name + "(剩余" + summonItem.haveCount + "枚)";
				} else {
					title = "Do you Summon " + charaTable.name + "'s Skill？\n\n" + summonItem.getTable().name + "(Stock " + summonItem.haveCount + ")";
				}
			}
		}

		// Summoning fails without a usable item. It is also refused when the partner is already at
		// full HP, so no item is spent on a heal that would do nothing.
		if (summonItem == null || summonItem.haveCount <= 0) {
			isBtnLock = false;
			GameManager.Instance.showMessageDialog(canvas, this.gameObject, LocalizeManager.Instance.Get("召喚書を持っていません。"));
		} else if (dungeonData.partner.hp >= dungeonData.partner.maxHp) {
			isBtnLock = false;
			GameManager.Instance.showMessageDialog (canvas, this.gameObject, LocalizeManager.Instance.Get("回復の必要がありません。"));
		} else {
			SkillTable skill = chara.getTable().skill;

			ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(title, LocalizeManager.Instance.Get("召喚する"));
			UnityEngine.Events.UnityAction closedAct = () => {
				isBtnLock = false;
				PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
			};
			ModalDialog transferDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject);
			confirmDialog.singleBtn.onClick.AddListener( () => {
				// The first disShow closes the confirm and the second closes the summon list
				// beneath it; the heal runs only after both are gone.
				GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=> {
					GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=> {
						closedAct();

						SoundManager.Instance.PlayOneShotSE (skill.sound);

						// The heal strength comes from the summoned member's magic. The message
						// reports addHp's return value, which may be smaller than the cure amount.
						int cure = skill.getCure (chara.mag);
						int heal = dungeonData.partner.addHp (cure);
						string message;
						if (GameManager.Instance.isJapanese()) {
							message = "HPが" + heal + "回復しました。";
						} else if (GameManager.Instance.isChinese()) {
							message = "恢复了" + heal + "点HP。";
						} else {
							message = "HP has " + heal + "pt recovery.";
						}
						// One item is deducted here unless its table type is 19.
						if(summonItem.getTable().type != 19) {
							GameManager.Instance.addItem (summonItem.id, -1);
						}
						GameManager.Instance.showMessageDialog (canvas, this.gameObject, message);
						header.setHeaderStatus(dungeonData.partner);
					});
				});
			});
			GameManager.Instance.showDialog(transferDialog, closedAct);
		}
	}

	// スキルボタン
	private void skillBtnAction() {
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
		CharacterModel partner = GameManager.Instance.loadPartner();
		// The skill is read from a freshly loaded partner, while the MP and HP checks below use
		// dungeonData.partner.
		SkillTable skill = partner.getTable ().skill;

		// スキルを持っていない場合(判定はされないはずだが)
		if (skill == null) {
			GameManager.Instance.showMessageDialog (canvas, this.gameObject, LocalizeManager.Instance.Get("スキルを覚えていません。"));
			return;
		}

		string detail = skill.detail + LocalizeManager.Instance.Get("\n(消費MP:") + skill.getUseMp (partner) + ")";
		// パッシブスキルは詳細のみの表示
		if (skill.type != 0) {
			GameManager.Instance.showMessageDialog (canvas, this.gameObject, detail, LocalizeManager.Instance.Get("固有スキル") + "【" + skill.name + "】");
		} else {
			ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(detail, LocalizeManager.Instance.Get ("スキル使用"));
			UnityEngine.Events.UnityAction closedAct = () => {
				PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
			};
			ModalDialog skillUse = GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject, LocalizeManager.Instance.Get("固有スキル") + "【" + skill.name + "】");
			// With too little MP the button is relabeled and greyed, and no listener is added, so
			// pressing it does nothing in this code.
			if (dungeonData.partner.mp < skill.getUseMp (dungeonData.partner)) {
				// MP不足は使用させない
				confirmDialog.singleBtnText.text = LocalizeManager.Instance.Get("MP不足");
				confirmDialog.singleBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
			} else {
				confirmDialog.singleBtn.onClick.AddListener(() => {
					SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
					GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=> {
						closedAct();
						// Full HP is checked after the confirm closes, and returns before any MP
						// is spent. On a heal, the MP cost is recomputed and subtracted after the
						// HP is added.
						if (dungeonData.partner.hp >= dungeonData.partner.maxHp) {
							GameManager.Instance.showMessageDialog (canvas, this.gameObject, LocalizeManager.Instance.Get("回復の必要がありません。"));
						} else {
							SoundManager.Instance.PlayOneShotSE (skill.sound);

							int cure = skill.getCure (GameManager.Instance.loadPartner().mag);
							int heal = dungeonData.partner.addHp (cure);
							dungeonData.partner.addMp (-skill.getUseMp(dungeonData.partner));
							if (GameManager.Instance.isJapanese()) {
								GameManager.Instance.showMessageDialog (canvas, this.gameObject, "HPが" + heal + "回復しました。");
							} else if (GameManager.Instance.isChinese()) {
								GameManager.Instance.showMessageDialog (canvas, this.gameObject, "恢复了" + heal + "点HP。");
							} else {
								GameManager.Instance.showMessageDialog (canvas, this.gameObject, "HP has " + heal + "pt recovery.");
							}
							header.setHeaderStatus (dungeonData.partner);
						}
					});
				});
			}
			GameManager.Instance.showDialog(skillUse, closedAct);
		}
	}

	// ▲召喚

	// 探索
	private void search() {
		// The balloon is detached and cleared before the search count is increased, and that new
		// count feeds the boss odds.
		standCharacter.balloonCloseAction = null;
		standCharacter.clearMessage ();
		dungeonData.incrementSearchCount();
		// Range(0, 10) < 2 is true for 0 and 1, a 20% chance of finding nothing. The -1 drop id
		// makes the next start show the "found nothing" message.
		if(UnityEngine.Random.Range(0, 10) < 2) {
			dungeonData.setDroppedItemId(-1);
			listDialogComponent.clearListDialog();
			SceneManager.Instance.transferDungeon(canvas, dungeon);
		} else {
			List<MonsterModel> monsterList = new List<MonsterModel>();
			// The boss is checked first. The remaining cases then take 10% for a trade stone, then
			// 10% for the generic beast trio (which dungeon 18 never gets), and otherwise a normal
			// fight.
			if (searchBossBattle ()) {
				// ボス戦
				monsterList.Add (new MonsterModel (dungeon.bossId));
				dungeonData.encountMonster (monsterList);
				transferBattle ();
			} else if (UnityEngine.Random.Range (0, 10) < 1) {
				// 特殊交換アイテム
				ItemTable tradeStone = ItemTable.getTradeStone ();
				// getTradeStone may return null, in which case this search changes no scene and
				// starts no battle.
				if (tradeStone != null) {
					dungeonData.setDroppedItemId (tradeStone.id);
					listDialogComponent.clearListDialog ();
					SceneManager.Instance.transferDungeon (canvas, dungeon);
				}
			} else if (dungeon.id != 18 && UnityEngine.Random.Range (0, 10) < 1) {
				// 汎用獣
				MonsterModel manimal = new MonsterModel (117);
				manimal.spd = dungeonData.partner.spd;
				monsterList.Add (manimal);
				manimal = new MonsterModel (117);
				manimal.spd = dungeonData.partner.spd;
				monsterList.Add (manimal);
				manimal = new MonsterModel (117);
				manimal.spd = dungeonData.partner.spd;
				monsterList.Add (manimal);
				dungeonData.encountMonster(monsterList);
				transferBattle ();
			} else {
				// モンスターと戦闘
				int monsterCount = UnityEngine.Random.Range (1, 4);
				for (int i = 0; i < monsterCount; i++) {
					monsterList.Add (new MonsterModel (dungeon.monsterList[UnityEngine.Random.Range (0, dungeon.monsterList.Count)]));
				}
				dungeonData.encountMonster(monsterList);
				transferBattle ();
			}
		}
	}

	// ボス戦チェック
	private bool searchBossBattle() {
		// すでに倒している場合は出ない
		if (GameManager.Instance.existKilledMonster(dungeon.bossId)) {
			// A boss already recorded as killed never appears again.
			return false;
		}
		// Boss odds are n*(n-3) percent, where n is the search count after the increase. For n
		// from 1 to 3 the odds are 0 or below, so no boss can appear; n = 4 gives 4%, n = 5 gives
		// 10%, and from n = 11 (88%) upward, n = 12 gives 108, a certain boss.
		return UnityEngine.Random.Range (0, 100) < dungeonData.dungeonSearchCount * (dungeonData.dungeonSearchCount-3);
	}

	// 戦闘に移行する
	private void transferBattle() {
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/iainuki1");
		// The background moves under the battle canvas as its first child, so it is drawn behind
		// the battle UI. It is later destroyed together with this scene.
		background.transform.SetParent (battleScene.canvas.transform);
		background.transform.localScale = new Vector3 (1.0f, 1.0f, 0);
		background.transform.GetComponent<RectTransform> ().sizeDelta = new Vector2 (0, 0);
		background.transform.SetAsFirstSibling ();
		battleSceneMask.sprite = Resources.Load<Sprite>(dungeon.image + "_stage");
		battleScene.gameObject.SetActive (true);

		string bgm = string.Empty;
		// Dungeon 18 uses the boss setup for every fight and differs only in music. Elsewhere,
		// only a fight that includes the dungeon's boss uses the boss setup.
		if (dungeon.id == 18) {
			if (isBossBattle ()) {
				bgm = "sound/pocketSound/night_loop";
				battleScene.initBossBattleData (this);
			} else {
				bgm = "sound/ontama/kisyu";
				battleScene.initBossBattleData (this);
			}
		} else {
			if (isBossBattle ()) {
				bgm = "sound/ontama/kisyu";
				battleScene.initBossBattleData (this);
			} else {
				bgm = "sound/pocketSound/mission";
				battleScene.initBattleData (this);
			}
		}

		// After 0.2 s the dungeon UI is hidden and the header's menu is disabled. The header moves
		// onto the mask, which starts empty, so Update can begin filling it.
		GameManager.Instance.DelayAction(0.2f, () => {
			dungeonMaterial.SetActive (false);
			SoundManager.Instance.fadeStartBGM (bgm);
			header.menuBtn.gameObject.SetActive (false);
			header.gameObject.transform.SetParent (battleSceneMask.gameObject.transform);
			battleSceneMask.fillAmount = 0;
			toBattleScene = true;
			header.setHeaderStatus (dungeonData.partner);
		});
	}

	// ボス戦モンスターチェック
	private bool isBossBattle() {
		// Reads dungeonData.monsterList, which is filled when this is called: by encountMonster,
		// or by the pending encounter found in Start.
		foreach (MonsterModel monster in dungeonData.monsterList) {
			if (monster.id == dungeon.bossId) {
				return true;
			}
		}
		return false;
	}
	// 拠点へ戻る
	private void returnTown() {
		// Clears the saved dungeon so it is not resumed, and adds 10 tiredness to the stored
		// partner before changing scenes.
		GameManager.Instance.setDungeonData(null);
		GameManager.Instance.loadPartner().addTired(10);
		listDialogComponent.clearListDialog();
		SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
	}

	/// <summary>
	/// Called by the partner's message start and end callbacks. It locks the header too and dims
	/// the five footer buttons to 40% alpha while locked.
	/// </summary>
	public void setBtnLock(bool isBtnLock) {
		this.isBtnLock = isBtnLock;
		header.setBtnLock(isBtnLock);
		if (this.isBtnLock) {
			footerBtn1.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
			footerBtn2.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
			footerBtn3.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
			footerBtn4.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
			footerBtn5.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
		} else {
			footerBtn1.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			footerBtn2.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			footerBtn3.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			footerBtn4.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			footerBtn5.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		}
	}
}
