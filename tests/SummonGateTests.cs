/*
 * Drives the summon gate through the scripted player: each test starts a slot, seeds or changes
 * game data through GameManager, then sends tap and wait commands and checks both the rendered
 * screen text and the saved data. Gate seeds members and a partner before it reloads SummonScene,
 * so the scene builds its state from that data. Summon walks the footer button, the book list and
 * the summon button. Buttons reads a screen dump to check which controls can be tapped. Tests that
 * touch the shared network clock either reset its offset in a finally block or replace the clock
 * outright.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The summon gate (SummonScene): tutorial and summoning, healing seal, video reward, partner change, move.</summary>
public class SummonGateTests
{
	static GameManager Gm { get { return GameManager.Instance; } }

	/// <summary>The names of the buttons one can tap on `screen`.</summary>
	static string[] Buttons(string screen)
	{
		// Takes the text from the first "Buttons:" marker and skips that header line. It keeps
		// only lines whose trimmed text starts with "#" and returns the second space-separated
		// word of each, in screen order. For example, "  #2 footerBtn3" yields "footerBtn3". A
		// screen without the marker makes IndexOf return -1, and Substring then throws.
		return screen.Substring(screen.IndexOf("Buttons:")).Split('\n').Skip(1)
			.Where(l => l.TrimStart().StartsWith("#")).Select(l => l.Trim().Split(' ')[1]).ToArray();
	}

	static string Gate(params int[] members) { return Gate("ja", members); }

	/// <summary>A new game on slot 1 in `lang` whose members are the given characters, the first the partner, back at the gate.</summary>
	static string Gate(string lang, params int[] members)
	{
		Play.StartSlot(lang: lang);
		// Members are added before the partner is chosen, because the partner is looked up among
		// the loaded members.
		foreach (int id in members)
		{
			Gm.setMember(new CharacterModel(id));
		}
		// The first id becomes the partner. An empty argument list throws here.
		Gm.setPartner(Gm.loadMember(members[0]));
		// Reloading the scene makes it read the members and partner seeded above; the wait lets
		// the load finish before the screen is captured.
		UnityEngine.SceneManagement.SceneManager.LoadScene("SummonScene");
		return Play.Do("wait 3");
	}

	static string Summon(string book)
	{
		Play.Do("tap footerBtn3");
		Play.Do("tap summonItemBtn");
		Play.TapLabel(book);
		Play.Do("tap summonBtn");
		// The wait gives the summon result time to reach the screen that is returned.
		return Play.Do("wait 5");
	}

	[Fact]
	public void TutorialLocksAllButSummonAndTheFirstSummonBecomesThePartner()
	{
		Play.StartSlot();
		string[] lines = { "教会から派遣された召喚師", "ゲート管理をしているエイン", "事件が急増", "魔物の主を討伐", "パートナーとなる神霊", "3種類の召喚書を用意" };
		// The first line appears on its own after the wait; each later line needs a tap on the
		// character. While a line is showing, only the character button is enabled.
		for (int i = 0; i < lines.Length; i++)
		{
			if (i > 0)
			{
				Play.Do("tap CharacterButton");
			}
			string screen = Play.Do("wait 3");
			Assert.Contains(lines[i], screen);
			Assert.Equal(new[] { "CharacterButton" }, Buttons(screen));
		}
		Assert.Equal(new[] { "CharacterButton", "footerBtn3" }, Buttons(Play.Do("tap CharacterButton")));
		foreach (string locked in new[] { "footerBtn1", "footerBtn2", "footerBtn4", "footerBtn5" })
		{
			// Locked buttons are tapped directly through their GameObjects. An empty modal list
			// proves the tap opened nothing.
			Host.Tap(GameObject.Find(locked));
			Play.Do("wait 1");
			Assert.Empty(Gm.modalDialogList);
		}
		Assert.Equal(new[] { "summonItemBtn", "closeBtn" }, Buttons(Play.Do("tap footerBtn3")));
		Play.Do("tap summonItemBtn");
		Play.TapLabel("天界の召喚書");
		Play.Do("tap summonBtn");
		string result = Play.Do("wait 5");
		// Single fails unless the summon created exactly one member.
		CharacterModel partner = Play.Data.memberDict.Values.Single();
		Assert.Contains("summonResultText: " + partner.getName() + "が召喚されました。", result);
		Assert.Contains(partner.getTable().messageSummon.Substring(0, 5), result);
		Assert.Equal(partner.id, Play.Data.partnerId);
		Assert.Equal(0, Play.Data.itemDict[1].haveCount);
		Play.Do("tap closeBtn");
		Assert.Contains("す、すごいです召喚師さん", Play.Do("tap closeBtn"));
		Play.Do("wait 3");
		Play.Do("tap CharacterButton");
		Play.Do("wait 3");
		string after = Play.Do("tap CharacterButton");
		Assert.Equal(new[] { "CharacterButton", "menuBtn", "footerBtn1", "footerBtn2", "footerBtn3", "footerBtn4", "footerBtn5" }, Buttons(after));
		Assert.Contains("demiName: " + partner.getName(), after);
	}

	[Fact]
	public void SummoningAHeldCharacterLevelsHerUpAndTheUnnamedBookIsNotUsedUp()
	{
		Gate(5, 1, 2);
		string screen = Summon("天界の召喚書");
		// Either held member can be drawn, so the test picks whichever name appears on the result
		// screen. Because she is already held, the member count stays at 3 and only her level and
		// affection rise.
		CharacterModel again = Gm.loadMember(screen.Contains(Gm.loadMember(1).getName()) ? 1 : 2);
		Assert.Contains("summonResultText: " + again.getName() + "が召喚されて / レベルアップしました！ / 親愛度が10上昇しました。", screen);
		Assert.Equal(3, Play.Data.memberDict.Count);
		Assert.Equal(2, again.level);
		Assert.Equal(10, again.love);
		Assert.Equal(0, Play.Data.itemDict[1].haveCount);
		Play.Do("tap closeBtn");
		Play.Do("tap closeBtn");

		// After the gift of one item 24, that count stays at 1 through a summon with this book.
		Gm.addItem(24, 1);
		Summon("禁断の魔導書");
		Assert.Equal(1, Play.Data.itemDict[24].haveCount);
	}

	[Fact]
	public void HealingSealRestsAnInjuredMemberByNetworkTimeAndHealsHerWhenDone()
	{
		Gate(1, 5);
		CharacterModel hurt = Gm.loadMember(5);
		// Injury, lost HP and tiredness give the seal something to restore, so the final checks
		// can see it healed.
		hurt.setInjury(true);
		hurt.addHp(-30);
		hurt.addTired(70);
		string screen = Play.Do("tap footerBtn1");
		Assert.Contains("【治療封印】", screen);
		Assert.Contains("負傷中", screen);
		// Only the text before the header's demiName is searched, so the partner's name in the
		// header does not count as a list entry.
		Assert.DoesNotContain(Gm.loadMember(1).getName(), screen.Substring(0, screen.IndexOf("demiName")));

		Assert.Contains("所要時間  00:02:00", Play.TapLabel(hurt.getName()));
		Play.Do("tap singleBtn");
		Assert.True(hurt.isRestTrip);
		// Two minutes were required; after three seconds of waiting, the remaining time reads
		// 00:01:5x.
		Assert.Contains("治療中 @00:01:5", Play.Do("wait 3"));

		Assert.Contains("治療封印を解除しますか", Play.TapLabel(hurt.getName()));
		Assert.Contains("負傷中", Play.Do("tap singleBtn"));
		Assert.Null(hurt.tripEndTime);

		Play.TapLabel(hurt.getName());
		Play.Do("tap singleBtn");
		Play.Do("tap closeBtn");
		try
		{
			// A ten-minute offset on the network clock puts the rest past its end. The finally
			// block restores it so later tests see real time.
			Player.Sntp.Offset = TimeSpan.FromMinutes(10);
			Assert.Contains("治療完了！", Play.Do("tap footerBtn1"));
			screen = Play.TapLabel(hurt.getName());
		}
		finally
		{
			Player.Sntp.Offset = TimeSpan.Zero;
		}
		Assert.Contains("の治療が終わり、 / 封印を解きました。 /  / 親愛度が", screen);
		Assert.False(hurt.injury);
		Assert.Equal(hurt.maxHp, hurt.hp);
		Assert.Equal(0, hurt.tired);
		Assert.Null(hurt.tripEndTime);
		Assert.InRange(hurt.love, 5, 10);
	}

	[Fact]
	public void InChineseTheHealingResultTellsTheAffectionGained()
	{
		Gate("zh", 1, 5);
		CharacterModel hurt = Gm.loadMember(5);
		hurt.setInjury(true);
		hurt.trip(DateTime.UtcNow, true);
		Play.Do("tap footerBtn1");
		string screen = Play.TapLabel(hurt.getName());
		// hurt.love is read after the tap, so the expected number is her affection after healing.
		Assert.Contains("亲密度恢复了" + hurt.love + "点", screen);
	}

	[Fact]
	public void VideoRewardAddsTwoToFiveTradeStonesByEitherAdNetwork()
	{
		Gate(1);
		Assert.Contains("異世界の広告映像を視聴しますか？", Play.Do("tap footerBtn2"));
		string screen = Play.Do("tap singleBtn");
		int stones = Play.Data.itemDict[48].haveCount;
		Assert.InRange(stones, 2, 5);
		Assert.Contains("稀鉱石を" + stones + "個入手しました。", screen);
		Assert.Contains("footerBtn2", Buttons(Play.Do("tap closeBtn")));

		// Unity Ads is always ready here, so the AppLovin path starts where its playback does.
		typeof(SummonScene).GetField("isMovie", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(UnityEngine.Object.FindObjectOfType(typeof(SummonScene)), true);
		AppLovin.ShowInterstitial();
		screen = Play.Do("wait 1");
		// The second reward is measured as the increase over the first, so each roll is checked
		// separately against the 2 to 5 range.
		int more = Play.Data.itemDict[48].haveCount - stones;
		Assert.InRange(more, 2, 5);
		Assert.Contains("稀鉱石を" + more + "個入手しました。", screen);
	}

	[Fact]
	public void PartnerChangeListsTheOthersWithAwayOnesGreyedAndTheHeaderFollows()
	{
		Gate(1, 5, 6);
		CharacterModel away = Gm.loadMember(6);
		// With an end time an hour ahead, member 6 stays away. Her cell is greyed, and tapping it
		// leaves partner 1 in place.
		away.trip(DateTime.UtcNow.AddHours(1), false, 1);
		string screen = Play.Do("tap footerBtn4");
		Assert.Contains("【パートナー交代】", screen);
		Assert.Contains("遠征中", screen);
		Assert.DoesNotContain("title: " + Gm.loadMember(1).getName(), screen);
		Assert.EndsWith("[greyed])", screen.Split('\n').Single(l => l.Contains("cellBtn (" + away.getName())));
		Play.TapLabel(away.getName());
		Assert.Equal(1, Play.Data.partnerId);

		screen = Play.TapLabel(Gm.loadMember(5).getName());
		Assert.Equal(5, Play.Data.partnerId);
		Assert.Contains("demiName: " + Gm.loadMember(5).getName(), screen);
	}

	[Fact]
	public void MoveOpensTheMoveMenuWithTheSummonGateGreyed()
	{
		Gate(1);
		string screen = Play.Do("tap footerBtn5");
		Assert.Contains("【移動メニュー】", screen);
		Assert.Contains("summonSceneBtnTxt: 召喚扉", screen);
		Assert.Equal(new[] { "barBtn", "officeBtn", "shopBtn", "dungeonBtn", "closeBtn" }, Buttons(screen));
	}

	[Fact]
	public void EachJobSaysSoWhenItHasNothingToWorkOn()
	{
		Gate(1);
		Assert.Contains("治療が必要な娘がいません。", Play.Do("tap footerBtn1"));
		Play.Do("tap closeBtn");
		Assert.Contains("交代できる娘がいません。", Play.Do("tap footerBtn4"));
		Play.Do("tap closeBtn");
		foreach (int book in new[] { 1, 2, 3 })
		{
			// Removes one of each book item from 1 to 3. A new slot holds one of each, as
			// TitleTests shows, so none remain.
			Gm.addItem(book, -1);
		}
		Play.Do("tap footerBtn3");
		Assert.Contains("召喚書を持っていません。", Play.Do("tap summonItemBtn"));
	}

	[Fact]
	public void WithoutTimeAnswerOrAdTheGateSaysWhyAndUnlocks()
	{
		Gate(1);
		// Sends the ad network's load-failure event by name, as the plugin would.
		GameObject.Find("SummonScene").SendMessage("onAppLovinEventReceived", "LOADINTERFAILED");
		string screen = Play.Do("wait 1");
		Assert.Contains("広告動画が取得できませんでした。", screen);
		Assert.Contains("footerBtn1", Buttons(Play.Do("tap closeBtn")));

		// Disposing and clearing the clock leaves no network time source. The loop waits up to 300
		// steps for the connection message.
		Player.Sntp.Dispose();
		Player.Sntp = null;
		Play.Do("tap footerBtn1");
		for (int n = 0; n < 300 && !screen.Contains("インターネット接続が必要です。"); n++)
		{
			screen = Play.Do("wait 1");
		}
		Assert.Contains("遠征時間の取得に失敗しました。", screen);
	}
}
