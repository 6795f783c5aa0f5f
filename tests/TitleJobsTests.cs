/*
 * Checks the title scene. It covers continuing saved slots, the menu for each language, settings
 * that survive a restart, the credit and legal dialogs, slot deletion, and frame-level fades and
 * tap effects. Setups write a slot into a fresh data folder through PlayedSlot. Booting again on
 * that folder stands in for a restart, so the checks see only what was persisted. Title looks
 * StartScene up again on every use, because a language switch replaces the scene instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TitleJobsTests
{
	/// <summary>
	/// Never cached: after a language change the old instance is gone, as the NotSame check in the
	/// language test shows.
	/// </summary>
	static StartScene Title { get { return Object.FindObjectOfType<StartScene>(); } }

	/// <summary>Boots on a new folder, starts a new game on `slot` and gives it a partner; returns it.</summary>
	static CharacterModel PlayedSlot(string dir, int slot = 1)
	{
		Play.StartSlot(dir, "ja", slot);
		// Summoning with item table 1 adds one member. The tests that reboot find this partner, so
		// these calls alone reach the save folder.
		CharacterModel partner = GameManager.Instance.summon(new ItemTable(1));
		GameManager.Instance.setPartner(partner);
		return partner;
	}

	[Fact]
	public void ASlotSavedInADungeonContinuesThereWithItsPartner()
	{
		string dir = Play.NewDataDir();
		CharacterModel partner = PlayedSlot(dir);
		GameManager.Instance.setDungeonData(new DungeonDataModel(1));

		Play.Boot("ja", dir);
		string screen = Play.Do("tap startBtn");
		Assert.Contains("title: " + partner.getName(), screen);
		// Partner level 1 and one summoned member, as written by PlayedSlot.
		Assert.Contains("Lv  1 /    召喚数  1体", screen);
		screen = Play.TapLabel("Save Data1");
		Assert.Contains("== DungeonScene ==", screen);
		Assert.Equal(1, Play.Data.dungeon.dungeonId);
		// Same, not just equal: the dungeon's partner is the very member object the game loaded.
		Assert.Same(GameManager.Instance.loadMember(partner.id), Play.Data.dungeon.partner);
	}

	[Theory]
	[InlineData("ja", "settingBtn", true)]
	[InlineData("en", "settingBtn_EN", false)]
	[InlineData("zh", "settingBtn_CN", false)]
	public void TheMenuIsThatOfTheLanguageAndOnlyJapaneseHasTheLegalNotice(string lang, string setting, bool law)
	{
		Play.Boot(lang);
		string screen = Play.Do("tap menuBtn");
		// Carriage returns are stripped so "\n" matches on any line ending. The surrounding space
		// and newline match the whole name, so "settingBtn" does not match "settingBtn_EN".
		Assert.Contains(" " + setting + "\n", screen.Replace("\r", ""));
		Assert.Equal(law, screen.Contains("lawBtn"));
		Assert.Contains("deleteDataBtn", screen);
		Assert.Contains("gpgsBtn", screen);
	}

	[Fact]
	public void TheSoundToggleTurnsSoundOffAndOnAndIsRemembered()
	{
		string dir = Play.NewDataDir();
		Play.Boot("ja", dir);
		Play.Do("tap menuBtn");
		Assert.Contains("soundSettingToggle (on)", Play.Do("tap settingBtn"));
		Assert.Contains("soundSettingToggle (off)", Play.Do("toggle soundSettingToggle"));
		Assert.Equal(0f, AudioListener.volume);

		Play.Boot("ja", dir);
		Assert.Equal(0f, AudioListener.volume);
		Play.Do("tap menuBtn");
		Assert.Contains("soundSettingToggle (off)", Play.Do("tap settingBtn"));
		Play.Do("toggle soundSettingToggle");
		Assert.Equal(1f, AudioListener.volume);
	}

	[Fact]
	public void TheLanguageSwitchesAtOnceWithItsDataAndIsRemembered()
	{
		string dir = Play.NewDataDir();
		string name = PlayedSlot(dir).getName();
		Play.Boot("ja", dir);
		StartScene before = Title;
		Play.Do("tap menuBtn");
		Play.Do("tap settingBtn");
		// Option 1 is English, as the dropdown label checked after the next boot shows. It applies
		// without a confirmation dialog by recreating the scene.
		string screen = Play.Do("pick languageSettingDropDown 1");
		Assert.DoesNotContain("[Dialog]", screen);
		Assert.NotSame(before, Title);
		Play.Do("wait 1");
		Assert.Contains("settingBtn_EN", Play.Do("tap menuBtn"));
		// The lock button is hidden again once the switch completes, so input is accepted.
		Assert.False(Title.lockButton.gameObject.activeSelf);
		Play.Do("tap closeBtn");
		screen = Play.Do("tap startBtn");
		Assert.Contains("Summoned  1", screen);
		Assert.DoesNotContain(name, screen);
		// Loading slot 1 gives the partner's name in English, which differs from the Japanese name
		// checked above.
		GameManager.Instance.loadGameData(1);
		Assert.Contains("title: " + GameManager.Instance.loadPartner().getName(), screen);

		Play.Boot("ja", dir);
		Play.Do("tap menuBtn");
		Assert.Contains("languageSettingDropDown (English)", Play.Do("tap settingBtn_EN"));
		// Option 0 goes back to Japanese; the legal notice button returning confirms it.
		Play.Do("pick languageSettingDropDown 0");
		Play.Do("wait 1");
		Assert.Contains("lawBtn", Play.Do("tap menuBtn"));
	}

	[Fact]
	public void DisplayQualityAppliesAndIsRemembered()
	{
		string dir = Play.NewDataDir();
		Play.Boot("ja", dir);
		Play.Do("tap menuBtn");
		Play.Do("tap settingBtn");
		Assert.Contains("displayQualitySettingDropDown (Very High)", Play.Do("pick displayQualitySettingDropDown 4"));
		Assert.Equal(4, QualitySettings.GetQualityLevel());

		Play.Boot("ja", dir);
		Assert.Equal(4, QualitySettings.GetQualityLevel());
	}

	[Fact]
	public void CreditsAndLegalNoticeOpenWithTheirTitleAndCloseByButtonOrBack()
	{
		Play.Boot();
		Play.Do("tap menuBtn");
		// Each tuple pairs a menu button with its dialog title and the panel expected as the
		// content of the topmost modal. Both are closed once by button and once by back.
		foreach (var (button, title, panel) in new[] { ("creditBtn", "Game Credit", Title.creditDialog), ("lawBtn", "特定商取引法に基づく表記", Title.lawDialog) })
		{
			foreach (string close in new[] { "tap closeBtn", "back" })
			{
				Assert.Contains("[Dialog] " + title, Play.Do("tap " + button));
				Assert.Same(panel, GameManager.Instance.modalDialogList.Last().mainContentsPanel);
				string screen = Play.Do(close);
				Assert.DoesNotContain(title, screen);
				Assert.Contains("deleteDataBtn", screen);
			}
		}

		// Back held down over many frames closes only the topmost dialog.
		Play.Do("tap creditBtn");
		// Thirty back presses over thirty frames close only the credit dialog; the menu with
		// deleteDataBtn stays open.
		for (int i = 0; i < 30; i++)
		{
			Host.Back();
			Host.Frame();
		}
		Assert.Contains("deleteDataBtn", Play.Do("wait 1"));
	}

	[Fact]
	public void DeletingASlotAsksThenEmptiesItAndOnlySlotsWithAPartnerCanBeChosen()
	{
		string dir = Play.NewDataDir();
		CharacterModel partner = PlayedSlot(dir);
		Play.StartSlot(dir, "ja", 2);   // a slot saved without a partner
		Play.Boot("ja", dir);
		Play.Do("tap menuBtn");
		Play.Do("tap deleteDataBtn");
		Play.TapLabel("Save Data2");
		// Tapping the slot without a partner opens no confirmation, so the modal count stays at 2
		// and slot 2's data remains.
		Assert.Equal(2, GameManager.Instance.modalDialogList.Count);
		Assert.NotNull(GameManager.Instance.loadGameData(2));

		string screen = Play.TapLabel(partner.getName());
		Assert.Contains("Save Data1を削除します。", screen);
		screen = Play.Do("tap singleBtn");
		Assert.Contains("messageText: Save Data1を削除しました。", screen);
		Assert.Null(GameManager.Instance.loadGameData(1));
		Play.Do("tap closeBtn");
		Play.Do("tap closeBtn");
		screen = Play.Do("tap startBtn");
		Assert.DoesNotContain(partner.getName(), screen);
		// The deleted slot starts a new game at the summon gate with no partner.
		Assert.Contains("== SummonScene ==", Play.TapLabel("Save Data1"));
		Assert.Equal(0, Play.Data.partnerId);
	}

	[Fact]
	public void TheCurtainClearsTheTitleFadesInWithMusicAndTapsShowTheEffect()
	{
		Play.Boot();
		StartScene title = Title;
		Assert.False(title.lockButton.gameObject.activeSelf);
		// Alpha at 1 or above means the title, start text and menu button have fully faded in.
		Assert.True(title.title.color.a >= 1f && title.startText.color.a >= 1f && title.menuBtn.image.color.a >= 1f);
		Assert.Equal("sound/pocketSound/shinekind", SoundManager.Instance.bgm.clip.name);
		Assert.True(SoundManager.Instance.bgm.isPlaying);
		Assert.False(title.touchEffect.isPlaying);
		Host.Tap();
		Host.Frame();
		Assert.True(title.touchEffect.isPlaying);
		Assert.Equal(5f, title.touchEffect.transform.position.z);
	}

	[Fact]
	public void ASceneTransferFadesOutAndInThenLoadsTheSceneWithItsMusic()
	{
		Play.Boot();
		Play.Do("tap startBtn");
		Host.Tap(Player.Controls().First().gameObject);
		List<float> alphas = new List<float>();
		// Alpha is recorded from the frame the music fade-out begins until the scene changes, for
		// at most 150 frames.
		for (int i = 0; i < 150 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "StartScene"; i++)
		{
			Host.Frame();
			if (SoundManager.Instance.fadeout || alphas.Count > 0)
			{
				alphas.Add(GUI.color.a);
			}
		}
		Play.NoErrors();
		Assert.Equal("SummonScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		// The peak must exceed 0.95 and the last value must be below 0.05, with more than 20
		// frames on each side of the peak, so both the fade-out and the fade-in happen gradually.
		int top = alphas.IndexOf(alphas.Max());
		Assert.True(alphas[top] > 0.95f && alphas.Last() < 0.05f, string.Join(" ", alphas));
		Assert.True(top > 20 && alphas.Count - top > 20, top + " " + alphas.Count);
		Assert.True(SoundManager.Instance.fadeout == false);
		Assert.Equal("sound/pocketSound/farming", SoundManager.Instance.bgm.clip.name);
	}
}
