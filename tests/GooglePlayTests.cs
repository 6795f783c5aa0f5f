/*
 * Tests the title menu's Google Play dialog and the village's achievement reports through the
 * PlayGamesPlatform API. Slot saves games on a data directory, Gpgs boots on it and opens the
 * dialog, and Console feeds the saved-game picker its choice through standard input. Console also
 * captures what the picker prints and returns it before the screen text. Backups are written as
 * one .dat file with a .txt description in a savedgames folder under the data directory.
 */
using System;
using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

/// <summary>The title's Google Play dialog (sign-in, sign-out, cloud backup and restore, achievements) and
/// the achievement reports of the village, through the Google Play stand-in.</summary>
public class GooglePlayTests
{
	static bool SignedIn { get { return PlayGamesPlatform.Instance.IsAuthenticated(); } }

	static bool Unlocked(string id) { return PlayGamesPlatform.Instance.GetAchievement(id).IsUnlocked; }

	/// <summary>A new game on slot `n` with a partner and `setUp` saved; returns the partner's id.</summary>
	static int Slot(string dir, int n, Action setUp = null)
	{
		Play.StartSlot(dir, "en", n);
		GameManager.Instance.setPartner(GameManager.Instance.summon(new ItemTable(n)));
		setUp?.Invoke();
		GameManager.Instance.saveGameData();
		return Play.Data.partnerId;
	}

	/// <summary>A fresh start on `dir`, then the title menu's Google Play button.</summary>
	static string Gpgs(string dir)
	{
		Play.Boot("en", dir);
		Play.Do("tap menuBtn");
		return Play.Do("tap gpgsBtn_EN");
	}

	/// <summary>Runs `command` with `input` on standard input (the saved-game picker's choice); returns what
	/// the stand-in printed, then the screen.</summary>
	static string Console(string command, string input = "")
	{
		// The original console reader and writer are put back in finally, so a failed assertion in
		// Play.Do does not leave later output redirected.
		TextReader stdin = System.Console.In;
		TextWriter stdout = System.Console.Out;
		StringWriter printed = new StringWriter();
		System.Console.SetIn(new StringReader(input));
		System.Console.SetOut(printed);
		try
		{
			string screen = Play.Do(command);
			return printed + screen;
		}
		finally
		{
			System.Console.SetIn(stdin);
			System.Console.SetOut(stdout);
		}
	}

	/// <summary>
	/// Single fails unless the savedgames folder holds exactly one .dat file.
	/// </summary>
	static string SaveFile(string dir) { return Directory.GetFiles(Path.Combine(dir, "savedgames"), "*.dat").Single(); }

	[Fact]
	public void AStartSignsInSilentlyAndTheButtonOpensTheDialog()
	{
		string screen = Gpgs(Play.NewDataDir());
		Assert.True(SignedIn);
		Assert.Contains("[Dialog] Google Play", screen);
		Assert.Contains("gpgsSaveDataBtn (Google Play Saved Games)", screen);
	}

	[Fact]
	public void SignOutIsRememberedSoTheNextStartStaysOutUntilTheButtonSignsIn()
	{
		string dir = Play.NewDataDir();
		Gpgs(dir);
		string screen = Play.Do("tap gpgsSignOutBtn");
		Assert.False(SignedIn);
		Assert.DoesNotContain("[Dialog] Google Play", screen);
		Assert.Contains("deleteDataBtn_EN", screen);

		Play.Boot("en", dir);
		Assert.False(SignedIn);
		Play.Do("tap menuBtn");
		Assert.Contains("[Dialog] Google Play", Play.Do("tap gpgsBtn_EN"));
		Assert.True(SignedIn);
		Play.Boot("en", dir);
		Assert.True(SignedIn);
	}

