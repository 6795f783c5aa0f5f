/*
 * Builds a dungeon definition from one row of the "dungeon" table, including a boss id and a
 * parsed list of normal monster ids.
 */
using UnityEngine;
using System.Data;
using System.Collections.Generic;

public class DungeonTable {
	public int id;
	public string name;
	public string detail;
	public string image;
	public string stageImage;
	//ステージに登場する通常モンスターのリスト
	public List<int> monsterList;
	//ステージに登場するボスモンスター
	public int bossId;

	public string info1;
	public string info2;


	public DungeonTable(int id) {
		DataTable table = SQLiteManager.Instance.getDataTable ("dungeon");
		// Same positional lookup as the other tables: id n is row n-1, and an id past the end
		// leaves every field at its default.
		if (table.Rows.Count < id) {
			Debug.Log ("DungeonTable id range over");
			return;
		}
		DataRow row = table.Rows [id-1];

		initWithRow (row);

	}

	public DungeonTable(DataRow row) {
		initWithRow (row);
	}

	private void initWithRow(DataRow row) {
		this.id = (int)row["id"];
		this.name = (string)row["name"];
		this.image = (string)row["image"];
		this.detail = (string)row["detail"];
		this.stageImage = (string)row["stageImage"];
		this.bossId = (int)row["boss"];

		this.info1 = (string)row ["info1"];
		this.info2 = (string)row ["info2"];

		// monsterList is stored as comma-separated text, and entries that int.TryParse rejects are
		// dropped, so "3,,5" yields [3, 5] and an empty cell yields an empty list.
		string[] monsterStrList = ((string)row["monsterList"]).Split(',');
		this.monsterList = new List<int> ();
		foreach (string item in monsterStrList)
		{
			int value;
			if (int.TryParse(item, out value))
			{
				this.monsterList.Add(value);
			}
			else
			{
				System.Console.WriteLine("String could not be parsed.");
			}
		}

	}

}
