/*
 * Drives dungeon runs through the console player: entering and leaving from the move dialog,
 * searches, battles, fleeing, wins, boss kills and a lost fight. Every test except the
 * effect-chaining one begins with Start, which builds slot 1 with two members and an optional run,
 * lets the test change the partner, and boots the same slot again so assertions see state that was
 * saved and read back. Random outcomes are fixed by seeding UnityEngine.Random just before the tap
 * that rolls. Until, Act and Fight poll the screen text in quarter-second waits and fail on any
 * logged script error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Dungeon and battle jobs. Slot 1 holds partner アウレル (id 1, a cure skill) and リメア (id 4, a cure
/// skill, summoned by stone 2); searches and flights are seeded just before the tap that rolls.</summary>
public class DungeonBattleTests
{
	/// <summary>
	/// Holds the save directory from the latest Start so that Continue boots the same data again;
	/// because it is static, the tests rely on the assembly-wide switch that turns off parallel
	/// test runs.
	/// </summary>
	static string dir;

	/// <summary>
	/// Passing dungeon 0 skips the run, so the game opens in the office. The partner goes to
	/// setMember a second time after setup runs. The return value is the screen from a second boot
	/// of the slot, so a caller can assert on it directly, as in the resume test.
	/// </summary>
	static string Start(Action<CharacterModel> setup, int dungeon = 1)
	{
		dir = Play.NewDataDir();
		Play.StartSlot(dir);
		CharacterModel partner = new CharacterModel(1);
		GameManager.Instance.setMember(partner);
		GameManager.Instance.setPartner(partner);
		GameManager.Instance.setMember(new CharacterModel(4));
		if (dungeon > 0)
		{
			GameManager.Instance.setDungeonData(new DungeonDataModel(dungeon));
		}
		setup(partner);
		GameManager.Instance.setMember(partner);
		return Continue();
	}

	static string Continue()
	{
		return Play.StartSlot(dir);
	}

	/// <summary>
	/// Seeding 0 before addExp makes any random draws inside it come out the same on every run. The
	/// default of 2000 exp is enough for the fights that the seeded searches start.
	/// </summary>
	static void Strong(CharacterModel p, long exp = 2000)
	{
		UnityEngine.Random.InitState(0);
		p.addExp(exp);
	}

	/// <summary>
	/// The seed is set after the search prompt opens and before singleBtn confirms it. Any draws
	/// made while the prompt opens are therefore outside the sequence that decides the search
	/// result.
	/// </summary>
	static string Search(int seed)
	{
		Play.Do("tap footerBtn3");
		UnityEngine.Random.InitState(seed);
		return Play.Do("tap singleBtn");
	}

	/// <summary>
	/// At most 400 waits of 0.25 s, which is 100 s of game time. The condition is asserted once
	/// more at the end, so running out of time fails the test.
	/// </summary>
	static string Until(Func<bool> done)
	{
		for (int n = 0; n < 400 && !done(); n++)
		{
			Player.Wait(0.25f);
		}
		Play.NoErrors();
		Assert.True(done());
		return Player.Screen();
	}

	static string Until(string text) { return Until(() => Player.Screen().Contains(text)); }

	/// <summary>Taps a battle button once its gauge is full, again if a monster's turn swallowed the tap.</summary>
	static string Act(string button)
	{
		string s = null;
		// && binds tighter than ||, so the loop runs while there is no screen yet, or while no
		// dialog is open and the button label still shows. A dialog means the tap took effect, and
		// a label that is still shown means a monster's turn swallowed it. It stops after 20
		// tries.
		for (int n = 0; n < 20 && (s == null || !s.Contains("[Dialog]") && s.Contains("(" + button + ")")); n++)
		{
			Until("(" + button + ")");
			s = Play.TapLabel(button);
		}
		return s;
	}

	/// <summary>
	/// Taps closeBtn at most five times, stopping once no dialog is left. This gets through short
	/// chains of result dialogs.
	/// </summary>
	static string Close()
	{
		string s = Player.Screen();
		for (int n = 0; n < 5 && s.Contains("[Dialog]"); n++)
		{
			s = Play.Do("tap closeBtn");
		}
		return s;
	}

	/// <summary>
	/// Taps 攻撃 whenever it is offered and otherwise waits, for up to 400 steps. It stops at the
	/// first dialog of any kind and asserts nothing, so each caller checks whether that dialog was
	/// a win, a loss or something else.
	/// </summary>
	static string Fight()
	{
		string s = Player.Screen();
		for (int n = 0; n < 400 && !s.Contains("[Dialog]"); n++)
		{
			if (s.Contains("(攻撃)")) { s = Play.TapLabel("攻撃"); } else { Player.Wait(0.25f); s = Player.Screen(); }
		}
		return s;
	}

	/// <summary>
	/// Partner and Run are read again each time they are used, so they show state after a boot or a
	/// scene change. Run is null when no run is active.
	/// </summary>
	static CharacterModel Partner { get { return GameManager.Instance.loadPartner(); } }
	static DungeonDataModel Run { get { return Play.Data.dungeon; } }
	/// <summary>
	/// Returns 0 for an item id that was never added to itemDict.
	/// </summary>
	static int Count(int item) { return Play.Data.itemDict.TryGetValue(item, out ItemModel m) ? m.haveCount : 0; }
	static string Bgm { get { return SoundManager.Instance.bgm.clip.name; } }

	[Fact]
	public void TheMoveDialogOpensTheDungeonAndReturningEndsTheRun()
	{
		// Dungeon 0 starts in the office, so the run is created by the move dialog path:
		// footerBtn5, then dungeonBtn, then the forest's label, then singleBtn.
		Start(p => { }, 0);
		Play.Do("tap footerBtn5");
		Play.Do("tap dungeonBtn");
		Play.TapLabel("朝霧の森");
		Assert.Contains("== DungeonScene ==", Play.Do("tap singleBtn"));
		Assert.Equal("image/dungeon/dungeon_01", UnityEngine.Object.FindObjectOfType<DungeonScene>().background.sprite.name);
		Play.Do("tap CharacterButton");
		Assert.Contains(Partner.getTable().messageDungeon, Play.Do("wait 3"));
		Play.Do("tap CharacterButton");

		Assert.Contains("探索を終えて村に戻りますか？", Play.Do("tap footerBtn5"));
		Assert.Contains("== OfficeScene ==", Play.Do("tap singleBtn"));
		Assert.Null(Run);
		Assert.Equal(8, Partner.tired);
	}

	[Fact]
	public void StartingTheSlotAgainResumesTheDungeonAndTheBattle()
	{
		Assert.Contains("(探索)", Start(p => Strong(p)));
		// Seed 56 yields monster ids 3 and 5. Continue then boots during the battle, and both the
		// screen and the saved run still hold those monsters.
		Search(56);
		Assert.Contains("ミストラット", Continue());
		Assert.Equal(new[] { 3, 5 }, Run.monsterList.Select(m => m.id));
		Until("(攻撃)");
	}

	[Fact]
	public void StatusItemsSummonAndPartnerSkillHealThePartner()
	{
		Start(p => GameManager.Instance.addItem(4, 1));
		Assert.Contains("あと14", Play.Do("tap footerBtn1"));
		Play.Do("tap skillBtn");
		Assert.Contains("回復の必要がありません。", Play.Do("tap singleBtn"));
		// The partner is level 1 with HP 48/48 and MP 36/36. Setting hp to 10 and using the cure
		// restores 38, back to 48, and takes MP from 36 to 21, which is 15 spent.
		Partner.hp = 10;
		Play.Do("tap closeBtn");
		Play.Do("tap skillBtn");
		Assert.Contains("HPが38回復しました。", Play.Do("tap singleBtn"));
		Assert.Equal(21, Partner.mp);
		// MP 10 is below the skill's 15, so skillBtn shows the MP shortage and offers no
		// singleBtn.
		Partner.mp = 10;
		Play.Do("tap closeBtn");
		Assert.Contains("MP不足", Play.Do("tap skillBtn"));
		Assert.DoesNotContain(" singleBtn (", Player.Screen());
		Play.Do("tap closeBtn");
		Play.Do("tap closeBtn");

		Play.Do("tap footerBtn2");
		Assert.Contains("回復の必要がありません。", Play.TapLabel("清水の癒し"));
		Play.Do("tap closeBtn");
		Partner.hp = 10;
		// The summon uses stone item 2, and the slot starts with one of them. After this heal the
		// count is 0, so the next try reports that no book is held.
		Assert.Contains("精霊界の召喚書(残り1枚)", Play.TapLabel("清水の癒し"));
		Assert.Contains("HPが38回復しました。", Play.Do("tap singleBtn"));
		Assert.Equal(0, Count(2));
		Play.Do("tap closeBtn");
		Play.Do("tap footerBtn2");
		Assert.Contains("召喚書を持っていません。", Play.TapLabel("清水の癒し"));
		Play.Do("tap closeBtn");
		Play.Do("tap closeBtn");

		Partner.hp = 10;
		// Item 4 was added once in setup, so using the tea leaves none.
		Play.Do("tap footerBtn4");
		Play.TapLabel("薬草茶");
		Assert.Contains("HPが", Play.Do("tap singleBtn"));
		Assert.True(Partner.hp > 10);
		Assert.Equal(0, Count(4));
	}

	[Fact]
	public void SearchesFindNothingATradeStoneBeastsMonstersAndAtLastTheBoss()
	{
		Start(p => Strong(p));
		// Each seed picks one search outcome. Seed 14 finds nothing, counts as search 1 and leaves
		// the partner's tiredness at 3.
		Assert.Contains("何も見つかりませんでした。", Search(14));
		Assert.Equal(1, Run.dungeonSearchCount);
		Assert.Equal(3, Partner.tired);
		Play.Do("tap closeBtn");
		Assert.Contains("【アイテム発見！】", Search(9));
		Assert.Contains("稀鉱石", Player.Screen());
		Assert.Equal(1, Count(48));
		Play.Do("tap closeBtn");
		// Seed 7 meets three id-117 monsters. They leave without a fight, and Until waits for the
		// dialog that says so.
		Search(7);
		Assert.All(Run.monsterList, m => Assert.Equal(117, m.id));
		Assert.Equal(3, Run.monsterList.Count);
		Assert.Contains("モンスターがいなくなりました。", Until("[Dialog]"));
		Play.Do("tap closeBtn");
		Search(56);
		Assert.Equal(new[] { 3, 5 }, Run.monsterList.Select(m => m.id));
		Fight();
		Assert.Contains("(探索)", Close());

		// With the search count forced to 12, the seed-1 search finds the forest boss and switches
		// the music.
		Run.dungeonSearchCount = 12;
		Assert.Contains("霧纏いの森王", Search(1));
		Assert.Equal("sound/ontama/kisyu", Bgm);
	}

	[Fact]
	public void BattleButtonsWaitForTheirGaugesAndActOnTheTarget()
	{
		// Halving hp leaves room for the skill heal. Items 11 (猛りの香) and 23 are what the item menu
		// offers later in this test.
		Start(p => { Strong(p); p.hp /= 2; GameManager.Instance.addItem(11, 1); GameManager.Instance.addItem(23, 1); });
		DungeonScene dungeon = UnityEngine.Object.FindObjectOfType<DungeonScene>();
		string s = Search(56);
		BattleScene battle = dungeon.battleScene;
		Assert.True(dungeon == null && dungeon.battleSceneMask.fillAmount >= 1);
		Assert.Equal("sound/pocketSound/mission", Bgm);
		// Right after the search, neither the attack nor the search button is listed, because the
		// battle buttons wait for their gauges.
		Assert.DoesNotContain("(攻撃)", s);
		Assert.DoesNotContain("(探索)", s);

		Until("Word3: ");
		Assert.NotNull(battle.battlePartner.effect.GetComponentInChildren<PopupDamageText>());
		// Taps the left monster's touch area until its target icon shows, because a tap can be
		// lost. The centre monster must stay untargeted so the attack is seen to hit only the left
		// one.
		Until(() => { Play.TapLabel("touchArea (ミストラット)"); return battle.battleMonsterLeft.targetIcon.activeSelf; });
		Assert.False(battle.battleMonsterCenter.targetIcon.activeSelf);
		s = Act("攻撃");
		Assert.DoesNotContain("(攻撃)", s);
		Assert.Contains("(逃げる)", s);
		Assert.True(battle.battleMonsterLeft.monster.hp < battle.battleMonsterLeft.monster.getTable().hp);
		Assert.Equal(battle.battleMonsterCenter.monster.getTable().hp, battle.battleMonsterCenter.monster.hp);

		// Waits for a monster to hurt the partner so that the skill's heal can be measured against
		// hp.
		Until(() => Partner.hp < Partner.maxHp);
		int hp = Partner.hp;
		Act("固有スキル");
		Play.Do("tap singleBtn");
		Assert.Equal("image/chara/chara_01_skill", battle.skillCutInImage.sprite.name);
		Assert.True(Partner.hp > hp);
		// The cure skill costs 15 MP, and the status line must show the new MP value.
		Assert.Equal(Partner.maxMp - 15, Partner.mp);
		Assert.Contains("MP " + Partner.mp + "/", Player.Screen());

		Act("召喚術");
		Play.TapLabel("リメア");
		Play.Do("tap singleBtn");
		Assert.Equal("image/chara/chara_04_skill", battle.skillCutInImage.sprite.name);
		// Summoning リメア uses up the only stone, item 2.
		Assert.Equal(0, Count(2));

		Act("アイテム");
		Play.TapLabel("猛りの香");
		Assert.Contains("攻撃力が一時的に", Play.Do("tap singleBtn"));
		Assert.True(Run.itemAtk > 0);
		Play.Do("tap closeBtn");
		Act("アイテム");
		Play.TapLabel("刻水晶");
		Play.Do("tap singleBtn");
		s = Play.Do("tap closeBtn");
		// After the two item uses and a close, all five battle buttons are listed.
		foreach (string b in new[] { "攻撃", "固有スキル", "召喚術", "アイテム", "逃げる" })
		{
			Assert.Contains("(" + b + ")", s);
		}
	}

	[Fact]
	public void AnEffectsEndCanChainAnotherPlayWithItsOwnEnd()
	{
		Play.Boot();
		GameObject prefab = (GameObject)Resources.Load("KY_effects/QuestandRPGFX/prefab/slash1");
		ParticleSystemListener effect = PrefabManager.Instance.GetGameObject(prefab, Vector3.zero, Quaternion.identity).GetComponent<ParticleSystemListener>();
		int ends = 0;
		// The first end handler replaces itself and plays the effect again. Two ends within 2 s
		// show that the second play reports its own end and that the first handler does not run a
		// second time.
		effect.onPlayEnd = () =>
		{
			ends++;
			effect.onPlayEnd = () => ends++;
			effect.Play();
		};
		effect.Play();
		Play.Do("wait 2");
		Assert.Equal(2, ends);
	}

	[Fact]
	public void FleeingFailsOrReturnsToTheDungeon()
	{
		Start(p => Strong(p));
		Search(1);
		Act("逃げる");
		// The flee roll is seeded after the confirm dialog opens. Seed 2 fails the flee and seed 1
		// succeeds, which clears the monster list.
		UnityEngine.Random.InitState(2);
		Assert.Contains("逃走失敗！！", Play.Do("tap singleBtn"));
		Play.Do("tap closeBtn");
		Act("逃げる");
		UnityEngine.Random.InitState(1);
		Assert.Contains("(探索)", Play.Do("tap singleBtn"));
		Assert.Null(Run.monsterList);
	}

	[Fact]
	public void AWinRecordsTheKillsAndGivesExpGoldAndADrop()
	{
		// The kill quest is set before the boot so that the seed-346 fight updates it. That fight
		// pays 14 exp and 80G and drops item 11.
		Start(p => { Strong(p); Play.Data.killQuestList = new List<KillQuestModel> { new KillQuestModel(0, 5) }; });
		long exp = Partner.exp;
		Search(346);
		string s = Fight();
		Assert.Contains("経験値を14取得しました。", s);
		Assert.Contains("お金を80G取得しました。", s);
		Assert.Equal(80, Play.Data.money);
		Assert.Equal(exp + 14, Partner.exp);
		Assert.True(GameManager.Instance.existKilledMonster(5));
		Assert.Equal(2, Play.Data.killQuestList[0].killedTargetCount);
		Assert.Contains("猛りの香", Play.Do("tap closeBtn"));
		Assert.Equal(1, Count(11));
		Assert.Contains("(探索)", Play.Do("tap closeBtn"));
		Assert.Null(Run.monsterList);
	}

	[Fact]
	public void BeatingTheBossOpensTheNextDungeonAndItNeverReturns()
	{
		// The search count is set to 12 inside setup, so the run is saved that way and the seed-1
		// search meets the boss. Killing it records monster 6, and the same seed then no longer
		// finds it.
		Start(p => { Strong(p); GameManager.Instance.loadDungeonData().dungeonSearchCount = 12; });
		Search(1);
		Assert.Contains("朝霧の森の支配者を", Fight());
		Assert.Contains("新ダンジョン【古井戸の洞】", Play.Do("tap closeBtn"));
		Assert.Contains("経験値を", Play.Do("tap closeBtn"));
		Assert.Contains("【巻物入手】", Play.Do("tap closeBtn"));
		// Each of items 15 to 20 is granted once by the boss's scroll reward.
		Assert.All(new[] { 15, 16, 17, 18, 19, 20 }, id => Assert.Equal(1, Count(id)));
		Assert.Contains("探索を続けますか？", Play.Do("tap closeBtn"));
		// leftBtn keeps the run going, unlike rightBtn in the last-boss test, which returns to the
		// office and clears the run.
		Play.Do("tap leftBtn");
		Assert.True(GameManager.Instance.existKilledMonster(6));
		Assert.DoesNotContain("霧纏いの森王", Search(1));
	}

	[Fact]
	public void BeatingTheLastBossGivesTheSummonBook()
	{
		Start(p =>
		{
			// Dungeon 18 with boss 108 at 1 hp is placed in the run directly, so the first hit in
			// Fight wins. The large exp makes sure the partner survives.
			Strong(p, 100000000);
			MonsterModel boss = new MonsterModel(108);
			boss.hp = 1;
			GameManager.Instance.loadDungeonData().encountMonster(new List<MonsterModel> { boss });
		}, 18);
		Assert.Contains("暴走していた魔導書を", Fight());
		Assert.Equal("sound/DragonicSymphony/Winner", Bgm);
		Play.Do("tap closeBtn");
		Assert.Contains("探索を続けますか？", Play.Do("tap closeBtn"));
		Assert.Equal(1, Count(24));
		Assert.Contains("== OfficeScene ==", Play.Do("tap rightBtn"));
		Assert.Null(Run);
	}

	[Fact]
	public void ALostBattleInjuresThePartnerAndEndsTheRun()
	{
		// The partner is not strengthened, so the seed-56 fight is lost without any taps. Losing
		// sets injury, lowers love from 50 to 30 and ends the run.
		Start(p => p.love = 50);
		Search(56);
		Assert.Contains("倒れてしまいました。", Until("[Dialog]"));
		Assert.True(Partner.injury);
		Assert.Equal(30, Partner.love);
		Assert.Null(Run);
		Assert.Contains("== OfficeScene ==", Play.Do("tap closeBtn"));
	}
}
