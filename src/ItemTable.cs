/*
 * Wraps one row of the "item" table and loads its sprite from Resources when constructed. The
 * static helpers scan every row, build a full ItemTable for each, and choose items for each shop
 * or drop list purely by the numeric type column. Whether productId is empty separates
 * in-app-purchase entries from ordinary ones.
 */
using UnityEngine;
using System.Data;
using System.Collections.Generic;

public class ItemTable {
	public int id;

	//0: 薬草 1: 毒消し草 2: 傷薬 3: ソウルドレイン
	public int type;

	////20:オートヒール  21:研究所 12:冷蔵庫 13:トレイ 14:チェスト 15:引き出し 16:研究報酬：交換所

	public string name;
	public string detail;
	private string image;

	//productIdがあるものはIAPアイテム
	public string productId;

	//加算量
	public int minPoint;
	public int maxPoint;

	//値段
	public int price;

	//売った時の値段
	public int sellPrice;

	private Sprite sprite;


	public ItemTable(int id) {
		DataTable table = SQLiteManager.Instance.getDataTable ("item");
		if (table.Rows.Count < id) {
			Debug.Log ("ItemTable id range over");
			return;
		}
		DataRow row = table.Rows [id-1];

		initWithRow (row);
	}

	public ItemTable(DataRow row) {
		initWithRow (row);
	}

	private void initWithRow(DataRow row) {
		this.id = (int)row["id"];
		this.type = (int)row["type"];
		this.name = (string)row["name"];
		this.image = (string)row["image"];
		this.detail = (string)row["detail"];
		this.productId = (string)row ["product_id"];
		this.minPoint = (int)row["point_min"];
		this.maxPoint = (int)row["point_max"];
		this.price = (int)row["price"];
		this.sellPrice = (int)row ["sell_price"];

		// Loaded eagerly here, so every static scan below performs one Resources.Load per row.
		// getSprite retries the load if this returns null.
		this.sprite = Resources.Load<Sprite>(image);
	}

	public void printDebugLog() {
		Debug.Log ("id=" + id +"\n" +
			"type=" + type + "\n" +
			"name=" + name + "\n" +
			"detail=" + detail + "\n" +
			"image=" + image + "\n");
	}

	public int getPoint() {
		// Random.Range with ints excludes its upper bound, hence the +1: min 10 and max 20 return
		// 10 through 20 inclusive.
		return Random.Range (this.minPoint, this.maxPoint + 1);
	}

	public static ItemTable getTradeStone() {
		DataTable table = SQLiteManager.Instance.getDataTable ("item");

		// Returns the first row whose type is 16, or null if there is none. Later rows with the
		// same type are ignored.
		foreach (DataRow row in table.Rows) {
			ItemTable item = new ItemTable (row);
			if (item.type == 16) {
				return item;
			}
		}
		return null;
	}

	public static List<ItemTable> getNormalShopItemList() {
		DataTable table = SQLiteManager.Instance.getDataTable ("item");

		List<ItemTable> itemList = new List<ItemTable>();

		foreach (DataRow row in table.Rows) {
			ItemTable item = new ItemTable (row);
			switch (item.type) {
			case 0:
			case 1:
			case 2:
			case 3:
			case 4:
			case 5:
			case 6:
				itemList.Add (item);
				break;
			default:
				break;
			}
		}
		
		return itemList;
	}

	public static List<ItemTable> getTradeShopItemList() {
		DataTable table = SQLiteManager.Instance.getDataTable ("item");

		List<ItemTable> itemList = new List<ItemTable> ();

		foreach (DataRow row in table.Rows) {
			ItemTable item = new ItemTable (row);
			// Types 1002 to 1005 appear both here and in getIABShopItemList and are split by
			// productId: rows with an empty productId come here, the others go there.
			switch (item.type) {
			case 13:
			case 14:
			case 15:
			case 17:
			case 18:
			case 20:
				//トレード石以外はすべていれる
				itemList.Add (item);
				break;
			case 1002:
			case 1003:
			case 1004:
			case 1005:
			case 1012:
				//IABをファウンダーシップに変更
				if (string.IsNullOrEmpty (item.productId)) {
					itemList.Add (item);
				}
				
				break;
			default:
				break;
			}
		}
		return itemList;
	}

	public static List<ItemTable> getIABShopItemList() {
		DataTable table = SQLiteManager.Instance.getDataTable ("item");

		List<ItemTable> itemList = new List<ItemTable>();
		
		foreach (DataRow row in table.Rows) {
			ItemTable item = new ItemTable (row);
			switch (item.type) {
			case 1002:
			case 1003:
			case 1004:
			case 1005:
			case 1013:
			case 1014:
			case 1015:
			case 1016:
			case 1017:
			case 1018:
			case 1019:
			case 1020:
			case 1021:
			case 1022:
			case 1023:
			case 1024:
			case 1025:
				// Only rows with a productId are returned, so a listed type with an empty
				// productId is dropped.
				if (!string.IsNullOrEmpty(item.productId)) {
					//IABアイテム
					itemList.Add (item);
				}
				break;
			default:
				break;
			}
		}
		
		return itemList;
	}

	public static List<ItemTable> getNormalBossDropItemList() {
		DataTable table = SQLiteManager.Instance.getDataTable ("item");

		List<ItemTable> itemList = new List<ItemTable>();
		
		foreach (DataRow row in table.Rows) {
			ItemTable item = new ItemTable (row);
			// Collects every row whose type is 7 to 12, in table order, and keeps all rows that
			// share a type.
			switch (item.type) {
			case 7:
			case 8:
			case 9:
			case 10:
			case 11:
			case 12:
				itemList.Add (item);
				break;
			default:
				break;
			}
		}
		
		return itemList;
	}

	public static ItemTable getLastBossDropItem() {
		DataTable table = SQLiteManager.Instance.getDataTable ("item");

		foreach (DataRow row in table.Rows) {
			ItemTable item = new ItemTable (row);
			// Works like getTradeStone but for type 19: it returns the first match or null.
			if (item.type == 19) {
				return item;
			}
		}
		return null;
	}

	public Sprite getSprite() {
		// The reload only happens if the constructor's load returned null. A successful load is
		// cached and reused.
		if (this.sprite == null) {
			this.sprite = Resources.Load<Sprite>(image);
		}
		return this.sprite;
	}
}
