/*
 * Drives the office scene: the status sheet and skills, equipment, item use, expeditions, the
 * partner's balloon talk, the move dialog and the header menu. Office saves slot 1 with partner id
 * 1 and any other member ids, then boots it again so each test starts in the office from a loaded
 * save. Expedition times come from Player.Sntp. Trip waits while the loading lock is shown, and
 * tests shift or dispose the responder to fake elapsed time or a missing answer, restoring it in
 * finally blocks.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class OfficeTests
{
	static GameManager Gm => GameManager.Instance;

	/// <summary>A new game on slot 1, saved with Aurelle (id 1, cure skill) as partner and members `others`,
	/// continued from the title.</summary>
	static CharacterModel Office(string lang = "ja", params int[] others)
	{
		string dir = Play.NewDataDir();
		Play.StartSlot(dir, lang);
		// Prepend puts id 1 first, so member 1 always exists for setPartner even when no other ids
		// are given.
		foreach (int id in others.Prepend(1)) Gm.setMember(new CharacterModel(id));
		Gm.setPartner(Gm.loadMember(1));
		Assert.Contains("== OfficeScene ==", Play.StartSlot(dir, lang));
		return Gm.loadPartner();
	}

	/// <summary>
	/// ToArray runs every command in order. Calling Last on the lazy Select alone could skip the
	/// earlier commands.
	/// </summary>
	static string Taps(params string[] commands) => commands.Select(Play.Do).ToArray().Last();

	/// <summary>
	/// Opens the status list, picks the member by label and taps the skill button, returning the
	/// confirm screen.
	/// </summary>
	static string SkillOf(string name)
	{
		Play.Do("tap footerBtn1");
		Play.TapLabel(name);
		return Play.Do("tap skillBtn");
	}

	// The expedition button; the time server's answer is real I/O and may take a moment.
	static string Trip()
	{
		Play.Do("tap footerBtn3");
		// Waits at most 20 × 0.5 s, which is 10 s, for the time server's answer to hide the
		// loading lock.
		for (int i = 0; i < 20 && UnityEngine.Object.FindObjectOfType<OfficeScene>().loadingLockBtn.gameObject.activeSelf; i++)
		{
			Play.Do("wait 0.5");
		}
		return Player.Screen();
	}

	/// <summary>
	/// Gives the member a trip that ends one hour after the real current time.
	/// </summary>
	static void Away(CharacterModel member) => member.trip(DateTime.UtcNow.AddHours(1), false, 1);

	[Fact]
	public void StatusSheetAndTheCureSkillHealsThePartnerWithHerMp()
	{
		CharacterModel partner = Office();
		Assert.Contains("アウレル  (Lv 1) パートナー", Play.Do("tap footerBtn1"));
		string screen = Play.TapLabel("アウレル");
		Assert.Contains("status: " + Common.getPartnerStatus(partner).Replace("\n", " / "), screen);
		Assert.Contains("回復の必要がありません。", Taps("tap skillBtn", "tap singleBtn"));

		// Taking 30 from 48 HP lets the cure show a 30-point heal. The cure's MP cost comes from
		// the skill table, not a fixed number.
		partner.addHp(-30);
		screen = Taps("tap closeBtn", "tap skillBtn", "tap singleBtn");
		Assert.Contains("HPが30回復しました。", screen);
		Assert.Equal(36 - partner.getTable().skill.getUseMp(partner), partner.mp);
		Assert.Contains("status: Lv 1  HP 48/48  MP " + partner.mp + "/36", screen);
	}

	[Fact]
	public void AMemberHealsThePartnerWithAStoneOrTheBookAndRefusalsGreyTheButton()
	{
		CharacterModel partner = Office("ja", 4);
		partner.addHp(-40);
		// The partner is 40 HP down. リメア's heal uses stone item 2, shown as one left, and leaves
		// 0. With no stone the button is greyed. Item 24 then allows unlimited uses and is not
		// used up.
		Assert.Contains("singleBtnText: 精霊界の召喚書 / (残り1枚)", SkillOf("リメア"));
		Assert.Contains("回復しました。", Play.Do("tap singleBtn"));
		Assert.Equal(0, Gm.loadItem(2).haveCount);

		partner.addHp(-40);
		Assert.Contains("singleBtnText: 召喚書未所持", Taps("tap closeBtn", "tap skillBtn"));
		Gm.addItem(24, 1);
		Assert.Contains("singleBtnText: 無名祭祀書 / (無制限)", Taps("tap closeBtn", "tap skillBtn"));
		Assert.Contains("回復しました。", Play.Do("tap singleBtn"));
		Assert.Equal(1, Gm.loadItem(24).haveCount);

		// A member away on a trip greys her skill. The partner's MP is drained by 99 so her own
		// cure shows the MP shortage.
		Away(Gm.loadMember(4));
		Assert.Contains("singleBtnText: 遠征中", Taps("tap closeBtn", "tap skillBtn"));
		partner.addHp(-40);
		partner.addMp(-99);
		Taps("tap closeBtn", "tap closeBtn");
		Assert.Contains("singleBtnText: MP不足", SkillOf("アウレル"));
	}

	[Fact]
	public void EquipAndUnequipWithConfirmsOtherOriginWingsGreyAwayWearersLocked()
	{
		Office("ja", 4);
		Play.Do("tap footerBtn2");
		Assert.Contains("装備可能なアイテムを / 持っていません。", Play.TapLabel("アウレル"));

		Gm.addItem(44, 1);
		Gm.addItem(45, 1);
		Gm.addItem(25, 1);
		// Item 25 is put on member 4, and member 4 is then sent away. The bracelet is listed
		// greyed with her name, and she is greyed in the list.
		Gm.loadItem(25).equip(4);
		Away(Gm.loadMember(4));
		Assert.Contains("リメア  (Lv 1) <color=#65F>遠征中</color> [greyed]", Taps("tap closeBtn", "tap footerBtn2"));
		string screen = Play.TapLabel("アウレル");
		Assert.Contains("(闘士の腕輪 E:リメア [greyed])", screen);
		Assert.Contains("(妖精の翅 [greyed])", screen);
		Assert.Contains("アウレルに / 『天使の翼』 / を装備させますか？", Play.TapLabel("(天使の翼)"));
		Assert.Contains("アウレルが / 『天使の翼』 / を装備しました。", Play.Do("tap singleBtn"));
		Assert.Equal(1, Gm.loadItem(44).equippedDemiId);

		Taps("tap closeBtn", "tap footerBtn2");
		Play.TapLabel("アウレル");
		Assert.Contains("天使の翼 / を外しますか？", Play.TapLabel("E:アウレル"));
		Assert.Contains("アウレルの装備を / 外しました。", Play.Do("tap singleBtn"));
		// Taking the item off sets equippedDemiId back to -1.
		Assert.Equal(-1, Gm.loadItem(44).equippedDemiId);
	}

	[Fact]
	public void ExpeditionSendsThePartnerCountsDownAndPaysOutOnceHerTimeHasPassed()
	{
		CharacterModel partner = Office();
		Assert.Contains("攻略済みのダンジョンが / ありません。", Trip());
		// Killing monster 6 marks the forest as cleared. Before that, the expedition list says no
		// dungeon has been cleared.
		Gm.setKilledMonster(6);
		Play.Do("tap closeBtn");
		Assert.Contains("【遠征メンバー選択】", Trip());
		string screen = Play.TapLabel("アウレル");
		Assert.Contains("(朝霧の森 所要時間 00:20:00)", screen);
		Assert.DoesNotContain("古井戸の洞", screen);
		Play.TapLabel("朝霧の森");
		Assert.Contains("[状態 : 遠征中]", Play.Do("tap singleBtn"));
		// The forest trip takes 1200 s. The range allows for time spent between the tap and this
		// check.
		Assert.InRange(partner.tripRemainSecond(DateTime.UtcNow), 1150, 1230);

		Assert.Contains("<size=35>帰還まで  00:19:", Trip());
		Play.Do("tap closeBtn");
		Assert.NotNull(partner.tripEndTime);
		try
		{
			// Moving the time source 1300 s ahead puts it past the 1200 s trip, so Trip pays out.
			// The offset is reset in finally so later tests are not affected.
			Player.Sntp.Offset = TimeSpan.FromSeconds(1300);
			UnityEngine.Random.InitState(9); // a draw that brings back trade stones
			screen = Trip();
		}
		finally
		{
			Player.Sntp.Offset = TimeSpan.Zero;
		}
		// The seeded draw brings back 10 × monsterExp(5) exp, three of item 48 and 1000G.
		Assert.Contains("アウレルが戻りました。 /  / " + MonsterModel.monsterExp(5) * 10 + "Expを取得。 / 稀鉱石を3個持ち帰りました。 / 1000Gを取得。", screen);
		Assert.Equal(1000, Play.Data.money);
		Assert.Equal(3, Gm.loadItem(48).haveCount);
		Assert.True(partner.tripEndTime == null && partner.tired > 0 && partner.level > 1);
	}

	[Fact]
	public void WingsHalveTheTimeUnfitMembersAreGreyedAndCallingBackAddsTiredness()
	{
		CharacterModel partner = Office("ja", 4);
		Gm.setKilledMonster(6);
		Gm.setKilledMonster(12);
		Gm.loadMember(4).setInjury(true);
		Gm.addItem(44, 1);
		Gm.loadItem(44).equip(1);
		Assert.Contains("リメア  (Lv 1) <color=#f20>負傷</color> [greyed]", Trip());
		string screen = Play.TapLabel("アウレル");
		// The wings halve the base time. The forest's 1200 s becomes 600 s, and the well's 2400 s
		// becomes 1200 s.
		Assert.Contains("(朝霧の森 所要時間 00:10:00)", screen);
		Assert.Contains("(古井戸の洞 所要時間 00:20:00)", screen); // wings halve id × 1200 s
		Play.TapLabel("古井戸の洞");
		Play.Do("tap singleBtn");
		Assert.Equal(2, partner.tripDungeonId);

		// Opening the trip screen while the partner is away offers to call her back. Doing so
		// leaves her tired and without a trip end, and pays no money.
		Assert.Contains("singleBtnText: 遠征中止", Trip());
		Assert.Contains("アウレル / の遠征を中止しました。", Play.Do("tap singleBtn"));
		Assert.Contains("[状態 : 空腹]", Play.Do("tap closeBtn"));
		Assert.True(partner.tripEndTime == null && Play.Data.money == 0);
	}

	[Fact]
	public void WithNoTimeAnswerItSaysTheInternetIsNeededAndAMemberAwayCanBeCalledBack()
	{
		Office("ja", 4);
		Gm.setKilledMonster(6);
		// With the responder disposed, the time query gets no answer. A member who is already away
		// can still be recalled. The finally block starts a new responder and points Gm.ntpPort at
		// its port.
		Player.Sntp.Dispose();
		try
		{
			Assert.Contains("遠征時間の取得に失敗しました。 /  / インターネット接続が必要です。", Trip());
			Away(Gm.loadMember(4));
			Play.Do("tap closeBtn");
			Assert.Contains("リメアを強制的に / 帰還させますか？", Trip());
			Assert.Contains("リメア / の遠征を中止しました。", Play.Do("tap singleBtn"));
			Assert.Contains("== OfficeScene ==", Play.Do("tap closeBtn"));
			Assert.Null(Gm.loadMember(4).tripEndTime);
		}
		finally
		{
			Player.Sntp = new SntpResponder(TimeSpan.Zero);
			Gm.ntpPort = Player.Sntp.Port;
		}
	}

	[Fact]
	public void ItemsUseAfterAConfirmAndAnItemNotNeededIsKept()
	{
		CharacterModel partner = Office();
		// With two teas, one use after the confirm heals 30 HP back to full and leaves one. A
		// second use at full HP is refused and the count stays at 1.
		Gm.addItem(4, 2);
		partner.addHp(-30);
		Assert.Contains("アイテム使用", Play.Do("tap footerBtn4"));
		string screen = Play.TapLabel("アウレル");
		Assert.Contains("(薬草茶 所持：2個)", screen);
		Assert.Contains("(精霊界の召喚書 所持：1個 [greyed])", screen);
		Assert.Contains("アウレルに / 『薬草茶』 / を使用しますか？", Play.TapLabel("薬草茶"));
		Assert.Contains("status: Lv 1  HP 48/48", Play.Do("tap singleBtn"));
		Assert.Equal(1, Gm.loadItem(4).haveCount);

		Taps("tap closeBtn", "tap footerBtn4");
		Play.TapLabel("アウレル");
		Play.TapLabel("薬草茶");
		Assert.Contains("回復の必要がありません。", Play.Do("tap singleBtn"));
		Assert.Equal(1, Gm.loadItem(4).haveCount);
	}

	[Theory]
	[InlineData("ja")]
	[InlineData("zh")]
	public void ThePartnersLineTypesOutInHerBalloonAndATapRefillsIt(string lang)
	{
		CharacterTable table = Office(lang).getTable();
		string[] lines = { table.message1, table.message2, table.message3 };
		StandCharacter stand = UnityEngine.Object.FindObjectOfType<OfficeScene>().standCharacter;
		Host.Tap(stand.CharacterButton);
		// After 0.3 s the balloon holds a non-empty part of one of the three lines. After 3 s more
		// it holds a whole line. The next tap hides the balloon, and the tap after that shows the
		// single message that was queued.
		Host.Run(0.3f);
		string typed = stand.MessageText.str;
		Assert.Contains(lines, l => l.StartsWith(typed) && l.Length > typed.Length && typed.Length > 0);
		Play.Do("wait 3");
		Assert.Contains(stand.MessageText.str, lines);
		Play.Do("tap CharacterButton");
		Assert.False(stand.balloon.activeSelf);
		Assert.Contains("MessageText: " + stand.messageList.Single(), Play.Do("tap CharacterButton"));
	}

	[Fact]
	public void InEnglishATapShowsAnEmotionForTwoSeconds()
	{
		Office("en");
		OfficeScene office = UnityEngine.Object.FindObjectOfType<OfficeScene>();
		Host.Tap(office.standCharacter.CharacterButton);
		// In English a tap sets emotion 4. By 2.2 s the animator object is hidden and its emotion
		// value is back to 0.
		Host.Run(0.5f);
		Assert.Equal(4, office.emotion_anime.GetInteger("emotion"));
		Host.Run(1.7f);
		Assert.False(office.emotion_anime.gameObject.activeSelf);
		Assert.Equal(0, office.emotion_anime.GetInteger("emotion"));
	}

	[Fact]
	public void MoveDialogJoinsThePlacesListsOpenDungeonsEntersOneAndRefusesAnUnfitPartner()
	{
		CharacterModel partner = Office();
		// Setting both visited flags skips the first-visit talks, so each move lands straight in
		// its scene.
		Play.Data.isVisitedBar = Play.Data.isVisitedShop = true; // past the first-visit talks
		Assert.Contains("== ShopScene ==", Taps("tap footerBtn5", "tap shopBtn"));
		Assert.Contains("== BarScene ==", Taps("tap footerBtn5", "tap barBtn"));
		Assert.Contains("== SummonScene ==", Taps("tap footerBtn5", "tap summonSceneBtn"));
		Assert.Contains("== OfficeScene ==", Taps("tap footerBtn5", "tap officeBtn"));
		Assert.Contains("(ダンジョン)", Play.Do("tap footerBtn5"));
		Assert.Equal(0.6f, UnityEngine.Object.FindObjectOfType<MoveDialog>().officeBtn.image.color.r);
		string screen = Play.Do("tap dungeonBtn");
		Assert.Contains("(朝霧の森)", screen);
		Assert.DoesNotContain("古井戸の洞", screen);

		// An injured partner, and then one away on a trip, are each refused at the dungeon button
		// with their own message.
		partner.setInjury(true);
		Assert.Contains("アウレルは負傷しています。 / ダンジョンに出発できません。", Taps("tap closeBtn", "tap footerBtn5", "tap dungeonBtn"));
		Away(partner);
		Assert.Contains("アウレルは / 現在遠征中です。", Taps("tap closeBtn", "tap dungeonBtn"));

		partner.trip(null);
		partner.setInjury(false);
		// Killing monster 6 marks the forest as cleared and opens the well, which the partner can
		// then enter.
		Gm.setKilledMonster(6);
		screen = Taps("tap closeBtn", "tap dungeonBtn");
		Assert.Contains("(朝霧の森 ボス討伐済)", screen);
		Assert.Contains("古井戸の洞 / に向かいますか？", Play.TapLabel("(古井戸の洞)"));
		Assert.Contains("== DungeonScene ==", Play.Do("tap singleBtn"));
		Assert.NotNull(Play.Data.dungeon);
	}

	[Fact]
	public void HeaderMenuHelpSettingsRestoreAndBackToTheTitle()
	{
		Office("en");
		Assert.Contains("money: Money 0G\ndemiName: Aurelle ", Play.Do("show"));
		Assert.Contains("status: Lv 1  HP 48/48  MP 36/36", Play.Do("tap menuBtn"));
		Assert.Contains("[Dialog] Help", Play.Do("tap helpBtn"));
		Assert.StartsWith("HelpDialog_EN", Gm.modalDialogList.Last().mainContentsPanel.name);
		Assert.Contains("[Dialog] Setting", Taps("tap closeBtn", "tap settingBtn"));
		Assert.Contains("There are no purchased paid items to restore.", Taps("tap closeBtn", "tap restoreBtn", "tap singleBtn"));

		// The item is marked paid and bought once. Removing one of item 42 makes the restore step
		// give it back, bringing its count to 1.
		UnityEngine.Purchasing.StandInStore.MarkPaid("equip_mantle_dark");
		IAPManager.Instance.purchase("equip_mantle_dark", null, null);
		Host.Run(0.1f);
		Gm.addItem(42, -1);
		Assert.Contains("have been restored.", Taps("tap closeBtn", "tap restoreBtn", "tap singleBtn"));
		Assert.Equal(1, Gm.loadItem(42).haveCount);
		Assert.Contains("Return to the title screen?", Taps("tap closeBtn", "tap titleBtn"));
		Assert.Contains("== StartScene ==", Play.Do("tap singleBtn"));
	}
}
