/*
 * Loads one row of the SQLite "character" table into public fields, either by id or from a row the
 * caller already holds, and both constructors funnel into initWithRow. Each character also gets
 * its own SkillTable built from the row's skill_id. That skill's name is then replaced by the
 * character's skill_name column.
 */
using UnityEngine;
using System.Data;

public class CharacterTable {
	public int id;

	//1: 魔物 2: 人間
	public int type;

	//属性 0なし1火2水3氷4風5土6雷7光8闇
	public int element;

	public string name;
	public string message1;
	public string message2;
	public string message3;

	//一定以上の怪我で使用するセリフ
	public string messageInjury;

	public SkillTable skill;

	//召喚
	public string messageSummon;
	public string messageReSummon;

	//ダンジョン
	public string messageDungeon;
	public string messageDungeonTired;

	public string detail;
	public string image;

	//ステータス要素
	//ステータス - バフ量 = 基礎HP ±3%ステ
	public int dHp;
	public int dMp;
	public int dAtk;
	public int dDef;
	public int dMag;
	public int dSpd;

	public CharacterTable(int id) {
		DataTable table = SQLiteManager.Instance.getDataTable ("character");
		// Lookup is by position, so id n reads the nth row and ids must follow row order. An id
		// past the row count leaves every field at its default value.
		if (table.Rows.Count < id) {
			Debug.Log ("CharacterTable id range over");
			return;
		}
		DataRow row = table.Rows [id-1];

		initWithRow (row);
	}

	public CharacterTable(DataRow row) {
		initWithRow (row);
	}

	private void initWithRow(DataRow row) {
		// Every read is a direct unboxing cast, so a NULL cell or a column stored as another type
		// throws instead of defaulting.
		this.id = (int)row["id"];
		this.type = (int)row["type"];
		this.element = (int)row["element"];
		this.name = (string)row["name"];

		this.message1 = (string)row["message1"];
		this.message2 = (string)row["message2"];
		this.message3 = (string)row["message3"];
		this.messageInjury = (string)row["message_injury"];
		this.messageSummon = (string)row["message_summon"];
		this.messageReSummon = (string)row["message_resummon"];
		this.messageDungeon = (string)row["message_dungeon"];
		this.messageDungeonTired = (string)row["message_dungeon_tired"];

		this.image = (string)row["image"];
		this.detail = (string)row["detail"];

		this.dHp = (int)row["hp"];
		this.dMp = (int)row["mp"];
		this.dAtk = (int)row["atk"];
		this.dDef = (int)row["def"];
		this.dMag = (int)row["mag"];
		this.dSpd = (int)row["spd"];

		//入れ子DB
		this.skill = new SkillTable((int)row["skill_id"]);
		//オーバーライド
		this.skill.name = (string)row["skill_name"];
	}
}
