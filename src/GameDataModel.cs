/*
 * Root save data for one game: party members, items, killed-monster counts, money, the current
 * dungeon run, quest state and visit flags. It also holds the element matchup rule and sorted
 * views of members and items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameDataModel {

	public enum ELEMENT_TYPE {
		NONE,
		FIRE,
		ICE,
		WIND,
		THUNDER,
		DARK,
		HOLY
	}

	public int id;
	public int partnerId;
	
	public Dictionary<int, CharacterModel> memberDict;
	public Dictionary<int, ItemModel> itemDict;
	public Dictionary<int, int> killedMonsterIdDict;
	public int money;
	public DungeonDataModel dungeon;

	
	public DateTime killQuestRefreshDate;
	public List<KillQuestModel> killQuestList;
	
	public bool isVisitedBar;
	public bool isVisitedShop;
	
	public bool isConfirmIAB;

	/// <summary>
	/// Starts every collection empty instead of null.
	/// </summary>
	public GameDataModel(int id) {
		this.id = id;
		this.killQuestList = new List<KillQuestModel>();
		this.memberDict = new Dictionary<int, CharacterModel>();
		this.itemDict = new Dictionary<int, ItemModel>();
		this.killedMonsterIdDict = new Dictionary<int, int>();
	}

	// element属性がtargetElement属性のモンスターに対して強いか否か
	public static bool weakSkill(int element, int targetElement) {
		// Returns true when element beats targetElement. Fire beats wind, wind beats thunder,
		// thunder beats ice and ice beats fire, while dark and holy beat each other. NONE and
		// unknown values beat nothing.
		bool isWeak = false;
		switch (element) {
			case (int)ELEMENT_TYPE.FIRE:
				if (targetElement == (int)ELEMENT_TYPE.WIND) {
					isWeak = true;
				} else {
					isWeak = false;
				}
				break;
			case (int)ELEMENT_TYPE.ICE:
				if (targetElement == (int)ELEMENT_TYPE.FIRE) {
					isWeak = true;
				} else {
					isWeak = false;
				}
				break;
			case (int)ELEMENT_TYPE.WIND:
				if (targetElement == (int)ELEMENT_TYPE.THUNDER) {
					isWeak = true;
				} else {
					isWeak = false;
				}
				break;
			case (int)ELEMENT_TYPE.THUNDER:
				if (targetElement == (int)ELEMENT_TYPE.ICE) {
					isWeak = true;
				} else {
					isWeak = false;
				}
				break;
			case (int)ELEMENT_TYPE.DARK:
				if (targetElement == (int)ELEMENT_TYPE.HOLY) {
					isWeak = true;
				} else {
					isWeak = false;
				}
				break;
			case (int)ELEMENT_TYPE.HOLY:
				if (targetElement == (int)ELEMENT_TYPE.DARK) {
					isWeak = true;
				} else {
					isWeak = false;
				}
				break;
			case (int)ELEMENT_TYPE.NONE:
			default:
				break;
		}
		return isWeak;
	}

	// レベルの高い順
	public List<CharacterModel> memberList() {
		// Copies the values so sorting leaves the dictionary untouched. Subtracting a's level from
		// b's orders members from the highest level down.
		List<CharacterModel> list = new List<CharacterModel>(this.memberDict.Values);
		list.Sort((CharacterModel a, CharacterModel b) => {
			return b.level - a.level;
		});
		return list;
	}
	
	// IDの若い順
	public List<ItemModel> itemList() {
		// Copies the values and orders them by ascending item id.
		List<ItemModel> list = new List<ItemModel>(this.itemDict.Values);
		list.Sort((ItemModel a, ItemModel b) => {
			return a.id - b.id;
		});
		return list;
	}
}
