/*
 * Drives the bar scene the way a player would and checks both the screen text and the saved game
 * data. Each test builds a save through ToBar: a fresh data directory, a partner, an optional
 * setUp, then a save. It then restarts the slot and walks to the bar, so the scene starts from
 * what was stored. After that, buttons are tapped by name or by list position through Play.Do,
 * whose returned text is the screen being checked. Tests that change the shared Player.Sntp time
 * server put it back in a finally block, so later tests see the real clock.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BarTests
{
	/// <summary>
	/// Set by ToBar and read by Visit, so Visit only works after ToBar has run in the same test.
	/// </summary>
	static string dir;

	/// <summary>
	/// Looked up anew on every read, because each Visit restarts the slot and the old BarScene is
	/// gone.
	/// </summary>
	static BarScene Bar { get { return (BarScene)UnityEngine.Object.FindObjectOfType(typeof(BarScene)); } }

	static ImageTextButtonListCell[] Cells { get { return Bar.listDialogComponent.GetComponentsInChildren<ImageTextButtonListCell>(); } }

	/// <summary>
	/// A cell counts as greyed out when its button's normal colour has any alpha above zero, as for
	/// a member away on a trip or a request already reported.
	/// </summary>
	static bool Grey(ImageTextButtonListCell cell) { return cell.cellBtn.colors.normalColor.a > 0f; }

	/// <summary>A new game on slot 1 with a partner and `setUp` saved, as a save would hold them; then the
	/// slot started afresh and the move to the bar.</summary>
	static string ToBar(Action setUp = null, bool visited = true)
	{
		dir = Play.NewDataDir();
		Play.StartSlot(dir);
		GameManager.Instance.setPartner(GameManager.Instance.summon(new ItemTable(1)));
		Play.Data.isVisitedBar = visited;
		setUp?.Invoke();
		// setUp runs before this save, so its changes are in the stored data that Visit's restart
		// reads back.
		GameManager.Instance.saveGameData();
		return Visit();
	}

	static string Visit()
	{
		Play.StartSlot(dir);
		// The fifth footer button opens the move menu, and the bar is then picked by its label.
		Play.Do("tap footerBtn5");
		return Play.TapLabel("酒場");
	}

	/// <summary>Lets the landlady finish typing and returns her line.</summary>
	static string Says()
	{
		// Gives the typing text three seconds before reading it, so the whole line is shown.
		Play.Do("wait 3");
		return Bar.standCharacter.MessageText.str;
	}

	/// <summary>
	/// Screen text shows line breaks as " / ", so multi-line game strings are flattened before they
	/// are compared.
	/// </summary>
	static string Flat(string s) { return s.Replace("\n", " / "); }

	/// <summary>What a request pays in: gold, or the count of its reward item.</summary>
	static int Held(KillQuestModel q)
	{
		// A request with no reward item pays gold, so money is read; otherwise the reward item's
		// count is read, which is 0 when the item was never held.
		return q.getReward() == null ? Play.Data.money : GameManager.Instance.loadItem(q.getReward().id)?.haveCount ?? 0;
	}

	[Fact]
	public void FirstVisitTellsFourLinesLockedThenIsSavedAndTheNextVisitGreetsWithOne()
	{
		ToBar(visited: false);
		foreach (string line in new[] { "いらっしゃい。\n食事？それとも宿泊かしら？", "あぁ、あなたがエインの言ってた召喚師なのね。",
			"私はミア。\n見てのとおり、この村で酒場をやってるわ。", "あなたの行くダンジョンの情報も集めておくから、食事がてら顔出すようにしてね。" })
		{
			// While the intro is unfinished, the meal button opens no dialog, and its 0.4 alpha
			// shows it as locked.
			Assert.DoesNotContain("[Dialog]", Play.Do("tap footerBtn1"));
			Assert.Equal(.4f, Bar.footerBtn1.image.color.a, 3);
			Assert.Equal(line, Says());
			// The visited flag stays false until the fourth line has been tapped through, so
			// leaving midway repeats the whole intro.
			Assert.False(Play.Data.isVisitedBar);
			Play.Do("tap CharacterButton");
		}
		Assert.True(Play.Data.isVisitedBar);

		Visit();
		Play.Do("tap CharacterButton");
		Assert.Equal("あら、いらっしゃい。\n何か食べてく？", Says());
		Play.Do("tap CharacterButton");
		Assert.Equal(1f, Bar.footerBtn1.image.color.a, 3);
		Assert.Contains("【食事相手】", Play.Do("tap footerBtn1"));
	}

	[Fact]
	public void AMealTakesTheGoldClearsTirednessRestoresAndCheersAHungryMember()
	{
		CharacterModel away = null;
		ToBar(() =>
		{
			GameManager.Instance.addMoney(1000);
			CharacterModel p = GameManager.Instance.loadPartner();
			p.tired = 70;
			p.hp = 1;
			p.mp = 0;
			away = GameManager.Instance.summon(new ItemTable(2));
			// A member on a one-hour trip is still listed but greyed out, and its row shows 遠征中.
			away.trip(DateTime.Now.AddHours(1));
		});
		CharacterModel partner = GameManager.Instance.loadPartner();
		string s = Play.Do("tap footerBtn1");
		Assert.Contains("【食事相手】", s);
		Assert.Contains("遠征中", s);
		Assert.True(Grey(Cells.Single(c => c.id == away.id)));
		Assert.False(Grey(Cells.Single(c => c.id == partner.id)));

		Play.TapLabel(partner.getName());
		// Dish #4 is the 350G meat dish: 1000 - 350 leaves 650. Tiredness 70 counts as hungry
		// (61–79), which is why affection rises from 0 to 5.
		s = Play.Do("tap #4");
		Assert.Contains("肉料理を食べさせますか？", s);
		Assert.Contains("注文する [350G]", s);
		s = Play.Do("tap singleBtn");
		Assert.Contains(Flat(partner.getName() + "といっしょに\n肉料理を食べました。\nHP:1 => " + partner.maxHp
			+ "\nMP:0 => " + partner.maxMp + "\n親愛:0 => 5"), s);
		Assert.Equal(650, Play.Data.money);
		Assert.Equal(0, partner.tired);
		Assert.Equal(partner.maxHp, partner.hp);
		Assert.Contains("所持金 650G", Play.Do("tap closeBtn"));
	}

	[Fact]
	public void EachDishRestoresOnlyItsOwnAndAffectionRisesOnlyWhenHungryAndTooLittleGoldIsRefused()
	{
		// 550 gold covers exactly 100 + 200 + 250, so the three dishes leave 0 and the fourth
		// order is refused.
		ToBar(() => GameManager.Instance.addMoney(550));
		CharacterModel p = GameManager.Instance.loadPartner();
		Play.Do("tap footerBtn1");
		Play.TapLabel(p.getName());
		foreach (var (n, dish, price, hp, mp) in new[] { (1, "ライ麦パン", 100, false, false), (2, "ピザ", 200, true, false), (3, "ホットワイン", 250, false, true) })
		{
			p.hp = 1;
			p.mp = 0;
			// Tiredness 50 is only "normal" (31–60), so no dish raises affection, yet each one
			// still clears tiredness.
			p.tired = 50;
			int money = Play.Data.money;
			Play.Do("tap #" + n);
			string s = Play.Do("tap singleBtn");
			Assert.Contains(dish, s);
			Assert.DoesNotContain("親愛", s);
			Assert.Equal(money - price, Play.Data.money);
			Assert.Equal(0, p.tired);
			Assert.Equal(hp ? p.maxHp : 1, p.hp);
			Assert.Equal(mp ? p.maxMp : 0, p.mp);
			Assert.Equal(0, p.love);
			Play.Do("tap closeBtn");
		}
		Assert.Equal(0, Play.Data.money);
		p.tired = 50;
		// A refused order leaves both money and tiredness as they were.
		Assert.Contains("お金が足りません。", Play.Do("tap #1"));
		Assert.Equal(0, Play.Data.money);
		Assert.Equal(50, p.tired);
	}

	[Fact]
	public void ANewJapanDayAnnouncesAndRefreshesTheRequestsListingTargetRewardAndWhatIsLeft()
	{
		ToBar();
		// 14:59 UTC is 23:59 in Japan; two minutes on, the Japanese day turns while the UTC day does not.
		DateTime now = DateTime.UtcNow;
		DateTime day = now.Date;
		try
		{
			// Sets the server's time to 14:59 UTC today, which is 23:59 in Japan. The later +2
			// minutes gives 15:01 UTC, 00:01 the next Japanese day, while the UTC date stays the
			// same.
			Player.Sntp.Offset = day.AddHours(14).AddMinutes(59) - now;
			Assert.Contains("本日の討伐依頼を確認しました。", Play.Do("tap footerBtn2"));
			string s = Play.Do("tap closeBtn");
			Assert.Contains(day.ToString("【討伐依頼(M月d日)】"), s);
			Assert.Equal(3, Play.Data.killQuestList.Count);
			foreach (KillQuestModel q in Play.Data.killQuestList)
			{
				Assert.Contains(q.getTarget().name + " あと" + q.targetCount + "体", s);
				Assert.Contains(Flat(q.getDetail()), s);
			}
			var list = Play.Data.killQuestList;
			Play.Do("tap closeBtn");
			Assert.Contains("【討伐依頼(", Play.Do("tap footerBtn2"));
			// Reopening the same day keeps the very same list object, so requests are only
			// replaced when the Japanese day changes.
			Assert.Same(list, Play.Data.killQuestList);
			Play.Do("tap closeBtn");

			Player.Sntp.Offset += TimeSpan.FromMinutes(2);
			Assert.Contains("本日の討伐依頼を確認しました。", Play.Do("tap footerBtn2"));
			Assert.Contains(day.AddDays(1).ToString("【討伐依頼(M月d日)】"), Play.Do("tap closeBtn"));
			Assert.NotSame(list, Play.Data.killQuestList);
			// The stored refresh date is the new Japanese date, one day after the UTC date.
			Assert.Equal(day.AddDays(1), Play.Data.killQuestRefreshDate);
		}
		finally
		{
			// The responder is shared by all tests, so its clock is put back even when an
			// assertion fails.
			Player.Sntp.Offset = TimeSpan.Zero;
		}
	}

	[Fact]
	public void ADoneRequestPaysOnceAndGreysOutWhileAnOpenOneShowsItsReward()
	{
		ToBar(() =>
		{
			// Builds the list for today's Japanese date (UTC + 9 hours), so the bar keeps it and
			// does not replace it on entry.
			GameManager.Instance.refreshKillQuestList(DateTime.UtcNow.AddHours(9).Date);
			KillQuestModel beaten = Play.Data.killQuestList[0];
			for (int i = 0; i < beaten.targetCount; i++)
			{
				beaten.updateStatus(beaten.getTarget().id);
			}
		});
		KillQuestModel done = Play.Data.killQuestList[0], open = Play.Data.killQuestList[1];
		string s = Play.Do("tap footerBtn2");
		Assert.Contains(done.getTarget().name + " 依頼達成！", s);

		int held = Held(open), money = Play.Data.money;
		// Tapping an open request only shows its reward. Neither the holdings nor the request's
		// status 0 change.
		s = Play.Do("tap #2");
		Assert.Contains("text: " + (open.getReward() == null ? open.rewardCount + "G" : open.getReward().name + "(" + open.rewardCount + "個)"), s);
		Assert.Equal(held, Held(open));
		Assert.Equal(0, open.status);
		Play.Do("tap closeBtn");

		held = Held(done);
		Assert.Contains("を受け取りました！", Play.Do("tap #1"));
		Assert.Equal(held + done.rewardCount, Held(done));
		s = Play.Do("tap closeBtn");
		Assert.Contains(done.getTarget().name + " 報告済", s);
		Assert.True(Grey(Cells[0]));
		Assert.False(Grey(Cells[1]));
		// Tapping a reported request again opens only one dialog and pays nothing more.
		Play.Do("tap #1");
		Assert.Single(GameManager.Instance.modalDialogList);
		Assert.Equal(held + done.rewardCount, Held(done));
	}

	[Fact]
	public void WithNoTimeAnswerTheRequestsShowTheError()
	{
		ToBar();
		Player.Sntp.Dispose();
		try
		{
			string s = Play.Do("tap footerBtn2");
			// Waits in one-second steps, up to 200 of them, for the time request to fail and the
			// error dialog to appear.
			for (int i = 0; i < 200 && !s.Contains("【Error】"); i++)
			{
				s = Play.Do("wait 1");
			}
			Assert.Contains("[Dialog] 【Error】", s);
			Assert.Contains("時間の取得に失敗しました。", s);
			Assert.Empty(Play.Data.killQuestList);
			// After the failure no requests are stored and the loading lock is hidden again, so
			// the bar stays usable.
			Assert.False(Bar.loadingLockBtn.gameObject.activeSelf);
		}
		finally
		{
			Player.Sntp = new SntpResponder(TimeSpan.Zero);
		}
	}

	[Fact]
	public void TipsTellTheFirstDungeonsTwoLines()
	{
		ToBar();
		DungeonTable first = new DungeonTable(1);
		Play.Do("tap footerBtn3");
		Assert.Equal(first.info1, Says());
		Play.Do("tap CharacterButton");
		Assert.Equal(first.info2, Says());
	}

	[Fact]
	public void TipsSkipDungeonsWhoseBossIsBeatenAndCloseWhenAllAre()
	{
		// With dungeon 1's boss beaten, the tips start at dungeon 2.
		ToBar(() => GameManager.Instance.setKilledMonster(new DungeonTable(1).bossId));
		Play.Do("tap footerBtn3");
		Assert.Equal(new DungeonTable(2).info1, Says());
		Play.Do("tap CharacterButton");
		// Lets the second line finish typing before it is dismissed.
		Says();
		Play.Do("tap CharacterButton");

		// Together with dungeon 1 above, this marks all 18 bosses as beaten, which switches the
		// tips to the two closing lines.
		for (int id = 2; id <= 18; id++)
		{
			GameManager.Instance.setKilledMonster(new DungeonTable(id).bossId);
		}
		Play.Do("tap footerBtn3");
		Assert.Equal("あなたがあの魔導書を回収してからは、新しい魔物の報告は特に無くなったわね。", Says());
		Play.Do("tap CharacterButton");
		Assert.Equal("とはいえ、暴れてる魔物は残ってるものね。\nまだまだよろしく頼むわよ♪", Says());
	}

	[Fact]
	public void CataloguesShowWhatWasHeldOrBeatenAndMaskTheRest()
	{
		ToBar(() =>
		{
			GameManager.Instance.setKilledMonster(5);
			GameManager.Instance.addItem(4, 1);
			// Item 4 ends with a count of 0 yet still shows by name, so a catalogue entry only
			// needs the item to have been held once.
			GameManager.Instance.addItem(4, -1);
		});
		Assert.Contains("[Dialog] 【図鑑選択】", Play.Do("tap footerBtn4"));
		foreach (var (btn, title, known) in new[] { ("demiCollectBtn", "モン娘図鑑", GameManager.Instance.loadPartner().getName()),
			("enemyCollectBtn", "モンスター図鑑", new MonsterTable(5).name), ("itemCollectBtn", "アイテム図鑑", new ItemTable(4).name) })
		{
			string s = Play.Do("tap " + btn);
			Assert.Contains("[Dialog] 【" + title + "】", s);
			Assert.Contains("title: " + known, s);
			Assert.Contains("title: ？？？", s);
			// Each catalogue lists one cell per row of its table, known or masked.
			Assert.Equal(SQLiteManager.Instance.getDataTable(btn == "demiCollectBtn" ? "character" : btn == "enemyCollectBtn" ? "monster" : "item").Rows.Count, Cells.Length);
			Play.Do("tap closeBtn");
		}
		// Item 1, used for the partner's summon in ToBar, is listed by name too.
		Assert.Contains("title: " + new ItemTable(1).name, Play.Do("tap itemCollectBtn"));
	}

	[Fact]
	public void MoveOpensTheMoveDialogWithTheBarGreyedOut()
	{
		ToBar();
		Assert.Contains("[Dialog] 【移動メニュー】", Play.Do("tap footerBtn5"));
		MoveDialog move = (MoveDialog)UnityEngine.Object.FindObjectOfType(typeof(MoveDialog));
		// The current scene's button is drawn in 0.6 grey, and tapping it keeps the bar and leaves
		// the menu open.
		Assert.Equal(new Color(.6f, .6f, .6f, 1f), move.barBtn.image.color);
		Assert.Equal(Color.white, move.officeBtn.image.color);
		Assert.Contains("== BarScene ==", Play.Do("tap barBtn"));
		Assert.Contains("【移動メニュー】", Player.Screen());
		Assert.Contains("== OfficeScene ==", Play.Do("tap officeBtn"));
	}
}