	[Fact]
	public void CloudBackupWritesAllThreeSlotsWithADatedDescription()
	{
		string dir = Play.NewDataDir();
		int partner1 = Slot(dir, 1), partner2 = Slot(dir, 2);
		Gpgs(dir);
		// Input "0" picks the entry that the picker lists as "0: (new save)".
		string screen = Console("tap gpgsSaveDataBtn", "0\n");
		Assert.Contains("0: (new save)", screen);
		Assert.Contains("messageText: The current game data / has been saved.", screen);

		SaveGameDataModel saved = GameManager.Instance.toObject<SaveGameDataModel>(File.ReadAllBytes(SaveFile(dir)));
		Assert.Equal(new[] { partner1, partner2 }, new[] { saved.data1.partnerId, saved.data2.partnerId });
		// Slot 3 was never started, so the backup has nothing for it.
		Assert.Null(saved.data3);
		string description = File.ReadAllText(Path.ChangeExtension(SaveFile(dir), ".txt"));
		Assert.StartsWith("Saved Data : ", description);
		// The description is "Saved Data : " (13 characters) followed by a date. The date must
		// fall within the last five minutes.
		Assert.InRange(DateTime.Parse(description.Substring(13)), DateTime.Now.AddMinutes(-5), DateTime.Now);
	}

	[Fact]
	public void CloudRestoreAsksThenReadsTheBackupIntoAllThreeSlots()
	{
		string dir = Play.NewDataDir();
		int partner1 = Slot(dir, 1);
		Slot(dir, 2);
		Gpgs(dir);
		Console("tap gpgsSaveDataBtn", "0\n");
		Play.Do("tap closeBtn");
		// Slot 1 is deleted and slot 3 is created, so a correct restore must overwrite both. It
		// brings back the first partner and leaves slot 3 null, as in the backup.
		GameManager.Instance.deleteGameData(1);
		GameManager.Instance.initGameData(3);

		string description = File.ReadAllText(Path.ChangeExtension(SaveFile(dir), ".txt"));
		// Input "1" picks the existing backup, which is listed with its description text.
		string screen = Console("tap gpgsSaveDataBtn", "1\n");
		Assert.Contains("1: " + description + "\n", screen);
		Assert.Contains("messageText: " + description + " Load the game data? / Current game data will disappear.", screen);
		screen = Play.Do("tap singleBtn");
		Assert.Contains("[Dialog] Google Play", screen);
		Assert.Equal(partner1, GameManager.Instance.loadGameData(1).partnerId);
		Assert.True(GameManager.Instance.loadGameData(2).partnerId > 0);
		Assert.Null(GameManager.Instance.loadGameData(3));
	}

	[Fact]
	public void AchievementsOpenWhenSignedInAndALostSessionClearsTheFlagsAndClosesTheDialog()
	{
		Gpgs(Play.NewDataDir());
		string screen = Console("tap gpgsAcheivementBtn");
		Assert.Contains("[Achievements]", screen);
		Assert.Contains("[Dialog] Google Play", screen);

		// Signs out behind the game's back. The next achievements tap must notice the lost
		// session, close the dialog and clear the sign-in flag.
		PlayGamesPlatform.Instance.SignOut();
		screen = Console("tap gpgsAcheivementBtn");
		Assert.DoesNotContain("[Achievements]", screen);
		Assert.DoesNotContain("[Dialog] Google Play", screen);
		Assert.True(GameManager.Instance.GPGSSignOutFlag());
		Assert.Equal(0, PlayerPrefs.GetInt("GPGSSignInFlag"));
	}

