/*
 * Holds one party character's saved stats and status. Every change goes through clamped add
 * methods, and each of them passes the updated object back to GameManager via setMember. Base
 * stats and level-up growth come from a CharacterTable looked up by id and built on first use.
 * Level, experience, tiredness and affection feed the condition and affection tiers that the
 * combat code reads. The trip fields record an end time and a destination, and tripRemainSecond
 * measures the end time against a clock the caller supplies.
 */
using System;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

[Serializable]
public class CharacterModel {

	/// <summary>
	/// Cached table for the Japanese branch of getTable. It is excluded from serialization, so it
	/// is built again on first use after loading.
	/// </summary>
	[System.NonSerialized]
	CharacterTable table;

	// 通常は言語別になるようになっている
	[System.NonSerialized]
	CharacterTable table_en;

	// 通常は言語別になるようになっている
	[System.NonSerialized]
	CharacterTable table_cn;

	public enum CHARA_TYPE {
		HOME,
		GOOD,
		NEUTRAL,
		EVIL,
		BONUS
	}
	
	public enum CONDITION_TYPE {
		GOOD,
		NORMAL,
		HUNGRY,
		VERY_HUNGRY,
		INJURY
	}
	
	public enum LOVE_TYPE {
		NORMAL,
		FRIEND,
		LIKE,
		TRUST,
		LOVE
	}

	public int id;
	private string demiName;
	public int level;
	public int maxHp;
	public int maxMp;
	public int hp;
	public int mp;
	public int atk;
	public int def;
	public int mag;
	public int spd;
	public int tired;
	public bool injury;
	public int love;
	public long exp;
	public long nextLevelExp;
	/// <summary>
	/// Null means no trip is in progress, and tripRemainSecond then reports zero.
	/// </summary>
	public DateTime? tripEndTime;

	public int tripDungeonId;
	public bool isRestTrip;
	public int notifyId;

	/// <summary>
	/// Starts at level 1, copies every stat from the table's base values and fills current HP and
	/// MP to their maxima.
	/// </summary>
	public CharacterModel(int charaId) {
		this.id = charaId;
			
		CharacterTable table = this.getTable();
		this.demiName = table.name;
		this.level = 1;
		this.maxHp = table.dHp;
		this.maxMp = table.dMp;
		this.hp = this.maxHp;
		this.mp = this.maxMp;
		this.atk = table.dAtk;
		this.mag = table.dMag;
		this.def = table.dDef;
		this.spd = table.dSpd;
		
		this.nextLevelExp = getNextLevelExp (level);
	}
	
	/// <summary>
	/// Quadratic curve truncated to a whole number. Level 1 needs (2²)×3.5 = 14, and level 2 needs
	/// 9×3.5 = 31.5, stored as 31.
	/// </summary>
	public static long getNextLevelExp(int level) {
		// 経験値指数増加
		return (long)(Math.Pow((level + 1), 2) * 3.5);
	}
	
	/// <summary>
	/// nextLevelExp holds the experience still missing for the next level, so the loop spends the
	/// gain one level at a time. Trace from level 1 with 14 missing and a gain of 20: the character
	/// reaches level 2, exp becomes 14, 6 is left and 31 is now missing. Then 6 &lt; 31, so 25
	/// remain missing and exp ends at 20.
	/// </summary>
	public void addExp(long addExp) {
		while (true) {
			if (addExp >= nextLevelExp) {
				if (level < Common.MAX_LEVEL) {
					// 成長処理
					level++;
					exp += nextLevelExp;
					
					addExp -= nextLevelExp;
					this.nextLevelExp = getNextLevelExp (level);
					// Each stat gains a quarter of a random integer from half its base up to just
					// under the base. For example, base 40 gives 20..39 and then 5..9. HP and MP
					// refill after their maxima grow.
					this.addMaxHp(UnityEngine.Random.Range(this.getTable().dHp / 2, this.getTable().dHp) / 4);
					this.hp = this.maxHp;
					this.addMaxMp(UnityEngine.Random.Range(this.getTable().dMp / 2, this.getTable().dMp) / 4);
					this.mp = this.maxMp;
					this.addAtk(UnityEngine.Random.Range(this.getTable().dAtk / 2, this.getTable().dAtk) / 4);
					this.addDef(UnityEngine.Random.Range(this.getTable().dDef / 2, this.getTable().dDef) / 4);
					this.addMag(UnityEngine.Random.Range(this.getTable().dMag / 2, this.getTable().dMag) / 4);
					this.addSpd(UnityEngine.Random.Range(this.getTable().dSpd / 2, this.getTable().dSpd) / 4);

					// Reports the achievement at full progress once the level cap is reached. It
					// is skipped when GameManager.IsChina is true, and also unless the achievement
					// is found and still locked.
					if (level >= Common.MAX_LEVEL && !GameManager.IsChina()) {
						// Google PlayGames実績達成
						Achievement ach = PlayGamesPlatform.Instance.GetAchievement("YOUR_ACHIEVEMENT_ID");
						if (ach != null && !ach.IsUnlocked) {
							PlayGamesPlatform.Instance.ReportProgress("YOUR_ACHIEVEMENT_ID", 100.0f, (success) => {
							});
						}
					}
					
				} else {
					// At the level cap, the remaining need is added to exp and nextLevelExp drops
					// to zero. Whatever is left of the gain is not kept.
					exp += nextLevelExp;
					nextLevelExp = 0;
					break;
				}
			} else {
				nextLevelExp -= addExp;
				exp += addExp;
				break;
			}
		}
		GameManager.Instance.setMember(this);
	}
	
