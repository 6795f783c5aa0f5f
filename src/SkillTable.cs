/*
 * Loads one skill row by id and derives its icon path, heal amount and MP cost from it. An
 * out-of-range id sets isLoadError and leaves the other fields at their defaults.
 */
using UnityEngine;
using System.Data;

public class SkillTable {
	public int id;

	//0: 回復  1: 物理攻撃 2: 魔法攻撃　3: 物理攻撃＆魔法攻撃 4: 魔法全体攻撃
	public int type;

	//属性 0なし1火2水3氷4風5土6雷7光8闇
	public int element;

	public string name;
	public string detail;

	//削られる/回復するHPMPのベースポイント
	public int point;
	public int count;
	private int useMp;

	//スキルのレベル
	public int level;

	//効果音
	public string sound;

	//エフェクト
	public string effect;


	public bool isLoadError;

	public enum SKILL_ACTION_TYPE :int {CURE = 0, ATK, MAG, ATK_MAG, MAG_ALL}

	public SkillTable(int id) {
		DataTable table = SQLiteManager.Instance.getDataTable ("skill");
		if (table.Rows.Count < id) {
			Debug.Log ("SkillTable id range over");
			isLoadError = true;
			return;
		}
		DataRow row = table.Rows [id-1];

		this.id = (int)row["id"];
		this.type = (int)row["type"];
		this.element = (int)row["element"];
		this.name = (string)row["name"];
		this.detail = (string)row ["detail"];
		this.point = (int)row["point"];
		this.count = (int)row["count"];
		this.useMp = (int)row["use_mp"];
		this.sound = (string)row ["sound"];
		this.effect = (string)row ["effect"];
	}

	public string getImage() {
		// The icon is chosen by type. Types 2 and 4 share one icon, and any other type returns
		// null.
		switch (type) {
		//回復
		case 0:
			return "2DFantasyArt/item/item_104";
		//物理攻撃
		case 1:
			return "DiWoLootIcons/hmn_sword_07";
		//魔法攻撃＆吸収
		case 3:
			return "DiWoLootIcons/souldrinker";
		//魔法攻撃＆魔法全体攻撃
		case 2:
		case 4:
			return "DiWoLootIcons/winterlord_rod";
		default:
			return null;
		}
	}


	//スキルによるアクションの種類
	//addHP/useHPのplus = cure*count
	//useMP/addMPのplus = skill.point
	public int getCure(int mag) {
		// Only CURE skills heal; every other type returns 0. The math is integer, e.g. mag 50 and
		// point 20 give 6*50*20/100 = 60.
		if (this.type != (int)SKILL_ACTION_TYPE.CURE) {
			return 0;
		}
		//魔力に応じて回復量アップ
		return 6 * mag * this.point / 100;
	}


	//スキル使用時に消費するMP
	public int getUseMp(CharacterModel chara) {
		int tmpUseMp = this.useMp;
		
		ItemModel item = chara.getEquippedItem();
		// An equipped item of type 1014 scales the cost by a percent drawn from its getPoint, so
		// the cost can differ between calls. For example useMp 30 at 80 gives 24, with any
		// remainder truncated.
		if (item != null && item.getTable().type == 1014) {
			tmpUseMp = tmpUseMp * item.getTable().getPoint() / 100;
		}
		return tmpUseMp;
	}

}
