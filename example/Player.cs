// The host's part of the headless engine: builds the first scene, registers the prefabs with the
// script each holds and the inspector values the jobs need, and plays the game by console commands.
// Program.cs reads the commands from standard input; the tests drive the same class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
	/// <summary>The local time server GameManager asks (tests move its offset).</summary>
	public static SntpResponder Sntp;

	static readonly string[] effects =
	{
		"heal_LV1", "heal_LV2", "heal_LV3", "impact", "shockSpark", "slash1", "damageFlash", "fire_LV1", "fire_LV3", "fire_LV5",
		"ice_LV1", "ice_LV3", "ice_LV4", "wind_LV1", "wind_LV4", "wind_LV5", "thander_LV1", "thander_LV4", "thander_LV5",
		"dark_LV1", "dark_LV2", "dark_LV3", "shine_LV1", "shine_LV2", "shine_LV5", "explosion_LV1", "explosion_LV2",
		"explosion_LV3", "bigban"
	};

	static readonly (string name, Type type)[] managers =
	{
		("GameManager", typeof(GameManager)), ("SoundManager", typeof(SoundManager)), ("PrefabManager", typeof(PrefabManager)),
		("LocalizeManager", typeof(LocalizeManager)), ("SQLiteManager", typeof(SQLiteManager)),
		("SceneManager", typeof(global::SceneManager)), ("IAPManager", typeof(IAPManager))
	};

	public const string Help = "Commands: tap NAME|#N, text NAME|#N VALUE, pick NAME|#N INDEX, toggle NAME|#N, back, wait SECONDS, show, quit";

	/// <summary>Starts the game on a fresh world: persistentDataPath `dataDir`, device language ja|en|zh.</summary>
	public static void Boot(string dataDir, string lang)
	{
		Host.Reset();
		Host.PersistentDataPath = dataDir;
		Host.SystemLanguage = lang == "en" ? SystemLanguage.English : lang == "zh" ? SystemLanguage.ChineseSimplified : SystemLanguage.Japanese;
		if (Sntp == null)
		{
			Sntp = new SntpResponder(TimeSpan.Zero);
		}
		RegisterPrefabs();
		Host.RegisterScene("StartScene", root =>
		{
			Nest(root, "menuDialog", "settingBtn", "creditBtn", "lawBtn", "gpgsBtn", "deleteDataBtn");
			Nest(root, "menuDialog_EN", "settingBtn_EN", "creditBtn_EN", "gpgsBtn_EN", "deleteDataBtn_EN");
			Nest(root, "menuDialog_CN", "settingBtn_CN", "creditBtn_CN", "gpgsBtn_CN", "deleteDataBtn_CN");
			Nest(root, "gpgsDialog", "gpgsSignOutBtn", "gpgsSaveDataBtn", "gpgsAcheivementBtn", "gpgsSignOutBtnTxt", "gpgsSaveDataBtnTxt", "gpgsAcheivementBtnTxt");
			Nest(root, null, "loadingLock");
			// The black curtain over the title; the title controls start transparent and fade in.
			StartScene start = root.GetComponent<StartScene>();
			start.lockButton.image.color = Color.black;
			foreach (Graphic g in new Graphic[] { start.title, start.startText, start.startBtn.image, start.menuBtn.image })
			{
				g.color = new Color(1, 1, 1, 0);
			}
		});
		Host.RegisterScene("SummonScene", root =>
		{
			Nest(root, "summonDialog", "summonBtn", "summonBtnTxt", "summonBtnImage", "summonItemBtn", "summonItemName");
			Nest(root, "SummonResultDialog", "summonResultCharacter", "summonResultText");
			Nest(root, null, "loadingLockBtn", "summonAnimeTexture");
		});
		Host.RegisterScene("OfficeScene", root =>
		{
			Nest(root, "statusDialog", "statusTitle", "status", "skillBtn", "skillBtnTxt");
			Nest(root, null, "loadingLockBtn");
		});
		Host.RegisterScene("BarScene", root =>
		{
			Nest(root, "collectDialog", "demiCollectBtn", "enemyCollectBtn", "itemCollectBtn", "demiCollectBtnTxt", "enemyCollectBtnTxt", "itemCollectBtnTxt");
			Nest(root, null, "loadingLockBtn");
		});
		Host.RegisterScene("ShopScene", root =>
		{
			Nest(root, "confirmCountDialog", "confirmCountItemIcon", "confirmCountItemNameText", "confirmCountTitleText", "confirmCountField",
				"confirmCountText", "priceText", "confirmCountDialogBtn", "confirmCountDialogBtnText");
			Nest(root, null, "loadingLock");
		});
		Host.RegisterScene("DungeonScene", root =>
		{
			Nest(root, "statusDialog", "statusTitle", "status", "skillBtn", "skillBtnTxt");
			Nest(root, "dropItemDialog", "dropItemImage", "dropItemText");
			Nest(root, "dungeonMaterial", "standCharacter", "charaEmit", "emotion_anime", "emotion", "footerBtn1", "footerBtn2", "footerBtn3", "footerBtn4",
				"footerBtn5", "footerBtn1Txt", "footerBtn2Txt", "footerBtn3Txt", "footerBtn4Txt", "footerBtn5Txt");
			DungeonScene dungeon = root.GetComponent<DungeonScene>();
			BattleScene battle = dungeon.battleScene;
			// The battle screen is drawn on its canvas; what is parked on the BattleScene object itself is off screen.
			// The header, the list and the drop panel are the dungeon's own, which the battle takes over.
			Nest(battle.gameObject, "canvas", "footerBtn1", "footerBtn2", "footerBtn3", "footerBtn4", "footerBtn5", "battleMonsterBoss", "battleMonsterCenter",
				"battleMonsterLeft", "battleMonsterRight", "battlePartner", "effectAllObject", "skillCutInImage", "debugBtn");
			Nest(battle.gameObject, null, "skillCutInImage");
			foreach (GameObject blank in new[] { battle.header.gameObject, battle.listDialogComponent.gameObject, battle.dropItemDialog,
				battle.dropItemImage.gameObject, battle.dropItemText.gameObject })
			{
				UnityEngine.Object.Destroy(blank);
			}
			battle.header = dungeon.header;
			battle.listDialogComponent = dungeon.listDialogComponent;
			battle.dropItemDialog = dungeon.dropItemDialog;
			battle.dropItemImage = dungeon.dropItemImage;
			battle.dropItemText = dungeon.dropItemText;
			battle.battlePartner.isPartner = true;
			battle.battlePartner.touchArea.gameObject.SetActive(false);
			foreach (BattleFooter footer in new[] { battle.footerBtn1, battle.footerBtn2, battle.footerBtn3, battle.footerBtn4, battle.footerBtn5 })
			{
				footer.actionSec = 3f;
				footer.btnTxt.transform.SetParent(footer.actionBtn.transform, false);
			}
			foreach (BattleCharacter c in new[] { battle.battleMonsterBoss, battle.battleMonsterCenter, battle.battleMonsterLeft, battle.battleMonsterRight })
			{
				c.monsterName.transform.SetParent(c.touchArea.transform, false);
			}
			battle.gameObject.SetActive(false);
		});
		// A boot is an app launch: the store connection IAPManager keeps in statics starts empty.
		foreach (string store in new[] { "m_StoreController", "m_StoreExtensionProvider" })
		{
			typeof(IAPManager).GetField(store, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		}
		foreach (var (name, type) in managers)
		{
			GameObject go = Host.CreateObject(name, type);
			go.tag = name;
			if (go.GetComponent<GameManager>() is GameManager gm)
			{
				gm.ntpHost = "127.0.0.1";
				gm.ntpPort = Sntp.Port;
			}
		}
		Host.Frame();
		UnityEngine.SceneManagement.SceneManager.LoadScene("StartScene");
		Wait(3f);
	}

	/// <summary>Scene layout: puts the named fields' objects of the scene script under its panel, as in the
	/// scene's hierarchy; with no panel, they start hidden (the loading locks and animations).</summary>
	static void Nest(GameObject root, string panel, params string[] fields)
	{
		Component script = root.GetComponents<MonoBehaviour>()[0];
		GameObject Field(string name)
		{
			object value = script.GetType().GetField(name).GetValue(script);
			return value is Component c ? c.gameObject : (GameObject)value;
		}
		foreach (string field in fields)
		{
			if (panel == null)
			{
				Field(field).SetActive(false);
			}
			else
			{
				Field(field).transform.SetParent(Field(panel).transform, false);
			}
		}
	}

	static void RegisterPrefabs()
	{
		Host.RegisterPrefab("Prefabs/ModalPanel", typeof(ModalDialog), go =>
		{
			ModalDialog modal = go.GetComponent<ModalDialog>();
			((RectTransform)modal.dialogBG.transform).sizeDelta = new Vector2(640, 900);
			((RectTransform)modal.titleText.transform).sizeDelta = new Vector2(600, 80);
		});
		// Each button's label lies on the button, so it hides with it.
		Host.RegisterPrefab("Prefabs/ConfirmDialogView", typeof(ConfirmDialogView), go =>
		{
			ConfirmDialogView v = go.GetComponent<ConfirmDialogView>();
			v.singleBtnText.transform.SetParent(v.singleBtn.transform, false);
			v.leftBtnText.transform.SetParent(v.leftBtn.transform, false);
			v.rightBtnText.transform.SetParent(v.rightBtn.transform, false);
		});
		Host.RegisterPrefab("Prefabs/MessageDialogView", typeof(MessageDialogView));
		Host.RegisterPrefab("Prefabs/RewardDialogView", typeof(RewardDialogView));
		Host.RegisterPrefab("Prefabs/ListDialog", typeof(ListDialog));
		Host.RegisterPrefab("Prefabs/ImageTextButtonListCell", typeof(ImageTextButtonListCell),
			go => ((RectTransform)go.transform).sizeDelta = new Vector2(600, 120));
		Host.RegisterPrefab("Prefabs/MoveDialog", typeof(MoveDialog));
		foreach (string menu in new[] { "Prefabs/MenuDialog", "Prefabs/MenuDialog_China" })
		{
			// The lock starts hidden; `dialog` is no part of the prefab (Header hands the menu its modal).
			Host.RegisterPrefab(menu, typeof(MenuDialog), go =>
			{
				MenuDialog m = go.GetComponent<MenuDialog>();
				m.loadingLock.gameObject.SetActive(false);
				m.dialog.gameObject.SetActive(false);
			});
		}
		foreach (string suffix in new[] { "", "_CN", "_EN" })
		{
			Host.RegisterPrefab("Prefabs/GameSettingDialog" + suffix, typeof(SettingDialog), go =>
			{
				SettingDialog setting = go.GetComponent<SettingDialog>();
				setting.lockButton.gameObject.SetActive(false);
				setting.languageSettingDropDown.options = new[] { "日本語", "English", "中文" }.Select(t => new Dropdown.OptionData(t)).ToList();
				setting.displayQualitySettingDropDown.options = QualitySettings.names.Select(t => new Dropdown.OptionData(t)).ToList();
			});
			Host.RegisterPrefab("Prefabs/HelpDialog" + suffix, typeof(Image));
		}
		Host.RegisterPrefab("Prefabs/lockBtn", typeof(Button));
		Host.RegisterPrefab("Prefabs/FullScreenImage", typeof(Image));
		Host.RegisterPrefab("Prefabs/PopupText", typeof(PopupDamageText));
		foreach (string effect in effects)
		{
			Host.RegisterPrefab("KY_effects/QuestandRPGFX/prefab/" + effect, typeof(ParticleSystemListener),
				go => go.GetComponent<ParticleSystemListener>().animeTime = 0.5f);
		}
	}

	/// <summary>Runs frames for `seconds` of simulated time, then, as a player waits out the loading
	/// indicator, more frames while it shows (the time server's answer comes in real time), and a second
	/// more once it is gone, so that what the answer opens (a dialog's animation) plays before the screen is shown.</summary>
	public static void Wait(float seconds)
	{
		Frames(seconds);
		int waited = 0;
		for (; waited < 400 && Host.ActivityIndicator; waited++)
		{
			Host.Frame();
			Thread.Sleep(10);
		}
		if (waited > 0 && !Host.ActivityIndicator)
		{
			Frames(1f);
		}
	}

	static void Frames(float seconds)
	{
		for (int n = (int)Math.Ceiling(seconds * 60 - 0.001); n > 0; n--)
		{
			Host.Frame();
			Thread.Sleep(1);
		}
	}

	// ---- the screen ----

	static bool Hidden(GameObject go)
	{
		if (!go.activeInHierarchy)
		{
			return true;
		}
		for (Transform c = go.transform, t = c.parent; t != null; c = t, t = t.parent)
		{
			GameObject p = t.gameObject;
			if (p.GetComponent<PrefabManager>() != null || (p.name == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name && p.transform.parent == null)
				|| (p.GetComponent<BattleScene>() is BattleScene battle && c.gameObject != battle.canvas))
			{
				return true;
			}
		}
		return false;
	}

	static IEnumerable<GameObject> Tree(GameObject go)
	{
		yield return go;
		for (int i = 0; i < go.transform.childCount; i++)
		{
			foreach (GameObject c in Tree(go.transform.GetChild(i).gameObject))
			{
				yield return c;
			}
		}
	}

	static List<GameObject> Visible(IEnumerable<GameObject> roots)
	{
		return roots.SelectMany(Tree).Where(g => !Hidden(g)).ToList();
	}

	static List<ModalDialog> Dialogs()
	{
		GameManager gm = GameManager.Instance;
		return gm == null ? new List<ModalDialog>() : gm.modalDialogList.Where(d => d != null && d.gameObject.activeInHierarchy).ToList();
	}

	/// <summary>The controls one can tap now, in screen order: the topmost dialog's own while one is open.
	/// A button the scripts dim or grey (image not opaque white) is locked, so it is not listed; so is a battle
	/// button while its waiting mask covers it.</summary>
	public static List<Selectable> Controls()
	{
		List<ModalDialog> dialogs = Dialogs();
		IEnumerable<GameObject> scope = dialogs.Count > 0 ? new[] { dialogs[dialogs.Count - 1].gameObject } : Host.Roots;
		return Visible(scope).Select(g => g.GetComponent<Selectable>())
			.Where(s => s != null && Host.Clickable(s) && (s.image == null || s.image.color.r >= 1 && s.image.color.g >= 1 && s.image.color.b >= 1 && s.image.color.a >= 1)
				&& !(s.transform.parent != null && s.transform.parent.GetComponent<BattleFooter>() is BattleFooter f && f.btnMask.gameObject.activeSelf)).ToList();
	}

	static string Label(Selectable s, List<GameObject> visible)
	{
		ImageTextButtonListCell cell = s.transform.parent == null ? null : s.transform.parent.GetComponent<ImageTextButtonListCell>();
		string label = cell != null ? string.Join(" ", new[] { cell.title.text, cell.detail2.text }.Where(t => !string.IsNullOrEmpty(t))) : null;
		if (cell != null && s.colors.normalColor.a > 0)
		{
			label += " [greyed]"; // the cell's disabled look
		}
		if (cell == null)
		{
			Text own = visible.Select(g => g.GetComponent<Text>())
				.FirstOrDefault(t => t != null && (t.gameObject.name == s.gameObject.name + "Txt" || t.gameObject.name == s.gameObject.name + "Text"));
			own = own ?? s.GetComponentInChildren<Text>();
			label = own != null ? own.text : null;
		}
		if (s is Toggle toggle)
		{
			label = toggle.isOn ? "on" : "off";
		}
		else if (s is Dropdown drop && drop.value < drop.options.Count)
		{
			label = drop.options[drop.value].text;
		}
		return string.IsNullOrEmpty(label) ? s.gameObject.name : s.gameObject.name + " (" + label.Replace("\n", " ") + ")";
	}

	static IEnumerable<string> Texts(IEnumerable<GameObject> objects)
	{
		return objects.Select(g => g.GetComponent<Text>()).Where(t => t != null && !string.IsNullOrEmpty(t.text))
			.Select(t => t.gameObject.name + ": " + t.text.Replace("\n", " / "));
	}

	/// <summary>The screen: the scene, each open dialog with its title and texts, the visible texts, the buttons.</summary>
	public static string Screen()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("== " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " ==");
		List<ModalDialog> dialogs = Dialogs();
		List<GameObject> visible = Visible(Host.Roots);
		HashSet<GameObject> inDialogs = new HashSet<GameObject>();
		foreach (ModalDialog d in dialogs)
		{
			List<GameObject> content = Visible(new[] { d.gameObject });
			inDialogs.UnionWith(content);
			sb.AppendLine("[Dialog] " + (d.titleText != null ? d.titleText.text : ""));
			foreach (string t in Texts(content.Where(g => d.titleText == null || g != d.titleText.gameObject)))
			{
				sb.AppendLine("  " + t);
			}
		}
		foreach (string t in Texts(visible.Where(g => !inDialogs.Contains(g))))
		{
			sb.AppendLine(t);
		}
		// An emotion icon shown by an Animator (its "emotion" value; 0 shows none).
		foreach (Animator a in visible.Select(g => g.GetComponent<Animator>()).Where(a => a != null && a.GetInteger("emotion") != 0))
		{
			sb.AppendLine(a.gameObject.name + ": emotion " + a.GetInteger("emotion"));
		}
		List<Selectable> controls = Controls();
		sb.AppendLine("Buttons:");
		for (int i = 0; i < controls.Count; i++)
		{
			sb.AppendLine("  #" + (i + 1) + " " + Label(controls[i], visible));
		}
		foreach (string e in Host.Errors)
		{
			sb.AppendLine("ERROR: " + e);
		}
		return sb.ToString();
	}

	static Selectable Find(string target)
	{
		List<Selectable> controls = Controls();
		if (target.StartsWith("#") && int.TryParse(target.Substring(1), out int n))
		{
			return n >= 1 && n <= controls.Count ? controls[n - 1] : null;
		}
		return controls.FirstOrDefault(s => s.gameObject.name == target);
	}

	/// <summary>Runs one command line and returns what the player sees after it (null for quit).</summary>
	public static string Command(string line)
	{
		string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return Screen();
		}
		Selectable target = words.Length > 1 ? Find(words[1]) : null;
		switch (words[0])
		{
			case "quit":
				return null;
			case "show":
				return Screen();
			case "wait":
				Wait(words.Length > 1 && float.TryParse(words[1], System.Globalization.NumberStyles.Float,
					System.Globalization.CultureInfo.InvariantCulture, out float s) ? s : 1f);
				return Screen();
			case "back":
				Host.Back();
				break;
			case "tap":
			case "toggle":
				if (target == null)
				{
					return "No such button: " + line + "\n" + Screen();
				}
				Host.Tap(target.gameObject);
				break;
			case "text":
				InputField field = target as InputField;
				if (field == null)
				{
					return "No such field: " + line + "\n" + Screen();
				}
				field.text = words.Length > 2 ? words[2] : "";
				break;
			case "pick":
				Dropdown drop = target as Dropdown;
				if (drop == null || words.Length < 3 || !int.TryParse(words[2], out int index))
				{
					return "No such list: " + line + "\n" + Screen();
				}
				drop.value = index;
				break;
			default:
				return Help + "\n" + Screen();
		}
		Wait(2f);
		return Screen();
	}
}