	/// <summary>
	/// Clamps HP to 0..maxHp and returns the change actually applied, which can be smaller than the
	/// request.
	/// </summary>
	public int addHp(int hp) {
		int befHp = this.hp;
		this.hp = this.hp + hp;
		if (this.hp > maxHp) {
			this.hp = maxHp;
		} else if (this.hp < 0) {
			this.hp = 0;
		}
		GameManager.Instance.setMember(this);
		return this.hp - befHp;
	}
	
	public int addMp(int mp) {
		int befMp = this.mp;
		this.mp = this.mp + mp;
		if (this.mp > maxMp) {
			this.mp = maxMp;
		} else if (this.mp < 0) {
			this.mp = 0;
		}
		GameManager.Instance.setMember(this);
		return this.mp - befMp;
	}
	
	public void setInjury(bool injury) {
		this.injury = injury;
		GameManager.Instance.setMember(this);
	}
	
	/// <summary>
	/// Only increases are adjusted. An equipped item of the tired-economy type scales the amount to
	/// its point percent, then affection subtracts 2, 4 or 6. With point 50 and LIKE, a gain of 5
	/// becomes 2 and then 0. Under LOVE a gain of 5 becomes -1 and lowers tiredness. The result is
	/// clamped to 0..100.
	/// </summary>
	public int addTired(int tired) {
		int befTired = this.tired;
		if (tired > 0) {
			// 幸せの食卓の効果
			var item = this.getEquippedItem();
			if (item != null && item.getTable().type == (int)ItemModel.ITEM_TYPE.EQUIP_TIRED_ECONOMY) {
				tired = tired * item.getTable().getPoint() / 100;
			}
			// 親密度による効果
			switch(this.getLoveType()) {
			case LOVE_TYPE.NORMAL:
			case LOVE_TYPE.FRIEND:
			case LOVE_TYPE.LIKE:
				tired -= 2;
				break;
			case LOVE_TYPE.TRUST:
				tired -= 4;
				break;
			case LOVE_TYPE.LOVE:
				tired -= 6;
				break;
			}
		}
		
		this.tired = this.tired + tired;
		if (this.tired > 100) {
			this.tired = 100;
		} else if (this.tired < 0) {
			this.tired = 0;
		}
		GameManager.Instance.setMember(this);
		return this.tired - befTired;
	}
	
	/// <summary>
	/// Affection is clamped to 0..100, and the return value is the change actually applied.
	/// </summary>
	public int addLove(int love) {
		int befLove = this.love;
		this.love = this.love + love;
		if (this.love > 100) {
			this.love = 100;
		} else if (this.love < 0) {
			this.love = 0;
		}
		GameManager.Instance.setMember(this);
		return this.love - befLove;
	}
	
	/// <summary>
	/// Max HP is capped at 9999. The other stat adders below cap at 999, and all of them floor at
	/// 0.
	/// </summary>
	public int addMaxHp(int maxHp) {
		int befMaxHp = this.maxHp;
		this.maxHp = this.maxHp + maxHp;
		if (this.maxHp > 9999) {
			this.maxHp = 9999;
		} else if (this.maxHp < 0) {
			this.maxHp = 0;
		}
		GameManager.Instance.setMember(this);
		return this.maxHp - befMaxHp;
	}
	
	public int addMaxMp(int maxMp) {
		int befMaxMp = this.maxMp;
		this.maxMp = this.maxMp + maxMp;
		if (this.maxMp > 999) {
			this.maxMp = 999;
		} else if (this.maxMp < 0) {
			this.maxMp = 0;
		}
		GameManager.Instance.setMember(this);
		return this.maxMp - befMaxMp;
	}
	
	public int addAtk(int atk) {
		int befAtk = this.atk;
		this.atk = this.atk + atk;
		if (this.atk > 999) {
			this.atk = 999;
		} else if (this.atk < 0) {
			this.atk = 0;
		}
		GameManager.Instance.setMember(this);
		return this.atk - befAtk;
	}
	
