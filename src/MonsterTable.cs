/*
 * Reads one row of the "monster" table by id into its stats and spawn floor, plus two
 * comma-separated id lists, drop items and skills, each parsed into a list of integers.
 */
using UnityEngine;
using System.Data;
using System.Collections.Generic;

public class MonsterTable {
	public int id;

	//1: ノーマルモンスター 2: 階層ボス
	public int type;
	public int element;
	//ボスのレベルは固定 ノーマルのレベルは進行情報から確定的に算出される階層で振り分ける
	public int level;

	public string name;
	public string detail;
	public string image;

	public int hp;
	public int atk;
	public int def;
	public int mag;
	public int spd;
	//出現する階層
	public int place;

	public List<int> dropItemList;

	//スキルリスト
	public List<int> skillIdList;

	public MonsterTable(int id) {
		DataTable table = SQLiteManager.Instance.getDataTable ("monster");
		// Lookup is positional, so id n reads row n-1. An id beyond the row count returns early,
		// which leaves both lists null rather than empty.
		if (table.Rows.Count < id) {
			Debug.Log ("CharacterTable id range over");
			return;
		}
		DataRow row = table.Rows [id-1];

		this.id = (int)row["id"];
		this.type = (int)row["type"];
		this.element = (int)row ["element"];
		this.level = (int)row["level"];
		this.name = (string)row["name"];
		this.image = (string)row["image"];
		this.detail = (string)row ["detail"];
		this.hp = (int)row["hp"];
		this.atk = (int)row["atk"];
		this.def = (int)row["def"];
		this.mag = (int)row["mag"];
		this.spd = (int)row["spd"];
		this.place = (int)row["place"];

		// Both lists are parsed the same way: split on commas, keep what int.TryParse accepts
		// (surrounding spaces are allowed), and skip the rest, so "4, x,7" gives [4, 7].
		string[] dropItemStrList = ((string)row["drop_item"]).Split(',');
		dropItemList = new List<int> ();
		foreach (string item in dropItemStrList)
		{
			int value;
			if (int.TryParse(item, out value))
			{
				dropItemList.Add(value);
			}
			else
			{
				System.Console.WriteLine("drop_item could not be parsed.");
			}
		}

		//スキルリスト作成
		string[] skillStrList = ((string)row["skills"]).Split(',');
		skillIdList = new List<int> ();
		foreach (string item in skillStrList)
		{
			int value;
			if (int.TryParse(item, out value))
			{
				skillIdList.Add(value);
			}
			else
			{
				System.Console.WriteLine("skills could not be parsed.");
			}
		}
	}
}
