/*
 * Checks the game's rules on the models and on GameManager directly. Most tests start a new game
 * whose partner is character 1 and then call model methods. The exception is the tutorial test,
 * which plays through screens. Random outcomes are checked as ranges, or by repeating a draw until
 * both kinds of result have appeared. Foe gives enemies so much hp and so little defence that only
 * the attacker's numbers shape the damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using C = CharacterModel.CONDITION_TYPE;
using L = CharacterModel.LOVE_TYPE;

public class DataRulesTests
{
	static GameManager GM { get { return GameManager.Instance; } }

	/// <summary>A new game on slot 1 with character `id` as its partner (Aurelle: holy, hp 48, mp 36).</summary>
	static CharacterModel NewGame(int id = 1)
	{
		Play.StartSlot();
		CharacterModel member = new CharacterModel(id);
		GM.setMember(member);
		GM.setPartner(member);
		return member;
	}

	static MonsterModel Foe(int id)
	{
		MonsterModel foe = new MonsterModel(id);
		// 9999 hp means no checked hit can kill the foe, and zero def and mag keep the foe's own
		// stats out of the damage.
		foe.hp = 9999;
		foe.def = 0;
		foe.mag = 0;
		return foe;
	}

	[Theory]
	[InlineData("ja", "アウレル", "カエリス")]
	[InlineData("en", "Aurelle", "Caelis")]
	[InlineData("zh", "奥蕾尔", "凯莉丝")]
	public void TheTutorialSummonNamesTheNewPartnerInTheGamesLanguage(string lang, string one, string other)
	{
		Play.StartSlot(null, lang);
		string screen = "";
		// Taps through the tutorial talk up to 20 times, until the summon item button appears.
		for (int i = 0; i < 20 && !screen.Contains("summonItemBtn"); i++)
		{
			Play.Do("tap CharacterButton");
			screen = Play.Do("tap footerBtn3");
		}
		Play.Do("tap summonItemBtn");
		Play.Do("tap #1");
		Play.Do("tap summonBtn");
		screen = Play.Do("wait 8");

		CharacterModel partner = Play.Data.memberDict.Values.Single();
		// The tutorial summon may give either of two characters, named in the chosen language, and
		// it leaves exactly one member, who is the partner.
		Assert.Contains(partner.getName(), new[] { one, other });
		Assert.Contains("summonResultText: " + partner.getName(), screen);
		Assert.Equal(partner.id, Play.Data.partnerId);
	}

	[Fact]
	public void EveryTableLoadsByIdInEachLanguageWithTheSameNumbers()
	{
		Play.Boot();
		string[][] names =
		{
			new[] { "アウレル", "はぐれ魔獣", "稀鉱石", "禁断の書庫" },
			new[] { "Aurelle", "Stray Beast", "Rare Metal", "Forbidden Archive" },
			new[] { "奥蕾尔", "离群魔兽", "稀有矿石", "禁断书库" },
		};
		string numbers = null;
		for (int lang = 0; lang < 3; lang++)
		{
			GM.setLanguageSetting(lang);
			CharacterTable chara = new CharacterTable(1);
			MonsterTable beast = new MonsterTable(117);
			ItemTable stone = ItemTable.getTradeStone();
			DungeonTable last = new DungeonTable(18);
			Assert.Equal(names[lang], new[] { chara.name, beast.name, stone.name, last.name });
			Assert.Equal(48, stone.id);
			Assert.Equal(4, beast.type);
			Assert.Equal(2, new MonsterTable(last.bossId).type);
			Assert.Equal(19, ItemTable.getLastBossDropItem().type);
			Assert.NotEmpty(last.monsterList);
			Assert.True(new SkillTable(999).isLoadError);
			string now = string.Join(",", chara.type, chara.dHp, chara.skill.point, beast.hp, beast.spd, stone.type, last.bossId,
				string.Join("/", last.monsterList), string.Join("/", beast.dropItemList));
			// The first language compares its number string with itself; each later one must give
			// exactly the same numbers, so only the names differ by language.
			Assert.Equal(numbers ?? now, now);
			numbers = now;
		}
	}

	[Fact]
	public void ExperienceLevelsUpToTheCapAndStatsStopAtTheirCaps()
	{
		CharacterModel m = NewGame();
		m.hp = 1;
		// 13 experience stays at level 1 with 1 left to go, so level 2 needs 14 in total.
		m.addExp(13);
		Assert.Equal(1, m.level);
		Assert.Equal(1, m.nextLevelExp);
		m.addExp(1);
		Assert.Equal(2, m.level);
		Assert.Equal(14, m.exp);
		Assert.Equal(CharacterModel.getNextLevelExp(2), m.nextLevelExp);
		// A level-up adds between 6 (24/4) and 11 (47/4) max hp and 1 to 3 magic, and it refills
		// hp.
		Assert.InRange(m.maxHp - 48, 24 / 4, 47 / 4);
		Assert.InRange(m.mag - 14, 7 / 4, 13 / 4);
		Assert.Equal(m.maxHp, m.hp);

		m.addExp(10000000);
		Assert.Equal(Common.MAX_LEVEL, m.level);
		Assert.Equal(0, m.nextLevelExp);

		// addMaxHp returns what it really added: the remainder up to 9999, then 0.
		Assert.Equal(9999 - m.maxHp, m.addMaxHp(99999));
		Assert.Equal(0, m.addMaxHp(1));
		m.addMaxMp(5000); m.addAtk(5000); m.addDef(5000); m.addMag(5000); m.addSpd(5000);
		Assert.Equal(new[] { 999, 999, 999, 999, 999 }, new[] { m.maxMp, m.atk, m.def, m.mag, m.spd });
		// Lowering 999 attack by 5000 removes only 999, so attack stops at 0.
		Assert.Equal(-999, m.addAtk(-5000));
	}

	[Fact]
	public void ConditionAndLoveFollowTheirThresholdsAndShapeTiredness()
	{
		CharacterModel m = NewGame();
		// Tiredness up to 30 is good, 31–60 normal, 61–79 hungry and 80 or more very hungry. An
		// injury overrides all of these.
		Assert.Equal(new[] { C.GOOD, C.NORMAL, C.NORMAL, C.HUNGRY, C.HUNGRY, C.VERY_HUNGRY },
			new[] { 30, 31, 60, 61, 79, 80 }.Select(t => { m.tired = t; return m.getConditionType(); }));
		m.injury = true;
		Assert.Equal(C.INJURY, m.getConditionType());
		Assert.Equal(new[] { L.NORMAL, L.FRIEND, L.FRIEND, L.LIKE, L.LIKE, L.TRUST, L.TRUST, L.LOVE },
			new[] { 30, 31, 50, 51, 70, 71, 99, 100 }.Select(l => { m.love = l; return m.getLoveType(); }));
		m.love = 90;
		// Affection is capped at 100, so at 90 an addition of 50 adds 10.
		Assert.Equal(10, m.addLove(50));

		m.love = 0;
		m.tired = 50;
		// Tiredness +10 becomes +8 at affection 0, +3 with item 34 equipped, +1 at affection 80
		// and −1 at 100. That takes tiredness from 50 to 58, 61, 62 and then 61, so −100 removes
		// only 61.
		Assert.Equal(8, m.addTired(10));
		GM.addItem(34, 1);
		GM.loadItem(34).equip(m.id);
		Assert.Same(GM.loadItem(34), m.getEquippedItem());
		Assert.Equal(3, m.addTired(10));
		m.love = 80;
		Assert.Equal(1, m.addTired(10));
		m.love = 100;
		Assert.Equal(-1, m.addTired(10));
		Assert.Equal(-61, m.addTired(-100));
	}

	[Fact]
	public void DamageFollowsCriticalMissBossElementAndMantleRules()
	{
		CharacterModel m = NewGame();
		DungeonDataModel d = new DungeonDataModel(1);
		m.atk = 100; m.mag = 100;

		MonsterModel wolf = Foe(1);
		int hit = d.attackToMonster(wolf, false);
		// With 100 attack a normal hit lands 261–314, and a critical one 339–407.
		Assert.InRange(hit, 261, 314);
		Assert.Equal(9999 - hit, wolf.hp);
		Assert.InRange(d.attackToMonster(Foe(1), true), 339, 407);

		MonsterModel boss = new MonsterModel(6);
		// Boss 6 takes just 1 from a critical attack and 1 from skill 22, so its hp drops by 2.
		Assert.Equal(1, d.attackToMonster(boss, true));
		Assert.Equal(1, d.attackSkillToMonster(boss, new SkillTable(22), true));
		Assert.Equal(new MonsterModel(6).hp - 2, boss.hp);

		// Fireball (fire, 130%): neutral, wind takes 1.5x, fire a quarter, ice half.
		SkillTable fire = new SkillTable(8);
		Assert.InRange(d.attackSkillToMonster(Foe(1), fire), 339, 408);
		Assert.InRange(d.attackSkillToMonster(Foe(13), fire), 508, 612);
		Assert.InRange(d.attackSkillToMonster(Foe(19), fire), 84, 102);
		Assert.InRange(d.attackSkillToMonster(Foe(7), fire), 169, 204);

		// Inferno (fire, 150%) from a fire monster: a fire mantle halves it, an ice one does not.
		m.mag = 0;
		MonsterModel caster = new MonsterModel(115);
		SkillTable inferno = new SkillTable(17);
		Assert.InRange(d.attackSkillToPartner(caster, inferno), 508, 610);
		GM.addItem(38, 1);
		GM.loadItem(38).equip(m.id);
		// Mantle 38 halves the fire spell. After item 39 is equipped the full range returns.
		Assert.InRange(d.attackSkillToPartner(caster, inferno), 254, 305);
		GM.addItem(39, 1);
		GM.loadItem(39).equip(m.id);
		Assert.InRange(d.attackSkillToPartner(caster, inferno), 508, 610);

		m.love = 100;
		d.equipCritical = 71;
		// At affection 100 with equipCritical 71, fifty normal attacks are all critical, yet with
		// true as the argument non-criticals still occur. At affection 0 they occur too.
		Assert.All(Enumerable.Range(0, 50), _ => Assert.True(d.isCritical(false)));
		Assert.Contains(false, Enumerable.Range(0, 200).Select(_ => d.isCritical(true)));
		m.love = 0;
		Assert.Contains(false, Enumerable.Range(0, 200).Select(_ => d.isCritical(false)));

		BattleCharacter target = Host.CreateObject("foe", typeof(BattleCharacter)).GetComponent<BattleCharacter>();
		target.monster = Foe(1);
		m.tired = 0;
		// A rested partner never misses an ordinary foe in 100 tries, an injured one always
		// misses, and against the boss the results vary.
		Assert.DoesNotContain(true, Enumerable.Range(0, 100).Select(_ => d.isMiss(target)));
		m.injury = true;
		Assert.True(d.isMiss(target));
		m.injury = false;
		target.monster = boss;
		List<bool> misses = Enumerable.Range(0, 100).Select(_ => d.isMiss(target)).ToList();
		Assert.Contains(true, misses);
		Assert.Contains(false, misses);

		// A cure heals 6 x magic x point / 100, whether or not the point is a whole hundred.
		SkillTable cure = new SkillTable(1);
		cure.point = 150;
		// 6 × 10 × 150 / 100 = 90.
		Assert.Equal(90, cure.getCure(10));
	}

	[Fact]
	public void EachItemUseSpendsOneAndARefusalKeepsIt()
	{
		CharacterModel m = NewGame();
		foreach (int id in new[] { 4, 10, 17, 21, 22, 11, 23 })
		{
			GM.addItem(id, 2);
		}
		int Count(int id) => GM.loadItem(id).haveCount;
		string Use(int id, DungeonDataModel dungeon = null) => GM.loadItem(id).use(m, dungeon);
		const string noNeed = "回復の必要がありません。";

		// Item 1 gives no message and is not spent.
		Assert.Equal("", Use(1));
		Assert.Equal(1, Count(1));
		Assert.Contains(noNeed, Use(4));
		Assert.Equal(2, Count(4));
		m.addHp(-20);
		// Item 4 heals exactly the 20 hp missing and uses one of the two.
		Assert.EndsWith("HPが20回復しました。", Use(4));
		Assert.Equal(1, Count(4));
		m.addHp(-99); m.mp = 0;
		Use(10);
		// From drained hp and zero mp, item 10 leaves both at 30% of their maxima (integer
		// division).
		Assert.Equal((m.maxHp * 30 / 100, m.maxMp * 30 / 100, 1), (m.hp, m.mp, Count(10)));

		int atk = m.atk;
		Use(17);
		Assert.InRange(m.atk - atk, 1, 3);
		m.atk = 999;
		// At the 999 attack cap, item 17 is refused and kept.
		Assert.Contains("攻撃力は上限に到達しています。", Use(17));
		Assert.Equal(1, Count(17));

		m.addHp(999); m.addMp(999);
		Assert.Contains(noNeed, Use(21));
		m.setInjury(true);
		Assert.EndsWith("負傷状態が治りました。", Use(21));
		Assert.Equal((false, 1), (m.injury, Count(21)));

		m.tired = 40;
		// Item 22 is refused at tiredness 40, used at 90, and then clears tiredness to 0.
		Assert.Contains(noNeed, Use(22));
		m.tired = 90;
		Assert.EndsWith("HP/MP/状態が完全回復しました。", Use(22));
		Assert.Equal((0, 1), (m.tired, Count(22)));

		DungeonDataModel d = new DungeonDataModel(1);
		string first = Use(11, d);
		Assert.InRange(d.itemAtk, 20, 40);
		Assert.Equal("攻撃力が一時的に" + d.itemAtk + "上昇しました。", first);
		// A second use recasts the boost with a new 20–40 value instead of stacking it, and spends
		// the last item.
		Assert.StartsWith("攻撃力強化の魔術をかけ直し", Use(11, d));
		Assert.InRange(d.itemAtk, 20, 40);
		Assert.Equal(0, Count(11));
		// Meeting monsters ends the temporary attack boost, so the plus attack returns to 0.
		d.encountMonster(new List<MonsterModel>());
		Assert.Equal(0, d.getPlusAtk());

		Assert.Contains("刻水晶", Use(23, d));
		Assert.Equal(1, Count(23));
	}

	[Fact]
	public void AQuestClearsAtItsTargetCountAndPaysGoldOrTradeStonesOnce()
	{
		NewGame();
		GM.refreshKillQuestList(DateTime.Now);
		// A refreshed list always holds the three requests 0, 1 and 2, each targeting a monster of
		// dungeon 1.
		Assert.Equal(new[] { 0, 1, 2 }, Play.Data.killQuestList.Select(q => q.id));
		Assert.All(Play.Data.killQuestList, q => Assert.Contains(q.getTarget().id, new DungeonTable(1).monsterList));

		SummonScene scene = (SummonScene)UnityEngine.Object.FindObjectOfType(typeof(SummonScene));
		bool gold = false, stones = false;
		// Requests are drawn until both reward kinds have been seen, with at most 100 tries.
		for (int i = 0; i < 100 && !(gold && stones); i++)
		{
			KillQuestModel q = new KillQuestModel(0, 1);
			Assert.InRange(q.targetCount, 3, 10);
			for (int k = 1; k < q.targetCount; k++)
			{
				// One kill short of the target is made with monster 1, so the kill of monster 2
				// shows that other monsters do not count. The next kill of monster 1 clears the
				// request.
				q.updateStatus(1);
			}
			q.updateStatus(2);
			Assert.Equal((int)KillQuestModel.QUEST_STATUS.NOT_CLEAR, q.status);
			q.updateStatus(1);
			Assert.Equal((int)KillQuestModel.QUEST_STATUS.CLEAR, q.status);

			int money = Play.Data.money, held = GM.loadItem(48)?.haveCount ?? 0;
			q.showQuestRewardDialog(scene.canvas, scene.gameObject);
			// Opening the reward twice pays once and leaves the request reported.
			q.showQuestRewardDialog(scene.canvas, scene.gameObject);
			Assert.Equal((int)KillQuestModel.QUEST_STATUS.CLEARED, q.status);
			if (q.getReward() == null)
			{
				gold = true;
				// A gold reward is 1050–1100. A stone reward is 3–7 of item 48, the trade stone.
				Assert.InRange(q.rewardCount, 1050, 1100);
				Assert.Equal((money + q.rewardCount, held), (Play.Data.money, GM.loadItem(48)?.haveCount ?? 0));
			}
			else
			{
				stones = true;
				Assert.InRange(q.rewardCount, 3, 7);
				Assert.Equal((money, held + q.rewardCount), (Play.Data.money, GM.loadItem(48).haveCount));
			}
		}
		Assert.True(gold && stones);
	}

	[Fact]
	public void EachSummonItemDrawsFromItsOwnPool()
	{
		NewGame();
		SQLiteManager sql = SQLiteManager.Instance;
		List<DataRow> rows = sql.getDataTable("character").Rows;
		for (int type = 1; type <= 3; type++)
		{
			// Summon items 13, 14 and 15 draw only characters of types 1, 2 and 3. Forty draws
			// must hit every character of that type.
			List<CharacterTable> drawn = Enumerable.Range(0, 40).Select(_ => sql.getSummonCharacter(12 + type)).ToList();
			Assert.All(drawn, c => Assert.Equal(type, c.type));
			Assert.Equal(rows.Count(r => (int)r["type"] == type), drawn.Select(c => c.id).Distinct().Count());
		}
		// Item 19 draws from all three types.
		Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 60).Select(_ => sql.getSummonCharacter(19).type).Distinct().OrderBy(t => t));

		GM.addItem(24, 1);
		GM.summon(new ItemTable(1));
		GM.summon(new ItemTable(24));
		// The summon spends item 1 but leaves item 24 at its count of 1.
		Assert.Equal((0, 1), (GM.loadItem(1).haveCount, GM.loadItem(24).haveCount));
	}
}
