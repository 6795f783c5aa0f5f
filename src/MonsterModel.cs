/*
 * Builds a live enemy from its MonsterTable row. The constructor copies combat stats and derives
 * experience from the level. getSkill draws a random skill, and getTable caches one table per
 * language setting.
 */
using UnityEngine;

/// <summary>
/// モンスター（敵）モデルクラス
/// </summary>
[System.Serializable]
public class MonsterModel
{
	/// <summary>DBテーブルクラス(日本語リソース反映用)</summary>
	[System.NonSerialized]	private MonsterTable table;	
	/// <summary>DBテーブルクラス(英語リソース反映用)</summary>
	[System.NonSerialized]	private MonsterTable table_en;
	/// <summary>DBテーブルクラス(中国語リソース反映用)</summary>
	[System.NonSerialized]	private MonsterTable table_cn;

	public int id;		//モンスターID
	public int hp;		//ＨＰ
	public int mp;		//ＭＰ
	public int atk;		//攻撃力
	public int def;		//防御力
	public int mag;		//魔力
	public int spd;		//敏捷性
	public long exp;	//成長経験値
	public bool isEscape;	//逃走中

	/// <summary>モンスター種別 (MonsterTable.type)</summary>
	public enum TYPE : int { NORMAL = 1, BOSS = 2 }

	/// <summary>
	/// 指定したモンスターテーブルに紐づく敵を作成し、
	/// パラメーターを作成する
	/// </summary>
	public MonsterModel(int monsterId)
	{
		this.id = monsterId;
		MonsterTable table = getTable();
		this.hp = table.hp;
		this.atk = table.atk;
		this.def = table.def;
		this.mag = table.mag;
		this.spd = table.spd;
		this.exp = monsterExp(getTable().level);
	}

	/// <summary>
	/// 経験値算出
	/// </summary>
	public static long monsterExp(int level)
    {
		// Math.Pow returns a double, so the division keeps fractions until the cast truncates
		// them. Example: level 12 gives 144 / 5 + 12 = 40.8, which becomes 40.
		return (long)((System.Math.Pow(level, 2) / 5) + level);
    }

	/// <summary>
	/// 現在のパラメータータイプのスキルエントリーをランダムで取得。
	/// なければnullを返す
	/// </summary>
	public SkillTable getSkill()
	{
		if (getTable().skillIdList.Count <= 0)
		{
			return null;
		}
		// Random.Range(0, count) excludes count, so every index in the list can be picked. Each
		// call creates a new SkillTable.
		return new SkillTable(getTable().skillIdList[Random.Range(0, getTable().skillIdList.Count)]);
	}

	/// <summary>
	/// 死んでいるかを返す
	/// </summary>
	public bool isDead()
	{
		return hp <= 0;
	}

	/// <summary>
	/// ロケールリソース設定
	/// </summary>
	public MonsterTable getTable()
	{
		MonsterTable table;

		// リソース取得
		if (GameManager.Instance.isJapanese())
		{
			if (this.table == null)
			{
				this.table = new MonsterTable(id);
			}
			table = this.table;
		}
		else if (GameManager.Instance.isChinese())
		{
			if (this.table_cn == null)
			{
				this.table_cn = new MonsterTable(id);
			}
			table = this.table_cn;
		}
		else
		{
			if (this.table_en == null)
			{
				this.table_en = new MonsterTable(id);
			}
			table = this.table_en;
		}

		return table;
	}
}