	[Fact]
	public void LevelCapCollectionsAndTheClosingTipsReportTheirAchievements()
	{
		string dir = Play.NewDataDir();
		Slot(dir, 1, () =>
		{
			// Fills in every character, killed monster and item from the database tables, and adds
			// a max-level partner. By the time the slot has started again, the level-cap
			// achievement is unlocked.
			foreach (DataRow row in SQLiteManager.Instance.getDataTable("character").Rows)
			{
				GameManager.Instance.setMember(new CharacterModel((int)row["id"]));
			}
			foreach (DataRow row in SQLiteManager.Instance.getDataTable("monster").Rows)
			{
				GameManager.Instance.setKilledMonster((int)row["id"]);
			}
			foreach (DataRow row in SQLiteManager.Instance.getDataTable("item").Rows)
			{
				GameManager.Instance.addItem((int)row["id"], 1);
			}
			GameManager.Instance.loadPartner().level = Common.MAX_LEVEL;
			Play.Data.isVisitedBar = true;
		});
		Play.StartSlot(dir, "en");
		Assert.True(Unlocked("YOUR_ACHIEVEMENT_ID"));

		Play.Do("tap footerBtn5");
		Play.Do("tap barBtn");
		Play.Do("tap footerBtn4");
		foreach (string codex in new[] { "demiCollectBtn", "enemyCollectBtn", "itemCollectBtn" })
		{
			Play.Do("tap " + codex);
			Play.Do("tap closeBtn");
		}
		Play.Do("tap closeBtn");
		Play.Do("tap footerBtn3");
		// Taps the character up to six times, 3 s apart, until the bar talk ends and menuBtn is
		// back on screen.
		for (int i = 0; i < 6 && !Play.Do("wait 3").Contains("menuBtn"); i++)
		{
			Play.Do("tap CharacterButton");
		}

		Play.Do("tap menuBtn");
		Play.Do("tap titleBtn");
		Play.Do("tap singleBtn");
		Play.Do("wait 3");
		Play.Do("tap menuBtn");
		Play.Do("tap gpgsBtn_EN");
		string screen = Console("tap gpgsAcheivementBtn");
		// The achievement list must show each of the five ids unlocked after the codices, the talk
		// and the return to the title.
		foreach (string id in new[] { "", "_DEMI_COLLECTION", "_MONSTER_COLLECTION", "_ITEM_COLLECTION", "_MAIN_BOSS" })
		{
			Assert.Contains("YOUR_ACHIEVEMENT_ID" + id + ": unlocked", screen);
		}
	}

	[Fact]
	public void TheLevelCapReportsOnlyWhenSignedIn()
	{
		Play.StartSlot(null, "en");
		PlayGamesPlatform.Instance.SignOut();
		// Reaching the cap while signed out reports nothing, even after signing in again and
		// running a frame. A second character that reaches MAX_LEVEL while signed in does unlock
		// it.
		new CharacterModel(1).addExp(long.MaxValue / 2);
		PlayGamesPlatform.Instance.Authenticate(success => { });
		Host.Frame();
		Assert.False(Unlocked("YOUR_ACHIEVEMENT_ID"));

		CharacterModel chara = new CharacterModel(1);
		chara.addExp(long.MaxValue / 2);
		Assert.Equal(Common.MAX_LEVEL, chara.level);
		Assert.True(Unlocked("YOUR_ACHIEVEMENT_ID"));
	}

	[Fact]
	public void AClosedPickerChangesNothingAndBadBytesGiveTheLoadFailedMessage()
	{
		string dir = Play.NewDataDir();
		int partner = Slot(dir, 1);
		Gpgs(dir);
		// An empty choice closes the picker. The screen goes back to the dialog, and no savedgames
		// folder is created.
		string screen = Console("tap gpgsSaveDataBtn", "\n");
		Assert.Contains("#1 gpgsSignOutBtn", screen);
		Assert.False(Directory.Exists(Path.Combine(dir, "savedgames")));

		Directory.CreateDirectory(Path.Combine(dir, "savedgames"));
		// Three bytes cannot be read as a save, so the load shows the failure message and slot 1
		// keeps its partner.
		File.WriteAllBytes(Path.Combine(dir, "savedgames", "broken.dat"), new byte[] { 1, 2, 3 });
		Console("tap gpgsSaveDataBtn", "1\n");
		screen = Play.Do("tap singleBtn");
		Assert.Contains("messageText: Failed to load / the game data.", screen);
		Assert.Equal(partner, GameManager.Instance.loadGameData(1).partnerId);
	}
}
