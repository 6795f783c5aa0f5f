/*
 * Binds the sound, language and display-quality controls to GameManager settings, and reloads the
 * current scene after a language change. initSetting seeds each control from its stored value and
 * then attaches the handler. A shared lockButton is moved onto the canvas to block input during
 * changes, then returned under this dialog afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingDialog : MonoBehaviour {

	public Toggle soundSettingToggle;
	public Dropdown languageSettingDropDown;
	public Dropdown displayQualitySettingDropDown;
	public Button lockButton;
	public GameObject canvas;


	// Use this for initialization
	void Start () {

	}

	public void initSetting() {
		// Clearing the listeners first stops repeated initSetting calls from stacking handlers. It
		// also makes sure that assigning isOn and value below does not trigger a save.
		soundSettingToggle.onValueChanged.RemoveAllListeners();
		languageSettingDropDown.onValueChanged.RemoveAllListeners();
		displayQualitySettingDropDown.onValueChanged.RemoveAllListeners();

		//サウンドセッティング
		soundSettingToggle.isOn = GameManager.Instance.SoundSetting();
		soundSettingToggle.onValueChanged.AddListener((value) => {
			GameManager.Instance.setSoundSetting(value);
		});

		//言語セッティング
		languageSettingDropDown.value = GameManager.Instance.LanguageSetting();
		languageSettingDropDown.onValueChanged.AddListener((value) => {
			// A transparent lock blocks input while leaving the screen visible until the scene
			// reload begins.
			setLockButtonActive(true, false);
			GameManager.Instance.setLanguageSetting(value);
			reloadScene();
		});

		//描画品質セッティング
		displayQualitySettingDropDown.value = GameManager.Instance.DisplayQualitySetting();
		displayQualitySettingDropDown.onValueChanged.AddListener((value) => {
			// The quality is applied after 0.1 s under an opaque black lock, and the lock is
			// lifted 0.5 s after that.
			GameManager.Instance.DelayAction(0.1f, () => {
				setLockButtonActive(true);
				GameManager.Instance.setDisplayQualitySetting(value);

				GameManager.Instance.DelayAction(0.5f, () =>{
					setLockButtonActive(false);
				});
			});
		});
	}

	private void reloadScene() {
		//モーダルダイアログが表示されている時は、閉じた後にリロード処理を行う
		if (GameManager.Instance.modalDialogList.Count > 0) {
			ModalDialog dialog = GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1];
			UnityEngine.Events.UnityAction originalClosedAction = dialog.closedAction;
			UnityEngine.Events.UnityAction newClosedAction = () => {
				if (originalClosedAction != null) {
					originalClosedAction();
				}
				reloadScene();
			};

			GameManager.Instance.disShowDialog(newClosedAction);
			return;
		}

		//画面をリロードする
		this.transform.SetParent (canvas.transform);
		this.gameObject.SetActive (false);
		setLockButtonActive (false, false);

		string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		switch(sceneName) {
		case "StartScene":
			SceneManager.Instance.transfer(canvas, "StartScene", "2DFantasyArt/background/background_8");
			break;
		case "SummonScene":
			SceneManager.Instance.transfer(canvas, "SummonScene", "2DFantasyArt/background/background_29");
			break;
		case "ShopScene":
			SceneManager.Instance.transfer(canvas, "ShopScene", "2DFantasyArt/background/background_34");
			break;
		case "BarScene":
			SceneManager.Instance.transfer(canvas, "BarScene", "2DFantasyArt/background/background_11");
			break;
		case "OfficeScene":
			SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
			break;
		case "DungeonScene":
			// The dungeon is rebuilt from the saved dungeonId so the reload returns to the same
			// dungeon.
			SceneManager.Instance.transferDungeon(canvas, new DungeonTable(GameManager.Instance.nowData.dungeon.dungeonId));
			break;
		default:
			break;
		}
	}

	private void setLockButtonActive(bool flag, bool isBlack = true) {
		// isBlack chooses opaque black or fully transparent. It changes only how the lock looks,
		// not whether it is shown.
		if (isBlack) {
			lockButton.image.color = new Color(0f, 0f, 0f, 1f);
		} else {
			lockButton.image.color = new Color(0f, 0f, 0f, 0f);
		}

		if(flag) {
			lockButton.transform.SetParent(canvas.transform);

			RectTransform rect = lockButton.transform as RectTransform;
			rect.sizeDelta = new Vector2(0f, 0f);
			rect.anchoredPosition = new Vector2(0f, 0f);
			rect.localPosition = new Vector3(0f, 0f, 0f);
			rect.localScale = new Vector3(1f, 1f, 1f);
			lockButton.gameObject.SetActive (true);
			lockButton.gameObject.transform.SetAsLastSibling ();
		}else {
			lockButton.gameObject.SetActive (false);
			lockButton.transform.SetParent(this.gameObject.transform);
		}
	}
}
