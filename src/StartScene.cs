/*
 * Runs the title screen: the first visit does one-time setup (preloading, sound, display quality
 * and language settings, ad SDK), and every visit picks a localized logo and menu set and, outside
 * China, starts Google Play Games with an automatic sign-in. Update drives a three-state intro:
 * PRE_START fades the black lock overlay out, FADEIN raises the buttons, title and text, and STOP
 * plays a particle effect at each tap. Button handlers share the isFading and isBtnLock guards and
 * open modal dialogs through GameManager. The start, delete and cloud-save flows all rebuild the
 * same three-row save slot list in listDialog. Cloud load and save run as chained Google Play
 * callbacks between startLoading and stopLoading.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

public class StartScene : MonoBehaviour
{
	/// <summary>
	/// Starts as STOP; Start switches it to PRE_START, so the intro fade runs once the scene's
	/// Start has executed.
	/// </summary>
	private StartScene.START_ANIME startAnimeState = StartScene.START_ANIME.STOP;
	private const float MENU_IMAGE_ANIMATION_INTERVAL1 = 4.0f;
	private const float MENU_IMAGE_ANIMATION_INTERVAL2 = 0.5f;

	// Effect Object
	public ParticleSystem touchEffect;

	// Canvas
	public GameObject canvas;

	// SaveData
	public ListDialog listDialog;

	// Backgrand
	public Image backGround;

	// LockButton
	public Button lockButton;

	// Title
	public Image title;
	public Text startText;
	public Button startBtn;
	/// <summary>
	/// FADEIN ends on this button's image alpha, and startBtn's alpha is recomputed from it each
	/// frame, so this is the image that sets the fade's length.
	/// </summary>
	public Button menuBtn;

	// アニメ用
	private float delayAnimeTime = 0.0f;
	private int animeImageState = 0;
	/// <summary>
	/// Set only by gameStart and cleared nowhere in this class, so once a slot is chosen every
	/// guarded handler returns at once for the rest of this scene.
	/// </summary>
	private bool isFading = false;

	/// <summary>
	/// Most handlers set and clear this around a synchronous call; settingBtnAction and delete
	/// leave it set until their dialog's closed action runs.
	/// </summary>
	private bool isBtnLock = false;

	// Menu画面

	// Japan Menu
	public GameObject menuDialog;
	/// <summary>
	/// These start as the Japanese buttons; Start overwrites them with the _EN or _CN references
	/// for other languages, and all listeners are attached through these fields.
	/// </summary>
	public Button settingBtn;
	public Button creditBtn;
	/// <summary>
	/// Has no _EN or _CN counterpart, so the same button gets the law listener in every language.
	/// </summary>
	public Button lawBtn;
	public Button gpgsBtn;
	public Button deleteDataBtn;

	// English Menu
	public GameObject menuDialog_EN;
	/// <summary>
	/// Copied into the unsuffixed fields by Start when the language is neither Japanese nor
	/// Chinese.
	/// </summary>
	public Button settingBtn_EN;
	public Button creditBtn_EN;
	public Button gpgsBtn_EN;
	public Button deleteDataBtn_EN;

	// Chinese Menu
	public GameObject menuDialog_CN;
	/// <summary>
	/// Copied into the unsuffixed fields by Start when the language is Chinese.
	/// </summary>
	public Button settingBtn_CN;
	public Button creditBtn_CN;
	public Button gpgsBtn_CN;
	public Button deleteDataBtn_CN;

	// Credit
	public GameObject creditDialog;

	// 法令
	public GameObject lawDialog;

	// ローディングロック
	public Button loadingLock;

	// GooglePlay Menu
	public GameObject gpgsDialog;
	/// <summary>
	/// These listeners are attached only when GameManager.IsChina() is false.
	/// </summary>
	public Button gpgsSignOutBtn;
	public Button gpgsSaveDataBtn;
	public Button gpgsAcheivementBtn;
	/// <summary>
	/// gpgsAction rewrites these labels with localized text each time it runs.
	/// </summary>
	public Text gpgsSignOutBtnTxt;
	public Text gpgsSaveDataBtnTxt;
	public Text gpgsAcheivementBtnTxt;

    // Use this for initialization
    void Start()
    {
        // Every fade step below adds or removes 0.02 alpha per frame, so at 60 frames per second a
        // full 0-to-1 fade takes about 50 frames, roughly 0.83 seconds.
        Application.targetFrameRate = 60;
		// isStartGame lives on the GameManager singleton, so this setup runs only on the first
		// title visit; later visits instead make the overlay transparent at once, which ends
		// PRE_START on the first Update.
		if (GameManager.Instance.isStartGame == false)
		{
			// タイトル画面起動かつ起動処理が終了していないならScene表示
			GameManager.Instance.isStartGame = true;


			// プレロード処理
			PrefabManager.Instance.preLoad();

			// サウンド設定、画面品質取得
			GameManager.Instance.setSoundSetting();
			GameManager.Instance.setDisplayQualitySetting();

			// 言語設定取得
			GameManager.Instance.setLanguageSetting();

			// AppLovinの初期化
			AppLovin.InitializeSdk();
			// Both AppLovin calls sit inside the first-visit branch, so the ad SDK is set up once,
			// not on every return to the title.
			AppLovin.SetUnityAdListener("StartScene");
		}
		else
		{
			// ローディング暗幕を透明にする
			lockButton.image.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		}

		// Chinese gets its own logo; Japanese and every other language share the default one.
		if (GameManager.Instance.isChinese())
		{
			// タイトルロゴをCnに切り替える
			title.sprite = Resources.Load<Sprite>("image/titleLogo_cn");
		}
		else
		{
			// タイトルロゴをEnに切り替える
			title.sprite = Resources.Load<Sprite>("image/titleLogo");
		}


		// StartAnimeをPRE_STARTに変更
		startAnimeState = StartScene.START_ANIME.PRE_START;

		// スタートボタンにリスナー追加
		startBtn.onClick.AddListener(startAction);

		// GooglePlayGames処理
		if (GameManager.IsChina() == false)
		{
			// Saved games are enabled in this configuration because gpgsSaveDataAction and its
			// callbacks use PlayGamesPlatform.Instance.SavedGame.
			PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
				.EnableSavedGames().Build();
			PlayGamesPlatform.InitializeInstance(config);
			// Activate the Google Play Games platform
			PlayGamesPlatform.Activate();
			// Automatic sign-in is tried only when the user is not flagged as signed out; a failed
			// attempt sets that flag, so later launches skip it until a sign-in from gpgsAction
			// succeeds.
			if (GameManager.Instance.GPGSSignOutFlag() == false)
			{
				// The result arrives in a callback, so Start carries on with menu setup without
				// waiting for it.
				PlayGamesPlatform.Instance.Authenticate((bool success) =>
				{
					if (success == true)
					{
						// サインイン成功時
						GameManager.Instance.setGPGSSignOutFlag(false);
						GameManager.Instance.setGPGSSignInFlag(true);
					}
					else
					{
						// サインイン失敗時
						GameManager.Instance.setGPGSSignOutFlag(true);
						GameManager.Instance.setGPGSSignInFlag(false);
					}
				});
			}

		}
		// Menu Buttonをセットする
		if (GameManager.Instance.isJapanese())
		{
		}
		else if (GameManager.Instance.isChinese())
		{
			// Replacing the references makes the rest of Start and all handlers use the Chinese
			// set; the Japanese references are no longer held by this instance.
			this.menuDialog = this.menuDialog_CN;
			this.settingBtn = this.settingBtn_CN;
			this.creditBtn = this.creditBtn_CN;
			this.gpgsBtn = this.gpgsBtn_CN;
			this.deleteDataBtn = this.deleteDataBtn_CN;
		}
		else
		{
			this.menuDialog = this.menuDialog_EN;
			this.settingBtn = this.settingBtn_EN;
			this.creditBtn = this.creditBtn_EN;
			this.gpgsBtn = this.gpgsBtn_EN;
			this.deleteDataBtn = this.deleteDataBtn_EN;
		}

		// メニューボタンにリスナーを追加する
		menuBtn.onClick.AddListener(this.menuAction);

		// 機能ボタンにリスナーを追加する
		this.settingBtn.onClick.AddListener(this.settingBtnAction);
		this.creditBtn.onClick.AddListener(this.creditAction);
		this.lawBtn.onClick.AddListener(this.lawAction);
		this.deleteDataBtn.onClick.AddListener(this.deleteDataAction);
		// In China the Google Play button is hidden, the delete button is moved up by 250 - 100 =
		// 150 units, and the menu dialog is made 150 units shorter so no gap is left.
		if (GameManager.IsChina() == true)
		{
			this.deleteDataBtn.transform.localPosition = new Vector3(deleteDataBtn.transform.localPosition.x, deleteDataBtn.transform.localPosition.y + (250.0f - 100.0f), 0.0f);
			this.gpgsBtn.gameObject.SetActive(false);
			RectTransform menuRect = (RectTransform)this.menuDialog.transform;
			menuRect.sizeDelta = new Vector2(menuRect.sizeDelta.x, menuRect.sizeDelta.y - (250.0f - 100.0f));  
		}
		else
		{
			// Only outside China is the Google Play entry wired, together with the three buttons
			// inside its dialog.
			this.gpgsBtn.onClick.AddListener(this.gpgsAction);

			// GooglePlay画面のボタンにリスナーを追加
			this.gpgsSignOutBtn.onClick.AddListener(this.gpgsSignOutAction);
			this.gpgsSaveDataBtn.onClick.AddListener(this.gpgsSaveDataAction);
			this.gpgsAcheivementBtn.onClick.AddListener(this.gpgsAcheivementAction);
		}




    }

    // Update is called once per frame
    void Update()
    {
		// 初回起動スプラッシュの場合
		if (Application.isShowingSplashScreen == true)
		{
			// While Unity's startup splash is showing, no state advances, so the overlay fade and
			// BGM begin only after it ends.
			return;
		}

		switch (this.startAnimeState)
		{
			// The overlay loses 0.02 alpha per frame; from 1.0 that is about 50 frames, and the <=
			// test also accepts a value that float steps push slightly below zero.
			case START_ANIME.PRE_START:
				// ロックの暗幕が透明になり切ったらフェードインに移行する
				if (this.lockButton.image.color.a <= 0.0f)
				{
					// BGM starts once, at the change to FADEIN, not on every frame.
					SoundManager.Instance.startBGM(SoundManager.Instance.getSceneBGM("StartScene"));

					this.startAnimeState = StartScene.START_ANIME.FADEIN;
				}
				else
				{
					this.lockButton.image.color = new Color(0.0f, 0.0f, 0.0f, this.lockButton.image.color.a - 0.02f);
				}
				break;

			case StartScene.START_ANIME.FADEIN:

				// Deactivating the lock object when the menu button is fully opaque removes the
				// overlay so the title buttons can be pressed.
				if (this.menuBtn.image.color.a >= 1.0f)
				{
					this.lockButton.gameObject.SetActive(false);

					this.startAnimeState = StartScene.START_ANIME.STOP;
				}
				else
				{
					this.menuBtn.image.color = new Color(1.0f, 1.0f, 1.0f, this.menuBtn.image.color.a + 0.02f);
					// startBtn's alpha is read from menuBtn after menuBtn was raised, so it runs
					// one step ahead: when menuBtn goes from 0.50 to 0.52, startBtn becomes 0.54.
					this.startBtn.image.color = new Color(1.0f, 1.0f, 1.0f, this.menuBtn.image.color.a + 0.02f);
					// Only alpha changes on the title and start text; their RGB is kept, and they
					// keep rising until menuBtn reaches 1.
					this.title.color = new Color(this.title.color.r, this.title.color.g,
						this.title.color.b, this.title.color.a + 0.02f);
					this.startText.color = new Color(this.startText.color.r, this.startText.color.g,
						this.startText.color.b, this.startText.color.a + 0.02f);
				}
				break;

			case StartScene.START_ANIME.STOP:
				// In STOP every left click or touch replays the effect at the tap; Clear first
				// removes particles from the previous burst so it restarts cleanly.
				if (Input.GetMouseButtonDown(0) == true)
				{
					this.touchEffect.Clear(); // Effetを消す
					// A z of 5 places the effect 5 world units in front of the main camera at the
					// tapped screen point.
					this.touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5.0f));
					this.touchEffect.Play();

				}
				break;
			default:
				break;
		}
    }

	void OnGUI()
    {
        return;
    }

	/// <summary>
	/// Builds three save slot rows, each placed at the summed height of the rows above it, then
	/// sets the list dialog height to the total; with rows 120 high the offsets are 0, 120 and 240
	/// and the height is 360.
	/// </summary>
	private void startAction()
	{
		if (this.isFading == true || this.isBtnLock == true)
		{
			return;
		}
		// ボタンロック
		isBtnLock = true;

		// 決定SEを鳴らす
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// listDialog is shared with showGameDataList and deleteDataAction, so earlier rows are
		// removed before new ones are added.
		this.listDialog.clearListDialog();

		float listCellInterval = 0.0f;
		GameObject listCellObj = listDialog.addImageTextButtonListCell(listCellInterval);
		ImageTextButtonListCell listCell = listCellObj.GetComponent<ImageTextButtonListCell>();

		GameDataModel dataModel = GameManager.Instance.loadGameData(1);
		// A slot counts as used only when it loads and has partnerId above 0; otherwise the row
		// shows a question mark and empty text, and both kinds of row call gameStart.
		if (dataModel != null && dataModel.partnerId > 0)
		{
			// これまでの記録が存在する場合
			CharacterModel partner = GameManager.Instance.loadPartner();
			// Name, level and icon come from GameManager.Instance.loadPartner(), which takes no
			// slot number, while the summon count comes from this slot's memberDict.
			listCell.initCellParameter(1, partner.getName(),
				"   Lv  " + partner.level + "\n   " + LocalizeManager.Instance.Get("召喚数") + "  " + dataModel.memberDict.Count + LocalizeManager.Instance.Get("体"), "Save Data1",
				GameManager.Instance.loadPartner().getTable().image + "_icon", gameStart);
		}
		else
		{
			// これまでの記録が存在しない場合
			listCell.initCellParameter(1, string.Empty, string.Empty, "Save Data1", "image/mark_question", gameStart);
		}
		// Adding this row's height sets where the next row begins.
		listCellInterval += listCellObj.transform.GetComponent<RectTransform>().sizeDelta.y;


		listCellObj = listDialog.addImageTextButtonListCell(listCellInterval);
		listCell = listCellObj.GetComponent<ImageTextButtonListCell>();
		GameDataModel dataModel2 = GameManager.Instance.loadGameData(2);
		if (dataModel2 != null && dataModel2.partnerId > 0)
		{
			// これまでの記録が存在する場合
			CharacterModel partner = GameManager.Instance.loadPartner();
			listCell.initCellParameter(2, partner.getName(),
				"   Lv  " + partner.level + "\n   " + LocalizeManager.Instance.Get("召喚数") + "  " + dataModel2.memberDict.Count + LocalizeManager.Instance.Get("体"), "Save Data2",
				GameManager.Instance.loadPartner().getTable().image + "_icon", gameStart);
		}
		else
		{
			// これまでの記録が存在しない場合
			listCell.initCellParameter(2, string.Empty, string.Empty, "Save Data2", "image/mark_question", gameStart);
		}
		listCellInterval += listCellObj.transform.GetComponent<RectTransform>().sizeDelta.y;


		listCellObj = listDialog.addImageTextButtonListCell(listCellInterval);
		listCell = listCellObj.GetComponent<ImageTextButtonListCell>();
		GameDataModel dataModel3 = GameManager.Instance.loadGameData(3);
		if (dataModel3 != null && dataModel3.partnerId > 0)
		{
			// これまでの記録が存在する場合
			CharacterModel partner = GameManager.Instance.loadPartner();
			listCell.initCellParameter(3, partner.getName(),
				"   Lv  " + partner.level + "\n   " + LocalizeManager.Instance.Get("召喚数") + "  " + dataModel3.memberDict.Count + LocalizeManager.Instance.Get("体"), "Save Data3",
				GameManager.Instance.loadPartner().getTable().image + "_icon", gameStart);
		}
		else
		{
			// これまでの記録が存在しない場合
			listCell.initCellParameter(3, string.Empty, string.Empty, "Save Data3", "image/mark_question", gameStart);
		}
		listCellInterval += listCellObj.transform.GetComponent<RectTransform>().sizeDelta.y;


		RectTransform dialogSize = listDialog.gameObject.transform.GetComponent<RectTransform>();
		// Assigning a Vector3 to sizeDelta converts it to a Vector2 and drops z; only the height
		// changes.
		dialogSize.sizeDelta = new Vector3(dialogSize.sizeDelta.x, listCellInterval, 0.0f);

		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, listDialog.gameObject, "Save Data"));

		// ボタンロック解除
		isBtnLock = false;

	}

	/// <summary>
	/// Called by a slot row; it marks the scene as fading, prepares the slot if empty, closes the
	/// topmost modal and, once it has closed, moves to SummonScene, a saved dungeon or OfficeScene.
	/// </summary>
	private void gameStart(ImageTextButtonListCell cell)
    {
		// フェード状態にする
		this.isFading = true;

		// 選択したデータに応じて、ゲームデータ有無のチェックを行う
		GameDataModel dataModel = GameManager.Instance.loadGameData(cell.id);
		// A slot that is missing or has no partner is given initial data first, so the scene
		// choice below always reads a populated nowData.
		if (dataModel == null || dataModel.partnerId <= 0)
		{
			// 初期データをセットする
			GameManager.Instance.initGameData(cell.id);
		}

		// ゲームデータセット時は確認ダイアログを閉じる
		GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => 
		{
			// 確認ダイアログ破棄
			this.listDialog.clearListDialog();

			// 開始シーンがタイトルのため、Partnerの有無は見なくなってしまっている
			// タイトルのゲームスタートボタンを押された時にPartnerなしであれば、
			// SummonSceneに遷移するということで、現状は問題なし

			if (GameManager.Instance.nowData.partnerId == 0)
			{
				// パートナーが決まっていない場合はSummonSceneに遷移
				SceneManager.Instance.transfer(this.canvas, "SummonScene", "2DFantasyArt/background/background_29");
			}
			else
			{
				// ダンジョン中のシーンならダンジョン中に遷移
				DungeonDataModel dungeonDataModel = GameManager.Instance.loadDungeonData();
				// A stored dungeon resumes directly; the intro state is set to STOP before the
				// transfer so Update no longer touches the fade.
				if (dungeonDataModel != null)
				{
					// 初期スタート時の暗幕をとる
					this.startAnimeState = StartScene.START_ANIME.STOP;
					SceneManager.Instance.transferDungeon(this.canvas, new DungeonTable(dungeonDataModel.dungeonId));

				}
				else
				{
					// それ以外の場合はOfficeScene
					SceneManager.Instance.transfer(this.canvas, "OfficeScene", "2DFantasyArt/background/background_12");
				}
			} });

	}

	/// <summary>
	/// Shows the menu dialog chosen for the current language in Start; the lock covers only this
	/// synchronous call.
	/// </summary>
	private void menuAction()
	{
		if (this.isFading == true || this.isBtnLock == true)
		{
			return;
		}
		// ボタンロック
		isBtnLock = true;

		// 決定SEを鳴らす
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, menuDialog, string.Empty));

		// ボタンロック解除
		isBtnLock = false;
	}

	/// <summary>
	/// Loads the settings prefab for the current language, passes it the canvas, and shows it as a
	/// modal; the lock stays on until the dialog closes.
	/// </summary>
	private void settingBtnAction()
	{
		if (this.isFading == true || this.isBtnLock == true)
		{
			return;
		}
		// ボタンロック
		isBtnLock = true;

		// 決定SEを鳴らす
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// 表示するダイアログ生成
		GameObject dialog;
		if (GameManager.Instance.isJapanese())
		{
			dialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/GameSettingDialog") as GameObject, Vector3.zero, Quaternion.identity);
		}
		else if (GameManager.Instance.isChinese())
		{
			dialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/GameSettingDialog_CN") as GameObject, Vector3.zero, Quaternion.identity);
		}
		else
		{
			dialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/GameSettingDialog_EN") as GameObject, Vector3.zero, Quaternion.identity);
		}
		
		SettingDialog dialog_o;
		dialog_o = dialog.GetComponent<SettingDialog>();
		dialog_o.canvas = canvas;
		// canvas is assigned before initSetting is called.
		dialog_o.initSetting();

		// 閉じた際の処理
		UnityAction closedAct = () =>
		{
			// Closing frees the lock and returns the dialog instance to PrefabManager, which
			// created it through GetGameObject.
			isBtnLock = false;

			PrefabManager.Instance.ReleaseGameObject(dialog);
			Debug.Log("SettingDialog closed");
		};

		// 確認ダイアログ表示
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, null,
			dialog, "Setting"), closedAct);
	}

	/// <summary>
	/// Same guard, sound and show pattern as menuAction, with the credit dialog.
	/// </summary>
	private void creditAction()
	{
		if (this.isFading == true || this.isBtnLock == true)
		{
			return;
		}
		// ボタンロック
		isBtnLock = true;

		// 決定SEを鳴らす
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, creditDialog, "Game Credit"));

		// ボタンロック解除
		isBtnLock = false;
	}

	private void lawAction()
	{
		if (this.isFading == true || this.isBtnLock == true)
		{
			return;
		}
		// ボタンロック
		isBtnLock = true;

		// 決定SEを鳴らす
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// The dialog title is a fixed Japanese string and does not go through LocalizeManager.
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, lawDialog, "特定商取引法に基づく表記"));

		// ボタンロック解除
		isBtnLock = false;
	}

	/// <summary>
	/// Unlike the other menu handlers, this one checks neither isFading nor isBtnLock.
	/// </summary>
	private void gpgsAction()
	{
		// 決定SEを鳴らす
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		this.gpgsSignOutBtnTxt.text = LocalizeManager.Instance.Get("Google Play 連携解除");
		this.gpgsSaveDataBtnTxt.text = LocalizeManager.Instance.Get("Google Play セーブデータ");
		this.gpgsAcheivementBtnTxt.text = LocalizeManager.Instance.Get("実績確認");

		


		// When already signed in, the dialog opens directly; otherwise it shows the loading lock,
		// signs in, and on success calls itself again, which then takes this branch.
		if (PlayGamesPlatform.Instance.IsAuthenticated() == true)
		{
			GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas , gameObject, gpgsDialog, LocalizeManager.Instance.Get("Google Play 連携")));
		}
		else
		{
			this.startLoading();
			PlayGamesPlatform.Instance.Authenticate((bool success) =>
			{
				if (success == true)
				{
					// サインイン成功時
					GameManager.Instance.setGPGSSignOutFlag(false);
					GameManager.Instance.setGPGSSignInFlag(true);
					this.gpgsAction();
				}
				else
				{
					// サインイン失敗時
					GameManager.Instance.setGPGSSignOutFlag(true);
					GameManager.Instance.setGPGSSignInFlag(false);
					GameManager.Instance.showMessageDialog(canvas, gameObject, LocalizeManager.Instance.Get("Google Playとの接続に失敗しました。"));
				}
				// Runs after both outcomes, including after the repeated call has shown the
				// dialog, so the loading lock never stays on after sign-in ends.
				this.stopLoading();
			});
		}
	}

	/// <summary>
	/// Social.Active holds the PlayGamesPlatform set by Activate in Start; the flags are set to
	/// signed out so the next launch skips automatic sign-in.
	/// </summary>
	private void gpgsSignOutAction()
    {
        ((PlayGamesPlatform)Social.Active).SignOut();
		GameManager.Instance.setGPGSSignOutFlag(true);
		GameManager.Instance.setGPGSSignInFlag(false);

		// 表示しているダイアログを消す
		GameManager.Instance.disShowDialog();
    }

	/// <summary>
	/// Opens Google's saved game picker with at most 5 entries, an option to create a new save, and
	/// newest saves only; the loading lock turned on here is cleared later in the callback chain.
	/// </summary>
	private void gpgsSaveDataAction()
    {
        const uint MAX_NUM_OF_SAVED_GAMES_TO_DISPLAY = 5;
		const bool ALLOW_CREATING_NEW_SAVED_GAME_FROM_UI = true;
		const bool SHOW_ONLY_MOST_RECENT_SAVED_GAMES = true;

		this.startLoading();

		// 保存済みゲームを表示する
		ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
		savedGame.ShowSelectSavedGameUI("Select saved game",
			MAX_NUM_OF_SAVED_GAMES_TO_DISPLAY,
			ALLOW_CREATING_NEW_SAVED_GAME_FROM_UI,
			SHOW_ONLY_MOST_RECENT_SAVED_GAMES,
			OnSavedGameSelected);
    }

	/// <summary>
	/// Picking an entry leads to a cloud load or a new cloud save; cancel or any other status only
	/// clears the loading lock.
	/// </summary>
	public void OnSavedGameSelected(SelectUIStatus status, ISavedGameMetadata game)
    {
        if (status == SelectUIStatus.SavedGameSelected)
        {
            // セーブ情報を選択した場合は通常処理
			if (string.IsNullOrEmpty(game.Filename))
            {
                // セーブデータを新規で作成
				this.showGameDataList(() =>
                {
                    // A new GUID gives every new cloud save its own file name, so it never opens
                    // an existing file.
                    Guid g = Guid.NewGuid();
                    // The slot list is shown first, and this open runs as its showedAction, so the
                    // cloud save starts only after the list has appeared.
                    PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
                        g.ToString(),
                        DataSource.ReadCacheOrNetwork,
                        ConflictResolutionStrategy.UseLongestPlaytime,
                        SaveGame);
                });
            }
			else
            {
                // セーブデータを上書き
				PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
					game.Filename,
					DataSource.ReadCacheOrNetwork,
					ConflictResolutionStrategy.UseLongestPlaytime,
					LoadGame);

            }
        }
		else
        {
            this.stopLoading();
        }
    }

	/// <summary>
	/// On success, asks for confirmation naming the save's description; OK closes the top modal and
	/// reads the save's bytes into OnSavedGameDataRead, while closedAct releases the dialog and
	/// clears the loading lock.
	/// </summary>
	private void LoadGame(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
		if (status == SavedGameRequestStatus.Success)
		{
			ConfirmDialogView dialog;
			if (GameManager.Instance.isJapanese())
			{
				dialog = GameManager.Instance.createConfirmDialog(
					game.Description + "\nのセーブデータを読み込みますか？\n\n現在のゲームデータは\n上書き削除されます。", "Load Data");
			}
			else if (GameManager.Instance.isChinese())
			{
				dialog = GameManager.Instance.createConfirmDialog(
					   "要读取『" + game.Description + "』的存档吗？如读取将削除本机原始存档。", "Load Data");
			}
			else
			{
				dialog = GameManager.Instance.createConfirmDialog(
					game.Description + " Load the game data?\nCurrent game data will disappear.", "Load Data");
			}
			
			// 閉じる際のアクション
			UnityAction closedAct = () =>
			{
				// 確認ダイアログを削除
				PrefabManager.Instance.ReleaseGameObject(dialog.gameObject);


				// 読み込みIndicator除去
				this.stopLoading();
			};

			// ダイアログのOKを押した場合の動作
			dialog.singleBtn.onClick.AddListener(() => 
			{
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
				GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => 
				{
					// 確認ダイアログを削除
					PrefabManager.Instance.ReleaseGameObject(dialog.gameObject);

					//　ロード
					ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
					savedGame.ReadBinaryData(game, OnSavedGameDataRead);
				});
			});

			// 確認ダイアログ表示
			GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, gameObject,
				dialog.gameObject, null), closedAct);


		}
		else
		{
			// On failure a message is shown and the loading lock cleared, since no further
			// callback will run.
			GameManager.Instance.showMessageDialog(this.canvas, gameObject, LocalizeManager.Instance.Get("ゲームデータの取得に\n失敗しました。"));
			this.stopLoading();
		}
    }

	/// <summary>
	/// Decodes the cloud bytes into a SaveGameDataModel and writes data1, data2 and data3 into
	/// local slots 1, 2 and 3, overwriting all three.
	/// </summary>
	public void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // A null result from toObject is handled as a failed read, the same way as a failed
            // request status.
            SaveGameDataModel saveGameData = GameManager.Instance.toObject<SaveGameDataModel>(data);
            if (saveGameData != null)
            {
                GameManager.Instance.saveGameData(1, saveGameData.data1);
                GameManager.Instance.saveGameData(2, saveGameData.data2);
                GameManager.Instance.saveGameData(3, saveGameData.data3);
            }
            else
            {
                GameManager.Instance.showMessageDialog(this.canvas, gameObject, LocalizeManager.Instance.Get("ゲームデータの取得に\n失敗しました。"));
            }

        }
        else
        {
            GameManager.Instance.showMessageDialog(this.canvas, gameObject, LocalizeManager.Instance.Get("ゲームデータの取得に\n失敗しました。"));
        }

		// 読み込みIndicator除去
		this.stopLoading();
    }

	/// <summary>
	/// When the new cloud file opens, commits a freshly built SaveGameDataModel with a description
	/// holding the current local time and, if capture succeeds, a PNG screenshot as the cover.
	/// </summary>
	private void SaveGame(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
		// 保存に成功した場合
		if (status == SavedGameRequestStatus.Success)
		{
			// 保存データを作成
			ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
			byte[] data = GameManager.Instance.toByteArray(new SaveGameDataModel());
			SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate
				.Builder().WithUpdatedDescription("Saved Data : " + System.DateTime.Now);
			Texture2D img = getScreenShot();
			if (img != null)
			{
				byte[] pngData = img.EncodeToPNG();
				builder = builder.WithUpdatedPngCoverImage(pngData);

			}
			SavedGameMetadataUpdate updatedMetadata = builder.Build();
			// 保存
			savedGame.CommitUpdate(game, updatedMetadata, data, OnSavedGameWritten);
			// EncodeToPNG already returned its own byte array, so the texture can be destroyed
			// right after the commit call.
			Texture2D.Destroy(img);
		}
		else
		{
			GameManager.Instance.showMessageDialog(this.canvas, gameObject, LocalizeManager.Instance.Get("ゲームデータの保存に\n失敗しました。"));
			// 読み込みIndicator除去
			this.stopLoading();
		}
    }

	/// <summary>
	/// Closes the topmost modal, the slot list from showGameDataList, before showing the result,
	/// and clears the loading lock in that callback.
	/// </summary>
	public void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
		GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
		{
			if (status == SavedGameRequestStatus.Success)
			{
				GameManager.Instance.showMessageDialog(this.canvas, gameObject, LocalizeManager.Instance.Get("現在のゲームデータを\n保存しました。"));
			}
			else
			{
				GameManager.Instance.showMessageDialog(this.canvas, gameObject, LocalizeManager.Instance.Get("ゲームデータの保存に\n失敗しました。"));
			}

			// 読み込みIndicator除去
			this.stopLoading();
		});
    }

	/// <summary>
	/// Lays out the three slots like startAction, but every row gets a null action with the extra
	/// true argument; the callback runs after the dialog is shown.
	/// </summary>
	private void showGameDataList(UnityAction showdAction)
	{
		this.listDialog.clearListDialog();

		float listCellInterval = 0.0f;
		GameObject listCellObj = listDialog.addImageTextButtonListCell(listCellInterval);
		ImageTextButtonListCell listCell = listCellObj.GetComponent<ImageTextButtonListCell>();

		GameDataModel dataModel = GameManager.Instance.loadGameData(1);
		if (dataModel != null && dataModel.partnerId > 0)
		{
			// これまでの記録が存在する場合
			CharacterModel partner = GameManager.Instance.loadPartner();
			listCell.initCellParameter(1, partner.getName(),
				"   Lv  " + partner.level + "\n   " + LocalizeManager.Instance.Get("召喚数") + "  " + dataModel.memberDict.Count + LocalizeManager.Instance.Get("体"), "Save Data1",
				GameManager.Instance.loadPartner().getTable().image + "_icon", null, true);
		}
		else
		{
			// これまでの記録が存在しない場合
			listCell.initCellParameter(1, string.Empty, string.Empty, "Save Data1", "image/mark_question", null, true);
		}
		listCellInterval += listCellObj.transform.GetComponent<RectTransform>().sizeDelta.y;


		listCellObj = listDialog.addImageTextButtonListCell(listCellInterval);
		listCell = listCellObj.GetComponent<ImageTextButtonListCell>();
		GameDataModel dataModel2 = GameManager.Instance.loadGameData(2);
		if (dataModel2 != null && dataModel2.partnerId > 0)
		{
			// これまでの記録が存在する場合
			CharacterModel partner = GameManager.Instance.loadPartner();
			listCell.initCellParameter(2, partner.getName(),
				"   Lv  " + partner.level + "\n   " + LocalizeManager.Instance.Get("召喚数") + "  " + dataModel2.memberDict.Count + LocalizeManager.Instance.Get("体"), "Save Data2",
				GameManager.Instance.loadPartner().getTable().image + "_icon", null, true);
		}
		else
		{
			// これまでの記録が存在しない場合
			listCell.initCellParameter(2, string.Empty, string.Empty, "Save Data2", "image/mark_question", null, true);
		}
		listCellInterval += listCellObj.transform.GetComponent<RectTransform>().sizeDelta.y;


		listCellObj = listDialog.addImageTextButtonListCell(listCellInterval);
		listCell = listCellObj.GetComponent<ImageTextButtonListCell>();
		GameDataModel dataModel3 = GameManager.Instance.loadGameData(3);
		if (dataModel3 != null && dataModel3.partnerId > 0)
		{
			// これまでの記録が存在する場合
			CharacterModel partner = GameManager.Instance.loadPartner();
			listCell.initCellParameter(3, partner.getName(),
				"   Lv  " + partner.level + "\n   " + LocalizeManager.Instance.Get("召喚数") + "  " + dataModel3.memberDict.Count + LocalizeManager.Instance.Get("体"), "Save Data3",
				GameManager.Instance.loadPartner().getTable().image + "_icon", null, true);
		}
		else
		{
			// これまでの記録が存在しない場合
			listCell.initCellParameter(3, string.Empty, string.Empty, "Save Data3", "image/mark_question", null, true);
		}
		listCellInterval += listCellObj.transform.GetComponent<RectTransform>().sizeDelta.y;


		RectTransform dialogSize = listDialog.gameObject.transform.GetComponent<RectTransform>();
		dialogSize.sizeDelta = new Vector3(dialogSize.sizeDelta.x, listCellInterval, 0.0f);


		ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, gameObject, listDialog.gameObject, "Save Data");
		// The given callback is stored as showedAction; OnSavedGameSelected uses this to open the
		// new cloud save only after the list is visible.
		modalDialog.showedAction = showdAction;
		modalDialog.closeBtnAction = () =>
		{
			
		};
		GameManager.Instance.showDialog(modalDialog);

	}

	// スクリーンショット取るよ
	private Texture2D getScreenShot()
	{
		// Reads the whole screen into an RGB24 texture without mipmaps; at 1920x1080 that is 1920
		// * 1080 * 3 = 6,220,800 bytes. The caller owns the texture and must destroy it, as
		// SaveGame does.
		int w = Screen.width;
		int h = Screen.height;

		Texture2D texture = new Texture2D(w, h, TextureFormat.RGB24, false);
		texture.ReadPixels(new Rect(0, 0, w, h), 0, 0);
		texture.Apply();

		return texture;
	}

	/// <summary>
	/// If the achievements UI reports NotAuthorized, the user is flagged as signed out and the
	/// topmost modal is closed.
	/// </summary>
	private void gpgsAcheivementAction()
    {
        // 実績画面を表示
		PlayGamesPlatform.Instance.ShowAchievementsUI((UIStatus status) => {
			if (status == GooglePlayGames.BasicApi.UIStatus.NotAuthorized)
			{
				GameManager.Instance.setGPGSSignOutFlag(true);
				GameManager.Instance.setGPGSSignInFlag(false);
				GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow();
			}
		});
    }

	/// <summary>
	/// Builds the slot list for deletion: only used slots get delete as their action, while empty
	/// slots get a null action with the true argument.
	/// </summary>
	private void deleteDataAction()
    {
		if (this.isFading == true || this.isBtnLock == true)
		{
			return;
		}

		// ボタンロック
		isBtnLock = true;

		// 決定SEを鳴らす
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");



		this.listDialog.clearListDialog();

		float listCellInterval = 0.0f;
		GameObject listCellObj = listDialog.addImageTextButtonListCell(listCellInterval);
		ImageTextButtonListCell listCell = listCellObj.GetComponent<ImageTextButtonListCell>();

		GameDataModel dataModel = GameManager.Instance.loadGameData(1);
		if (dataModel != null && dataModel.partnerId > 0)
		{
			// これまでの記録が存在する場合
			CharacterModel partner = GameManager.Instance.loadPartner();
			listCell.initCellParameter(1, partner.getName(),
				"   Lv  " + partner.level + "\n   " + LocalizeManager.Instance.Get("召喚数") + "  " + dataModel.memberDict.Count + LocalizeManager.Instance.Get("体"), "Save Data1",
				GameManager.Instance.loadPartner().getTable().image + "_icon", this.delete);
		}
		else
		{
			// これまでの記録が存在しない場合
			listCell.initCellParameter(1, string.Empty, string.Empty, "Save Data1", "image/mark_question", null, true);
		}
		listCellInterval += listCellObj.transform.GetComponent<RectTransform>().sizeDelta.y;


		listCellObj = listDialog.addImageTextButtonListCell(listCellInterval);
		listCell = listCellObj.GetComponent<ImageTextButtonListCell>();
		GameDataModel dataModel2 = GameManager.Instance.loadGameData(2);
		if (dataModel2 != null && dataModel2.partnerId > 0)
		{
			// これまでの記録が存在する場合
			CharacterModel partner = GameManager.Instance.loadPartner();
			listCell.initCellParameter(2, partner.getName(),
				"   Lv  " + partner.level + "\n   " + LocalizeManager.Instance.Get("召喚数") + "  " + dataModel2.memberDict.Count + LocalizeManager.Instance.Get("体"), "Save Data2",
				GameManager.Instance.loadPartner().getTable().image + "_icon", this.delete);
		}
		else
		{
			// これまでの記録が存在しない場合
			listCell.initCellParameter(2, string.Empty, string.Empty, "Save Data2", "image/mark_question", null ,true);
		}
		listCellInterval += listCellObj.transform.GetComponent<RectTransform>().sizeDelta.y;


		listCellObj = listDialog.addImageTextButtonListCell(listCellInterval);
		listCell = listCellObj.GetComponent<ImageTextButtonListCell>();
		GameDataModel dataModel3 = GameManager.Instance.loadGameData(3);
		if (dataModel3 != null && dataModel3.partnerId > 0)
		{
			// これまでの記録が存在する場合
			CharacterModel partner = GameManager.Instance.loadPartner();
			listCell.initCellParameter(3, partner.getName(),
				"   Lv  " + partner.level + "\n   " + LocalizeManager.Instance.Get("召喚数") + "  " + dataModel3.memberDict.Count + LocalizeManager.Instance.Get("体"), "Save Data3",
				GameManager.Instance.loadPartner().getTable().image + "_icon", this.delete);
		}
		else
		{
			// これまでの記録が存在しない場合
			listCell.initCellParameter(3, string.Empty, string.Empty, "Save Data3", "image/mark_question", null, true);
		}
		listCellInterval += listCellObj.transform.GetComponent<RectTransform>().sizeDelta.y;


		RectTransform dialogSize = listDialog.gameObject.transform.GetComponent<RectTransform>();
		dialogSize.sizeDelta = new Vector3(dialogSize.sizeDelta.x, listCellInterval, 0.0f);

		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, listDialog.gameObject, "Save Data"));

		isBtnLock = false;
    }

	/// <summary>
	/// Asks for confirmation, then on OK closes two modals in turn, each being the last entry of
	/// modalDialogList at that moment, before deleting the slot and reporting it.
	/// </summary>
	private void delete( ImageTextButtonListCell cell)
    {
		if (this.isFading == true || this.isBtnLock == true)
		{
			return;
		}

		// ボタンロック
		isBtnLock = true;

		ConfirmDialogView dialog;
		if (GameManager.Instance.isJapanese())
		{
			dialog = GameManager.Instance.createConfirmDialog(
				"Save Data" + cell.id + LocalizeManager.Instance.Get("を削除します。\n削除したデータは復旧できません。\n本当によろしいですか？"), LocalizeManager.Instance.Get("削除する"));
		}
		else if (GameManager.Instance.isChinese())
		{
			dialog = GameManager.Instance.createConfirmDialog(
				   "现在要删除『Save Data" + cell.id + "』删除的存档无法复原？确认要删除吗？", LocalizeManager.Instance.Get("削除する"));
		}
		else
		{
			dialog = GameManager.Instance.createConfirmDialog(
				"Save Data" + cell.id + " will Delete. \nAre you sure?", LocalizeManager.Instance.Get("削除する"));
		}

		// 閉じた際に呼び出すアクション
		UnityAction closedAct = () =>
		{
			isBtnLock = false;

			PrefabManager.Instance.ReleaseGameObject(dialog.gameObject);
		};

		dialog.singleBtn.onClick.AddListener(() =>
		{
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
			{
				GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
				{
					// 確認ダイアログを削除
					closedAct();

					// Deletion happens only after both dialogs have closed and closedAct has freed
					// the lock and released the confirm dialog.
					GameManager.Instance.deleteGameData(cell.id);
					if (GameManager.Instance.isJapanese())
					{
						GameManager.Instance.showMessageDialog(canvas, gameObject, "Save Data" + cell.id + "を削除しました。");
					}
					else if (GameManager.Instance.isChinese())
					{
						GameManager.Instance.showMessageDialog(canvas, gameObject, "删除了『Save Data" + cell.id + "』");
					}
					else
					{
						GameManager.Instance.showMessageDialog(canvas, gameObject, "Save Data" + cell.id + " is Deleted.");
					}
				});
			});
		});

		// 確認ダイアログ表示
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, gameObject,
			dialog.gameObject, null), closedAct);
    }

	// 入力無効ロック、Indicator表示
	private void startLoading()
	{
		// 入力無効ロック
		this.loadingLock.transform.SetAsLastSibling();
		// The lock is first moved to the last sibling so it draws above, and blocks input to, the
		// other children of its parent. Calls are not counted, so one stopLoading ends any number
		// of startLoading calls.
		this.loadingLock.gameObject.SetActive(true);

		// Loadingインジケーター表示
		GameManager.Instance.startLoadingIndicator();
	}

	// 入力無効ロック解除、Indicator除去
	private void stopLoading()
	{
		// 入力無効ロック解除
		this.loadingLock.gameObject.SetActive(false);

		// Loadingインジケーター削除
		GameManager.Instance.stopLoadingIndicator();
	}

	/// <summary>
	/// Only HIDDENINTER does anything: after an interstitial is hidden, the next one is preloaded.
	/// The first three events match by substring, LOADINTERFAILED only by exact equality.
	/// </summary>
	private void onAppLovinEventReceived(string ev)
	{
		if (ev.Contains("DISPLAYEDINTER"))
		{
		}
		else if (ev.Contains("HIDDENINTER"))
		{
			// あらかじめ、インスペンサルを読み込んでおく
			AppLovin.PreloadInterstitial();
		}
		else if (ev.Contains("LOADEDINTER"))
		{

		}
		else if (ev.Equals("LOADINTERFAILED"))
		{

		}
	}

	// Title画面で行う演出の状態(入場演出とかtweenとか)
	private enum START_ANIME
	{
		/// <summary>
		/// Set by Start; the overlay is still fading out and BGM has not started.
		/// </summary>
		PRE_START,
		/// <summary>
		/// Buttons, title and text fade in until menuBtn is fully opaque.
		/// </summary>
		FADEIN, //フェードイン
		/// <summary>
		/// Intro finished; taps only play the touch effect.
		/// </summary>
		STOP, // 停止
	}
}
