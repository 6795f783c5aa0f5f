/*
 * Tracks the state of one dungeon run: the partner character, bonuses from its equipped item,
 * temporary item buffs, the current encounter's monsters and a search counter. Battle methods
 * compute random damage from attack or magic against defense or magic. They scale it for critical
 * hits, skill power, mantles and element matchups, then write it to the monster or to the partner.
 * Each change to the run is saved through GameManager.setDungeonData. Partner HP and tiredness
 * change through CharacterModel methods, which save the character themselves. Bosses lose exactly
 * 1 HP from each monster-targeted attack path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DungeonDataModel {

	/// <summary>
	/// Bonuses from the partner's equipped item, fixed when the run is created. At most one of them
	/// is nonzero, because only one item is looked up.
	/// </summary>
	public int equipAtk;
	public int equipDef;
	public int equipMag;
	public int equipSpd;
	public int equipCritical;
	/// <summary>
	/// Temporary buffs from used items, reset to zero at each encounter.
	/// </summary>
	public int itemAtk;
	public int itemDef;
	public int itemMag;
	public int itemSpd;
	public int dungeonSearchCount;
	public int dungeonId;
	public List<MonsterModel> monsterList;
	public int droppedItemId;

	/// <summary>
	/// Excluded from serialization. The constructor fills it from GameManager.loadPartner.
	/// </summary>
	[System.NonSerialized]
	public CharacterModel partner;
	
	/// <summary>
	/// Reads the partner's equipped item and copies its point value into the matching equip bonus.
	/// Other item types, or no item, leave all bonuses at zero.
	/// </summary>
	public DungeonDataModel(int dungeonId) {
		this.partner = GameManager.Instance.loadPartner();
		var equippedItem = this.partner.getEquippedItem();
		if (equippedItem != null) {
			var table = equippedItem.getTable();
			switch (table.type) {
				case (int)ItemModel.ITEM_TYPE.EQUIP_ATK: // 力の腕輪
					this.equipAtk = table.getPoint();
					break;
				case (int)ItemModel.ITEM_TYPE.EQUIP_DEF: // ガードヘッダー
					this.equipDef = table.getPoint();
					break;
				case (int)ItemModel.ITEM_TYPE.EQUIP_MAG: // 魔砂の結晶
					this.equipMag = table.getPoint();
					break;
				case (int)ItemModel.ITEM_TYPE.EQUIP_SPD: // スピードの足輪
					this.equipSpd = table.getPoint();
					break;
				case (int)ItemModel.ITEM_TYPE.EQUIP_CRITICAL: // クロスの杖
					this.equipCritical = table.getPoint();
					break;
				default:
					break;
			}
		}
		this.dungeonId = dungeonId;
	}
	
	/// <summary>
	/// Drops the encounter's monster list and saves. The item buffs stay until the next encounter
	/// resets them.
	/// </summary>
	public void clearMonster() {
		this.monsterList = null;
		GameManager.Instance.setDungeonData(this);
	}
	
	// エンカウント時のモンスター情報をセットする
	public void encountMonster(List<MonsterModel> monsterList) {
		// Clears the item buffs so they last for one encounter only.
		this.itemAtk = 0;
		this.itemDef = 0;
		this.itemMag = 0;
		this.itemSpd = 0;
		this.monsterList = monsterList;
		GameManager.Instance.setDungeonData(this);
	}
	
	/// <summary>
	/// Replaces the value instead of adding to it, so a second item of the same kind does not
	/// stack.
	/// </summary>
	public void addItemAtk(int atk) {
		this.itemAtk = atk;
		GameManager.Instance.setDungeonData(this);
	}
	
	public void addItemDef(int def) {
		this.itemDef = def;
		GameManager.Instance.setDungeonData(this);
	}
	
	public void addItemMag(int mag) {
		this.itemMag = mag;
		GameManager.Instance.setDungeonData(this);
	}
	
	public void addItemSpd(int spd) {
		this.itemSpd = spd;
		GameManager.Instance.setDungeonData(this);
	}

	/// <summary>
	/// The plus values combine equipment and item buffs. The totals below add them to the partner's
	/// current stats.
	/// </summary>
	public int getPlusAtk() {
		return this.equipAtk + this.itemAtk;
	}
	
	public int getPlusDef() {
		return this.equipDef + this.itemDef;
	}
	
	public int getPlusMag() {
		return this.equipMag + this.itemMag;
	}
	
	public int getPlusSpd() {
		return this.equipSpd + this.itemSpd;
	}

	public int getTotalAtk() {
		return this.partner.atk + this.getPlusAtk();
	}
	
	public int getTotalDef() {
		return this.partner.def + this.getPlusDef();
	}

	public int getTotalMag() {
		return this.partner.mag + this.getPlusMag();
	}
	
	public int getTotalSpd() {
		return this.partner.spd + this.getPlusSpd();
	}

	// クリティカル判定
	public bool isCritical(bool isMonster) {
		// 装備により判定
		int rand = UnityEngine.Random.Range(0, 100);
		// Rolls 0..99 and succeeds above 90, so monsters land a critical 9% of the time. The
		// partner adds its equip critical bonus, plus 5/10/15/20 for friend/like/trust/love. For
		// example, bonus 5 with like needs a roll of 76 or more, which is 24%.
		if (!isMonster) {
			// キャラは親密度も加算
			rand += this.equipCritical;
		
			switch(this.partner.getLoveType()) {
				case CharacterModel.LOVE_TYPE.NORMAL:
					break;
				case CharacterModel.LOVE_TYPE.FRIEND:
					rand += 5;
					break;
				case CharacterModel.LOVE_TYPE.LIKE:
					rand += 10;
					break;
				case CharacterModel.LOVE_TYPE.TRUST:
					rand += 15;
					break;
				case CharacterModel.LOVE_TYPE.LOVE:
					rand += 20;
					break;
			}
		}
		return rand > 90;
	}
	
	// 自分からの攻撃のミス判定
	public bool isMiss(BattleCharacter target) {
		// Attacks on the partner miss 10% of the time. Attacks on a boss miss 50% of the time
		// whatever the condition. Otherwise the partner's condition decides: good never misses,
		// normal misses 10%, hungry 30%, very hungry 70%, and injured always misses.
		if (target.isPartner) {
			return UnityEngine.Random.Range(0, 100) >= 90;
		} else {
			MonsterModel monster = target.monster;
			if (monster != null && monster.getTable().type == (int)MonsterModel.TYPE.BOSS) {
				// ボスはミスしやすい
				return UnityEngine.Random.Range(0, 100) >= 50;
			}
		
			switch(this.partner.getConditionType()) {
				case CharacterModel.CONDITION_TYPE.GOOD:
					return false;
				case CharacterModel.CONDITION_TYPE.NORMAL:
					return UnityEngine.Random.Range(0, 100) >= 90;
				case CharacterModel.CONDITION_TYPE.HUNGRY:
					return UnityEngine.Random.Range(0, 100) >= 70;
				case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
					return UnityEngine.Random.Range(0, 100) >= 30;
				case CharacterModel.CONDITION_TYPE.INJURY:
					// 怪我だと絶対に攻撃できない
					return true;
			}
			return false;
		}
	}
	
	public void setDroppedItemId(int itemId) {
		this.droppedItemId = itemId;
		GameManager.Instance.setDungeonData(this);
	}
	
	// ダンジョン探索回数を増やす
	public void incrementSearchCount() {
		// Each search adds 5 tiredness before addTired's adjustments. For example, a partner at
		// normal affection gains 3, and one at love gains -1.
		this.dungeonSearchCount++;
		this.partner.addTired(5);	// 探索による疲労加算
		GameManager.Instance.setDungeonData(this);
	}

	// 通常攻撃
	public int attackToMonster(MonsterModel target, bool isCritical) {
		// Bosses lose exactly 1 HP, and the rest of the calculation, including the critical flag,
		// is skipped.
		if (target.getTable().type == (int)MonsterModel.TYPE.BOSS) {
			// ボスはダメージ固定1
			target.hp--;
			if (target.hp < 0) {
				target.hp = 0;
			}
			GameManager.Instance.setDungeonData(this);
			return 1;
		}
	
		// Damage is 2.5–3× attack minus 1.0–1.7× the monster's defense, truncated, plus a bonus
		// from attack/10+1 to attack/10+4. Example: attack 100 against defense 50 gives about
		// 165–250, plus 11–14. A critical hit first raises attack to 130.
		int _atk = this.getTotalAtk();
		// クリティカル
		if (isCritical) {
			_atk = (int)(_atk * 1.3f);
		}
			
		int damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * _atk - UnityEngine.Random.Range(1.0f, 1.7f) * target.def);
		var bottom = (_atk / 10);
		damage += UnityEngine.Random.Range(bottom + 1, bottom + 5);
		// 最大値
		if (damage > 99999) {
			damage = 99999;
		} else if (damage < 0) {
			damage = 0;
		}
		target.hp -= damage;
		if (target.hp < 0) {
			target.hp = 0;
		}
		
		GameManager.Instance.setDungeonData(this);
		
		return damage;
	}
	
	// 爪など
	public int attackSkillToMonster(MonsterModel target, SkillTable skill) {
		// These overloads pass no critical flag and no summon character to the full version.
		return attackSkillToMonster (target, skill, false);
	}
	
	// 召喚獣
	public int attackSkillToMonster(MonsterModel target, SkillTable skill, CharacterModel summonChara) {
		return attackSkillToMonster (target, skill, false, summonChara);
	}
	
	// 自分からスキル攻撃
	public int attackSkillToMonster(MonsterModel target, SkillTable skill, bool isCritical) {
		return attackSkillToMonster(target, skill, isCritical, null);
	}
	
	// 自分からスキル攻撃
	public int attackSkillToMonster(MonsterModel target, SkillTable skill, bool isCritical, CharacterModel summonChara) {
		// The boss check comes before the summon dispatch, so summoned attacks on bosses also deal
		// 1.
		if (target.getTable().type == (int)MonsterModel.TYPE.BOSS) {
			// ボスはダメージ固定1
			target.hp--;
			if (target.hp < 0) {
				target.hp = 0;
			}
			GameManager.Instance.setDungeonData(this);
			return 1;
		}
		
		// 召喚獣攻撃
		if (summonChara != null) {
			return this.attackSummonSkillToMonster(target, skill, isCritical, summonChara);
		}
				
		int _atk = this.getTotalAtk();
		// クリティカル
		if (isCritical) {
			_atk = (int)(_atk * 1.3f);
		}
			
		int damage = 0;
		int bottom = _atk / 10;
		// The skill type picks the base: attack against the monster's defense, magic against its
		// magic, or the average of attack and magic against its magic. The bottom bonus follows
		// the chosen base. The critical multiplier applies only to attack, so magic skills feel it
		// only through the average.
		switch (skill.type) {
			case (int)SkillTable.SKILL_ACTION_TYPE.ATK: // 力スキル
				damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * _atk - UnityEngine.Random.Range(1.0f, 1.7f) * target.def);
				break;
			case (int)SkillTable.SKILL_ACTION_TYPE.MAG: // 魔スキル
			case (int)SkillTable.SKILL_ACTION_TYPE.MAG_ALL: // 自動回復スキル
				// 魔力ベース
				int mag = this.getTotalMag();
				bottom = mag / 10;
				damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * mag - UnityEngine.Random.Range(1.0f, 1.7f) * target.mag);
				break;
			case (int)SkillTable.SKILL_ACTION_TYPE.ATK_MAG: // 力魔スキル
				// 力魔の平均
				int both = (_atk + this.getTotalMag()) / 2;
				bottom = both / 10;
				damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * both - UnityEngine.Random.Range(1.0f, 1.7f) * target.mag);
				break;
		}
		// Skill point acts as a percentage in integer math, so 120 damage with point 150 becomes
		// 180. Negatives are then floored before the element check.
		damage += UnityEngine.Random.Range(bottom + 1, bottom + 5);
		// スキルの威力
		damage = damage * skill.point / 100;
		
		if (damage < 0) {
			damage = 0;
		}
		
		// 相性判定
		damage = this.damageElement (damage, this.partner.getTable().element, target.getTable().element, skill);
		
		// 最大値
		if (damage > 99999) {
			damage = 99999;
		}
		target.hp -= damage;
		if (target.hp < 0) {
			target.hp = 0;
		} else if (target.getTable().hp < target.hp) {
			target.hp = target.getTable().hp;
		}

		GameManager.Instance.setDungeonData(this);
		return damage;
	}
	
	// Summonで召喚したモンスター使用スキル攻撃
	public int attackSummonSkillToMonster(MonsterModel target, SkillTable skill, bool isCritical, CharacterModel summonChara) {
		if (target.getTable().type == (int)MonsterModel.TYPE.BOSS) {
			// ボスはダメージ固定1
			target.hp--;
			if (target.hp < 0) {
				target.hp = 0;
			}
			GameManager.Instance.setDungeonData(this);
			return 1;
		}
		
		// Summoned attacks use the summon character's own attack and magic, with no equipment or
		// item buffs. Its table element feeds the element check.
		int _atk = summonChara.atk;
		int _mag = summonChara.mag;
			
		int damage = 0;
		int bottom = _atk / 10;
		switch (skill.type) {
			case (int)SkillTable.SKILL_ACTION_TYPE.ATK: // 力スキル
				damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * _atk - UnityEngine.Random.Range(1.0f, 1.7f) * target.def);
				break;
			case (int)SkillTable.SKILL_ACTION_TYPE.MAG: // 魔スキル
			case (int)SkillTable.SKILL_ACTION_TYPE.MAG_ALL: // 自動回復スキル
				// 魔力ベース
				bottom = _mag / 10;
				damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * _mag - UnityEngine.Random.Range(1.0f, 1.7f) * target.mag);
				break;
			case (int)SkillTable.SKILL_ACTION_TYPE.ATK_MAG: // 力魔スキル
				// 力魔の平均
				int both = (_atk + _mag) / 2;
				bottom = both / 10;
				damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * both - UnityEngine.Random.Range(1.0f, 1.7f) * target.mag);
				break;
		}
		damage += UnityEngine.Random.Range(bottom + 1, bottom + 5);
		// スキルの威力
		damage = damage * skill.point / 100;
		
		if (damage < 0) {
			damage = 0;
		}
		
		// 相性判定
		damage = this.damageElement (damage, summonChara.getTable().element, target.getTable().element, skill);

		// 最大値
		if (damage > 99999) {
			damage = 99999;
		}
		target.hp -= damage;
		if (target.hp < 0) {
			target.hp = 0;
		} else if (target.getTable().hp < target.hp) {
			target.hp = target.getTable().hp;
		}

		GameManager.Instance.setDungeonData(this);
		return damage;
	}
	
	// 自分から味方への回復魔法
	public int cureToMonster(SkillTable skill, int mag, MonsterModel monster) {
		// Only cure skills apply. The heal comes from SkillTable.getCure with the given magic, and
		// monster HP is clamped to the table HP. The return value is the unclamped amount.
		if (skill.type != (int)SkillTable.SKILL_ACTION_TYPE.CURE) {
			return 0;
		}
		int damage = skill.getCure(mag);
		monster.hp = monster.hp + damage;
		if (monster.hp < 0) {
			monster.hp = 0;
		} else if (monster.getTable().hp < monster.hp) {
			monster.hp = monster.getTable().hp;
		}
		GameManager.Instance.setDungeonData(this);
		return damage;
	}
	
	// モンスターから味方への回復魔法
	public int cureToPartner(SkillTable skill, CharacterModel summonChara) {
		// 召喚獣の魔力
		int mag;
		// Uses the summon character's magic when one is given, and otherwise the partner's base
		// magic without buffs. addHp clamps to max HP and saves the partner. The return value is
		// the clamped heal, not the change actually applied.
		if (summonChara != null) {
			mag = summonChara.mag;
		} else {
			mag = this.partner.mag;
		}
		
		if (skill.type != (int)SkillTable.SKILL_ACTION_TYPE.CURE) {
			// 回復魔法以外は無効
			return 0;
		}
		int damage = skill.getCure(mag);
		
		// 最大値
		if (damage > 99999) {
			damage = 99999;
		} else if (damage < 0) {
			damage = 0;
		}
		
		this.partner.addHp(damage);
		
		return damage;
	}

	// モンスターから攻撃
	public int attackToPartner(MonsterModel from, bool isCritical) {
		// A monster's normal attack uses the monster's current attack against the partner's total
		// defense, with the same ranges as attacks on monsters. addHp floors partner HP at 0 and
		// saves it.
		int _atk = from.atk;
		// クリティカル
		if (isCritical) {
			_atk = (int)(_atk * 1.3f);
		}
		
		int damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * _atk - UnityEngine.Random.Range(1.0f, 1.7f) * this.getTotalDef());
		var bottom = _atk / 10;
		damage += UnityEngine.Random.Range(bottom + 1, bottom + 5);
		// 最大値
		if (damage > 99999) {
			damage = 99999;
		} else if (damage < 0) {
			damage = 0;
		}
		this.partner.addHp(-damage);
		
		return damage;
	}
	
	public int attackSkillToPartner(MonsterModel from, SkillTable skill) {
		int damage = 0;
		// Monster skills use the monster table's attack and magic, not the instance values. The
		// partner defends with total defense for attack skills and total magic for the others.
		int _atk = from.getTable().atk;
		int bottom = _atk / 10;
		switch (skill.type) {
			case (int)SkillTable.SKILL_ACTION_TYPE.ATK: // 力スキル
				damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * _atk - UnityEngine.Random.Range(1.0f, 1.7f) * this.getTotalDef());
				break;
			case (int)SkillTable.SKILL_ACTION_TYPE.MAG: // 魔スキル
			case (int)SkillTable.SKILL_ACTION_TYPE.MAG_ALL: // 自動回復スキル
				// 魔力ベース
				int mag = from.getTable().mag;
				bottom = mag / 10;
				damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * mag - UnityEngine.Random.Range(1.0f, 1.7f) * this.getTotalMag());
				break;
			case (int)SkillTable.SKILL_ACTION_TYPE.ATK_MAG: // 力魔スキル
				// 力魔の平均
				int both = (_atk + from.getTable().mag) / 2;
				bottom = both / 10;
				damage = (int)(UnityEngine.Random.Range(2.5f, 3f) * both - UnityEngine.Random.Range(1.0f, 1.7f) * this.getTotalMag());
				break;
		}
		// Damage is then multiplied by hit count and point percent, for example 200 × 2 × 150 /
		// 100 = 600. A matching mantle halves that to 300 before the element check.
		damage += UnityEngine.Random.Range(bottom + 1, bottom + 5);
		// スキルの回数と威力
		damage = damage * skill.count * skill.point / 100;
		if (this.isElementMantle(skill.element)) {
			// 属性に対応したマントをつけていると半減
			damage /= 2;
		}
		
		if (damage < 0) {
			damage = 0;
		}
				
		// 相性判定
		damage = this.damageElement (damage, from.getTable().element, this.partner.getTable().element, skill);
		
		// 最大値
		if (damage > 99999) {
			damage = 99999;
		}
		
		this.partner.addHp(-damage);
		
		return damage;
	}
	
	/// <summary>
	/// True only when the equipped item is the mantle type for the given element. NONE and unknown
	/// elements never match.
	/// </summary>
	private bool isElementMantle(int damageElement) {
		var equippedItem = this.partner.getEquippedItem();
		if (equippedItem == null) {
			return false;
		}
		
		switch (damageElement) {
			case (int)GameDataModel.ELEMENT_TYPE.FIRE:
				if (equippedItem.getTable().type == (int)ItemModel.ITEM_TYPE.EQUIP_MANTLE_FIRE) {
					return true;
				}
				break;
			case (int)GameDataModel.ELEMENT_TYPE.ICE:
				if (equippedItem.getTable().type == (int)ItemModel.ITEM_TYPE.EQUIP_MANTLE_ICE) {
					return true;
				}
				break;
			case (int)GameDataModel.ELEMENT_TYPE.WIND:
				if (equippedItem.getTable().type == (int)ItemModel.ITEM_TYPE.EQUIP_MANTLE_WIND) {
					return true;
				}
				break;
			case (int)GameDataModel.ELEMENT_TYPE.THUNDER:
				if (equippedItem.getTable().type == (int)ItemModel.ITEM_TYPE.EQUIP_MANTLE_THUNDER) {
					return true;
				}
				break;
			case (int)GameDataModel.ELEMENT_TYPE.DARK:
				if (equippedItem.getTable().type == (int)ItemModel.ITEM_TYPE.EQUIP_MANTLE_DARK) {
					return true;
				}
				break;
			case (int)GameDataModel.ELEMENT_TYPE.HOLY:
				if (equippedItem.getTable().type == (int)ItemModel.ITEM_TYPE.EQUIP_MANTLE_HOLY) {
					return true;
				}
				break;
		}
		return false;
	}

	/// <summary>
	/// The result depends on the skill's element and the target's element. A target of the same
	/// element (other than NONE) takes a quarter, a skill strong against the target deals 1.5×, and
	/// a target strong against the skill takes half. Example: 100 fire damage to a wind monster
	/// becomes 150, and to an ice monster becomes 50.
	/// </summary>
	private int damageElement(int damage, int fromElement, int toElement, SkillTable skill) {
		if (toElement == skill.element && skill.element != (int)GameDataModel.ELEMENT_TYPE.NONE) {
			damage = (int)(damage * 0.25f);
		} else if (GameDataModel.weakSkill(skill.element, toElement)) {
			// 属性的にスキルが弱点
			damage = (int)(damage * 1.5f);
		} else if (GameDataModel.weakSkill(toElement, skill.element)) {
			damage = (int)(damage * 0.5f);
		}
		return damage;
	}
}