	public int addDef(int def) {
		int befDef = this.def;
		this.def = this.def + def;
		if (this.def > 999) {
			this.def = 999;
		} else if (this.def < 0) {
			this.def = 0;
		}
		GameManager.Instance.setMember(this);
		return this.def - befDef;
	}
	
	public int addMag(int mag) {
		int befMag = this.mag;
		this.mag = this.mag + mag;
		if (this.mag > 999) {
			this.mag = 999;
		} else if (this.mag < 0) {
			this.mag = 0;
		}
		GameManager.Instance.setMember(this);
		return this.mag - befMag;
	}
	
	public int addSpd(int spd) {
		int befSpd = this.spd;
		this.spd = this.spd + spd;
		if (this.spd > 999) {
			this.spd = 999;
		} else if (this.spd < 0) {
			this.spd = 0;
		}
		GameManager.Instance.setMember(this);
		return this.spd - befSpd;
	}
	
	/// <summary>
	/// BONUS and unknown values yield an empty string.
	/// </summary>
	public static string getTypeName(int type) {
		switch (type) {
			case (int)CHARA_TYPE.HOME:
				return LocalizeManager.Instance.Get("人界");
			case (int)CHARA_TYPE.GOOD:
				return LocalizeManager.Instance.Get("天界");
			case (int)CHARA_TYPE.NEUTRAL:
				return LocalizeManager.Instance.Get("精霊界");
			case (int)CHARA_TYPE.EVIL:
				return LocalizeManager.Instance.Get("魔界");
			default:
				return string.Empty;
		}
	}
	
	/// <summary>
	/// Scans the equip list in order and returns the first item whose equippedDemiId matches this
	/// id, or null if none does.
	/// </summary>
	public ItemModel getEquippedItem() {
		foreach (var item in ItemModel.getEquipItemList()) {
			if (item.equippedDemiId == this.id) {
				return item;
			}
		}
		return null;
	}

    /// <summary>
    /// Keeps a separate cached table for each language branch. The branch is picked by
    /// GameManager's language checks on every call, so names follow the current language.
    /// </summary>
    public CharacterTable getTable() {

        // 日本語か中国語

        if (GameManager.Instance.isJapanese())
        {
            if (this.table == null)
            {
                this.table = new CharacterTable(this.id);
            }

            return this.table;
        }
        else if (GameManager.Instance.isChinese())
        {
            if (this.table_cn == null)
            {
                this.table_cn = new CharacterTable(this.id);
            }

            return this.table_cn;
        }
        else
        {
            if (this.table_en == null)
            {
                this.table_en = new CharacterTable(this.id);
            }

            return this.table_en;
        }

    }

    /// <summary>
    /// Injury overrides tiredness. Otherwise 80 and above is very hungry, 61–79 hungry, 31–60
    /// normal and 0–30 good.
    /// </summary>
    public CONDITION_TYPE getConditionType() {
		if (this.injury) {
			return CONDITION_TYPE.INJURY;
		}
		
		if (this.tired >= 80) {
			return CONDITION_TYPE.VERY_HUNGRY;
		} else if (this.tired > 60) {
			return CONDITION_TYPE.HUNGRY;
		} else if (this.tired > 30) {
			return CONDITION_TYPE.NORMAL;
		} else {
			return CONDITION_TYPE.GOOD;
		}
	}
	
	/// <summary>
	/// Tiers are 100 love, 71–99 trust, 51–70 like, 31–50 friend and 0–30 normal.
	/// </summary>
	public LOVE_TYPE getLoveType() {
		if (this.love >= 100) {
			return LOVE_TYPE.LOVE;
		} else if (this.love > 70) {
			return LOVE_TYPE.TRUST;
		} else if (this.love > 50) {
			return LOVE_TYPE.LIKE;
		} else if (this.love > 30) {
			return LOVE_TYPE.FRIEND;
		} else {
			return LOVE_TYPE.NORMAL;
		}
	}

	// 旅立ちの残り秒数を取得
	public long tripRemainSecond(DateTime now) {
		// The result is negative once the end time has passed, and fractional seconds are
		// truncated.
		if (this.tripEndTime == null) {
			return 0;
		}
		
		TimeSpan ts = (DateTime)this.tripEndTime - now;
		return (long)ts.TotalSeconds;
	}
	
	public void trip(DateTime? time) {
		this.trip(time, false);
	}
	
	public void trip(DateTime? time, bool isRestTrip) {
		this.trip(time, isRestTrip, 0);
	}
	
	/// <summary>
	/// Saves the end time, destination and rest flag together. The shorter overloads pass false and
	/// 0.
	/// </summary>
	public void trip(DateTime? time, bool isRestTrip, int tripDungeonId) {
		this.tripEndTime = time;
		this.tripDungeonId = tripDungeonId;
		this.isRestTrip = isRestTrip;
		GameManager.Instance.setMember(this);
	}

    public string getName()
    {
        return getTable().name;
    }

}
