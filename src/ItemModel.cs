/*
 * Represents one owned item record: its id, how many are held, and which member it is equipped on.
 * use looks up the item's table through getTable, switches on the item's type, and changes the
 * character or dungeon data. It then removes one item through GameManager.addItem(id, -1) and
 * returns a message built in Japanese, Chinese or English. equip and unEquip change equippedDemiId
 * and store the record through GameManager.setItem. The static helpers decide which types are
 * usable in the field, usable in battle, equipment or sellable, and pass type lists to
 * GameManager.getHaveItemList.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アイテム(DB)モデルクラス
/// </summary>
[System.Serializable]
public class ItemModel
{
	/// <summary>
	/// アイテム種別
	/// </summary>
	public enum ITEM_TYPE
	{
		/// <summary>
		/// These members take implicit values from 0 in declaration order, and the code compares
		/// them with item.type as ints. Reordering them or inserting one changes the numbers that
		/// the table data must match.
		/// </summary>
		BTL_ATK_UP                  , 	//戦闘中攻撃力UP
		BTL_DEF_UP                  , 	//戦闘中防御力UP
		BTL_SPD_UP                  , 	//戦闘中敏捷性UP
		BTL_MAG_UP                  , 	//戦闘中魔力UP
		CURE_HP						,	//HP回復
		CURE_MP						,	//MP回復
		CURE_EX						,	//HP MP回復
		PARAM_HP_UP					,	//HPパラメーターUP
		PARAM_MP_UP					,	//MPパラメーターUP
		PARAM_ATK_UP				,	//攻撃力パラメーターUP
		PARAM_DEF_UP				,	//防御力パラメーターUP
		PARAM_SPD_UP				,	//敏捷性パラメーターUP
		PARAM_MAG_UP				,	//魔力パラメーターUP
		SUMMON_GOOD					,	//召喚石(善)
		SUMMON_NEUTRAL				,	//召喚石(中立)
		SUMMON_EVIL					,	//召喚石(悪)
		TRADE_STONE					,	//交換石
		UNICORN_HORN				,	//ユニコーンの角
		FENIX_BLOOD					,	//フェニックスの血
		SUMMON_BOOK					,	//召喚書
		ACTION_STONE                ,   //行動石
		/// <summary>
		/// Equipment types carry explicit numbers from 1002 upward, and the gaps between them are
		/// kept as written. getEquipItemList lists exactly these types.
		/// </summary>
		EQUIP_ATK                   = 1002,  //装備品-攻撃力
		EQUIP_DEF                   = 1003,  //装備品-防御力
		EQUIP_SPD                   = 1004,  //装備品-敏捷性
		EQUIP_MAG                   = 1005,  //装備品-魔力
		EQUIP_CRITICAL              = 1012,  //装備品-クリティカル率
		EQUIP_TIRED_ECONOMY         = 1013,  //装備品-疲労度軽減
		EQUIP_MP_ECONOMY            = 1014,  //装備品-消費MP軽減
		EQUIP_EXP_UP                = 1015,  //装備品-獲得経験値増量
		EQUIP_DROP_UP               = 1016,  //装備品-獲得銅貨増量
		EQUIP_MANTLE_FIRE           = 1017,  //装備品-マント(火)
		EQUIP_MANTLE_ICE            = 1018,  //装備品-マント(氷)
		EQUIP_MANTLE_WIND           = 1019,  //装備品-マント(風)
		EQUIP_MANTLE_THUNDER        = 1020,  //装備品-マント(雷)
		EQUIP_MANTLE_DARK           = 1021,  //装備品-マント(闇)
		EQUIP_MANTLE_HOLY           = 1022,  //装備品-マント(聖)
		EQUIP_WING_GOOD             = 1023,  //装備品-翼(天使)
		EQUIP_WING_NEUTRAL          = 1024,  //装備品-翼(人間)
		EQUIP_WING_BAD              = 1025,  //装備品-翼(悪魔)
	}

	/// <summary>DBテーブルクラス(日本語リソース反映用)</summary>
	[System.NonSerialized]	public ItemTable table;	
	/// <summary>DBテーブルクラス(英語リソース反映用)</summary>
	[System.NonSerialized]	public ItemTable table_en;
	/// <summary>DBテーブルクラス(中国語リソース反映用)</summary>
	[System.NonSerialized]	public ItemTable table_cn;

	public int id;				//ID
	public int haveCount;		//保有数
	/// <summary>
	/// -1 means not equipped. The constructor, equip and unEquip write this field.
	/// </summary>
	public int equippedDemiId;	//装備デミID(装備の場合のみ)

	public ItemModel(int id, int count)
	{
		this.id = id;
		this.haveCount = count;
		// New records start unequipped.
		this.equippedDemiId = -1;
	}

	/// <summary>
	/// アイテムを使う
	/// </summary>
	public string use(CharacterModel member)
	{
		// Forwards a null dungeonData. The BTL_* cases read dungeonData, so those types need the
		// two-argument overload.
		return use(member, null);
	}

	/// <summary>
	/// アイテムを使う（戦闘用）
	/// </summary>
	public string use(CharacterModel member, DungeonDataModel dungeonData)
	{
		// Stays empty for types with no case here: summon stones, trade stone, summon book and
		// every EQUIP_* type. Those types consume nothing.
		string description = string.Empty;
		// Returns the cached table for the current language setting.
		ItemTable item = this.getTable();

		switch (item.type)
		{
		// Here this case only consumes one stone, sets the message and plays the sound. No
		// character or dungeon field is touched.
		case (int)ITEM_TYPE.ACTION_STONE:
			//行動石
			GameManager.Instance.addItem(this.id, -1);
			description = LocalizeManager.Instance.Get("刻水晶の力ですべての行動待ちが解放されました。");
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			break;
		// A positive itemAtk adds a "re-cast" prefix. The number shown is itemAtk read after
		// addItemAtk, so the message reports whatever value that call leaves, not item.getPoint()
		// itself.
		case (int)ITEM_TYPE.BTL_ATK_UP:
			//戦闘中攻撃力UP
			if (dungeonData.itemAtk > 0)
			{
				description = LocalizeManager.Instance.Get("攻撃力強化の魔術をかけ直し、\n");
			}
			dungeonData.addItemAtk(item.getPoint());
			GameManager.Instance.addItem(this.id, -1);
			if (GameManager.Instance.isJapanese())
			{
				description += "攻撃力が一時的に" + dungeonData.itemAtk.ToString() + "上昇しました。";
			}
			else if (GameManager.Instance.isChinese())
			{
				description += "攻击力暂时上升" + dungeonData.itemAtk.ToString() + "。";
			}
			else
			{
				description += "ATK was increased " + dungeonData.itemAtk.ToString() + "pt in this battle.";
			}
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			break;
		// Same flow as the ATK boost, applied to itemDef.
		case (int)ITEM_TYPE.BTL_DEF_UP:
			//戦闘中防御力UP
			if (dungeonData.itemDef > 0)
			{
				description = LocalizeManager.Instance.Get("防御力強化の魔術をかけ直し、\n");
			}
			dungeonData.addItemDef(item.getPoint());
			GameManager.Instance.addItem(this.id, -1);
			if (GameManager.Instance.isJapanese())
			{
				description += "防御力が一時的に" + dungeonData.itemDef.ToString() + "上昇しました。";
			}
			else if (GameManager.Instance.isChinese())
			{
				description += "防御力暂时上升" + dungeonData.itemDef.ToString() + "。";
			}
			else
			{
				description += "DEF was increased " + dungeonData.itemDef.ToString() + "pt in this battle.";
			}
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			break;
		// Same flow as the ATK boost, applied to itemSpd.
		case (int)ITEM_TYPE.BTL_SPD_UP:
			//戦闘中敏捷性UP
			if (dungeonData.itemSpd > 0)
			{
				description = LocalizeManager.Instance.Get("敏捷強化の魔術をかけ直し、\n");
			}
			dungeonData.addItemSpd(item.getPoint());
			GameManager.Instance.addItem(this.id, -1);
			if (GameManager.Instance.isJapanese())
			{
				description += "敏捷が一時的に" + dungeonData.itemSpd.ToString() + "上昇しました。";
			}
			else if (GameManager.Instance.isChinese())
			{
				description += "敏捷暂时上升" + dungeonData.itemSpd.ToString() + "。";
			}
			else
			{
				description += "SPD was increased " + dungeonData.itemSpd.ToString() + "pt in this battle.";
			}
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			break;
		// Same flow as the ATK boost, applied to itemMag.
		case (int)ITEM_TYPE.BTL_MAG_UP:
			//戦闘中魔力UP
			if (dungeonData.itemMag > 0)
			{
				description = LocalizeManager.Instance.Get("魔力強化の魔術をかけ直し、\n");
			}
			dungeonData.addItemMag(item.getPoint());
			GameManager.Instance.addItem(this.id, -1);
			if (GameManager.Instance.isJapanese())
			{
				description += "魔力が一時的に" + dungeonData.itemMag.ToString() + "上昇しました。";
			}
			else if (GameManager.Instance.isChinese())
			{
				description += "魔力暂时上升" + dungeonData.itemMag.ToString() + "。";
			}
			else
			{
				description += "MAG was increased " + dungeonData.itemMag.ToString() + "pt in this battle.";
			}
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			break;
		// The message uses the amount that addHp returns. When that amount is 0, the item is kept,
		// no sound plays and a "no need to recover" text is shown.
		case (int)ITEM_TYPE.CURE_HP:
			//HP回復
			int cureHp = member.addHp(item.getPoint());
			description = member.getName() + "\n\n";
			if (cureHp == 0)
			{
				description += LocalizeManager.Instance.Get("回復の必要がありません。");
			}
			else
			{
				GameManager.Instance.addItem(this.id, -1);
				if (GameManager.Instance.isJapanese())
				{
					description += "HPが" + cureHp.ToString() + "回復しました。";
				}
				else if (GameManager.Instance.isChinese())
				{
					description += "恢复了" + cureHp.ToString() + "点HP。";
				}
				else
				{
					description += "HP has " + cureHp.ToString() + "pt recovery.";
				}
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		// Same rule as CURE_HP, using addMp's result.
		case (int)ITEM_TYPE.CURE_MP:
			//MP回復
			int cureMp = member.addMp(item.getPoint());
			description = member.getName() + "\n\n";
			if (cureMp == 0)
			{
				description += LocalizeManager.Instance.Get("回復の必要がありません。");
			}
			else
			{
				GameManager.Instance.addItem(this.id, -1);
				if (GameManager.Instance.isJapanese())
				{
					description += "MPが" + cureMp.ToString() + "回復しました。";
				}
				else if (GameManager.Instance.isChinese())
				{
					description += "恢复了" + cureMp.ToString() + "点MP。";
				}
				else
				{
					description += "MP has " + cureMp.ToString() + "pt recovery.";
				}
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		case (int)ITEM_TYPE.CURE_EX:
			//HP MP回復
			int cureHp2 = member.addHp(member.maxHp * item.getPoint() / 100);
			int cureMp2 = member.addMp(member.maxMp * item.getPoint() / 100);
			description = member.getName() + "\n\n";
			// Both amounts must be 0 for the item to be kept.
			if (cureHp2 == 0 && cureMp2 == 0)
			{
				description += LocalizeManager.Instance.Get("回復の必要がありません。");
			}
			else
			{
				if (GameManager.Instance.isJapanese())
				{
					description += "HPが" + cureHp2.ToString() + "回復しました。\n";
					description += "MPが" + cureMp2.ToString() + "回復しました。";
				}
				else if (GameManager.Instance.isChinese())
				{
					description += "恢复了" + cureHp2.ToString() + "点HP。\n";
					description += "恢复了" + cureMp2.ToString() + "点MP。";
				}
				else
				{
					description += "HP has " + cureHp2.ToString() + "pt recovery.\n";
					description += "MP has " + cureMp2.ToString() + "pt recovery.";
				}
				GameManager.Instance.addItem(this.id, -1);
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		case (int)ITEM_TYPE.UNICORN_HORN:
			//ユニコーンの角メンバーの負傷回復
			int cureMaxHp = member.addHp(member.maxHp);
			description = member.getName() + "\n\n";
			// Refused only when the member is not injured and no HP came back. An injured member
			// at full HP still uses the item to clear the injury.
			if (member.getConditionType() != CharacterModel.CONDITION_TYPE.INJURY && cureMaxHp <= 0)
			{
				description += LocalizeManager.Instance.Get("回復の必要がありません。");
			}
			else
			{
				// The HP line is skipped when nothing was healed, so a pure injury cure shows only
				// the injury text.
				if (cureMaxHp > 0)
				{
					if (GameManager.Instance.isJapanese())
					{
						description += "HPが" + cureMaxHp.ToString() + "回復しました。\n";
					}
					else if (GameManager.Instance.isChinese())
					{
						description += "恢复了" + cureMaxHp.ToString() + "点HP。\n";
					}
					else
					{
						description += "HP has " + cureMaxHp.ToString() + "pt recovery.\n";
					}
				}

				// Checked after healing, so the message lists HP first and then the injury cure.
				if (member.getConditionType() == CharacterModel.CONDITION_TYPE.INJURY)
				{
					member.setInjury(false);
					description += LocalizeManager.Instance.Get("負傷状態が治りました。");
				}
				GameManager.Instance.addItem(this.id, -1);
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		case (int)ITEM_TYPE.FENIX_BLOOD:
			//フェニックスの血
			int cureMaxHp2 = member.addHp(member.maxHp);
			int cureMaxMp2 = member.addMp(member.maxMp);
			description = member.getName() + "\n\n";
			// Refused only when the condition is NORMAL and both amounts are 0 or below. Any other
			// condition lets the item proceed.
			if (member.getConditionType() == CharacterModel.CONDITION_TYPE.NORMAL && cureMaxHp2 <= 0 && cureMaxMp2 <= 0)
			{
				description += LocalizeManager.Instance.Get("回復の必要がありません。");
			}
			else
			{
				// Once accepted, the item clears injury and applies addTired(-100), whichever part
				// actually needed recovery. Both calls run before one item is removed.
				member.setInjury(false);
				member.addTired(-100);
		        GameManager.Instance.addItem(this.id, -1);
				description += LocalizeManager.Instance.Get("HP/MP/状態が完全回復しました。");
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		case (int)ITEM_TYPE.PARAM_HP_UP:
			//HPパラメーターUP
			long addMaxHp = member.addMaxHp(item.getPoint());
			description = member.getName() + "\n\n";
			if (addMaxHp == 0)
			{
				description += LocalizeManager.Instance.Get("HP最大値は上限に到達しています。");
			}
			else
			{
				GameManager.Instance.addItem(this.id, -1);
				if (GameManager.Instance.isJapanese())
				{
					description += "HP最大値が" + addMaxHp.ToString() + "上昇しました。";
				}
				else if (GameManager.Instance.isChinese())
				{
					description += "MaxHP上升" + addMaxHp.ToString() + "。";
				}
				else
				{
					description += "MaxHP was increased " + addMaxHp.ToString() + "pt.";
				}
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		case (int)ITEM_TYPE.PARAM_MP_UP:
			//MPパラメーターUP
			long addMaxMp = member.addMaxMp(item.getPoint());
			description = member.getName() + "\n\n";
			if (addMaxMp == 0)
			{
				description += LocalizeManager.Instance.Get("MP最大値は上限に到達しています。");
			}
			else
			{
				GameManager.Instance.addItem(this.id, -1);
				if (GameManager.Instance.isJapanese())
				{
					description += "MP最大値が" + addMaxMp.ToString() + "上昇しました。";
				}
				else if (GameManager.Instance.isChinese())
				{
					description += "MaxMP上升" + addMaxMp.ToString() + "。";
				}
				else
				{
					description += "MaxMP was increased " + addMaxMp.ToString() + "pt.";
				}
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		case (int)ITEM_TYPE.PARAM_ATK_UP:
			//攻撃力パラメーターUP
			int addAtk = member.addAtk(item.getPoint());
			description = member.getName() + "\n\n";
			if (addAtk == 0)
			{
				description += LocalizeManager.Instance.Get("攻撃力は上限に到達しています。");
			}
			else
			{
				GameManager.Instance.addItem(this.id, -1);
				if (GameManager.Instance.isJapanese())
				{
					description += "攻撃力が" + addAtk.ToString() + "上昇しました。";
				}
				else if (GameManager.Instance.isChinese())
				{
					description += "攻击力上升" + addAtk.ToString() + "。";
				}
				else
				{
					description += "ATK was increased " + addAtk.ToString() + "pt.";
				}
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		case (int)ITEM_TYPE.PARAM_DEF_UP:
			//防御力パラメーターUP
			int addDef = member.addDef(item.getPoint());
			description = member.getName() + "\n\n";
			if (addDef == 0)
			{
				description += LocalizeManager.Instance.Get("防御力は上限に到達しています。");
			}
			else
			{
				GameManager.Instance.addItem(this.id, -1);
				if (GameManager.Instance.isJapanese())
				{
					description += "防御力が" + addDef.ToString() + "上昇しました。";
				}
				else if (GameManager.Instance.isChinese())
				{
					description += "防御力上升" + addDef.ToString() + "。";
				}
				else
				{
					description += "DEF was increased " + addDef.ToString() + "pt.";
				}
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		case (int)ITEM_TYPE.PARAM_SPD_UP:
			//敏捷性パラメーターUP
			int addSpd = member.addSpd(item.getPoint());
			description = member.getName() + "\n\n";
			if (addSpd == 0)
			{
				description += LocalizeManager.Instance.Get("敏捷は上限に到達しています。");
			}
			else
			{
				GameManager.Instance.addItem(this.id, -1);
				if (GameManager.Instance.isJapanese())
				{
					description += "敏捷が" + addSpd.ToString() + "上昇しました。";
				}
				else if (GameManager.Instance.isChinese())
				{
					description += "敏捷上升" + addSpd.ToString() + "。";
				}
				else
				{
					description += "SPD was increased " + addSpd.ToString() + "pt.";
				}
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		case (int)ITEM_TYPE.PARAM_MAG_UP:
			//魔力パラメーターUP
			int addMag = member.addMag(item.getPoint());
			description = member.getName() + "\n\n";
			if (addMag == 0)
			{
				description += LocalizeManager.Instance.Get("魔力は上限に到達しています。");
			}
			else
			{
				GameManager.Instance.addItem(this.id, -1);
				if (GameManager.Instance.isJapanese())
				{
					description += "魔力が" + addMag.ToString() + "上昇しました。";
				}
				else if (GameManager.Instance.isChinese())
				{
					description += "魔力上升" + addMag.ToString() + "。";
				}
				else
				{
					description += "MAG was increased " + addMag.ToString() + "pt.";
				}
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");
			}
			break;
		}

		// Returns an empty string for unhandled types.
		return description;
	}

	/// <summary>
	/// アイテムを装備する
	/// </summary>
	public void equip(int demiId)
	{
		//他に装備しているメンバーがいれば、そちらの装備を外す
		ItemModel equippedItem = GameManager.Instance.loadMember(demiId).getEquippedItem();
		// The item that target member already holds is released and saved first, so the member
		// ends up holding only this one.
		if (equippedItem != null)
		{
			equippedItem.equippedDemiId = -1;
			GameManager.Instance.setItem(equippedItem);
		}

		// This record's own equippedDemiId is overwritten and saved after the release above.
		this.equippedDemiId = demiId;
		GameManager.Instance.setItem(this);

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/sheath1");
	}

	/// <summary>
	/// アイテムの装備を外す
	/// </summary>
	public void unEquip()
	{
		// Clears the owner and stores the record, then plays the same sheath sound as equip.
		this.equippedDemiId = -1;
		GameManager.Instance.setItem(this);

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/sheath1");
	}

	/// <summary>
	/// 所持アイテム一覧を取得する
	/// </summary>
	public static List<ItemModel> getItemList()
	{
		// Covers the non-equipment types, so EQUIP_* items never appear in this list.
		List<ItemModel.ITEM_TYPE> type = new List<ItemModel.ITEM_TYPE>()
		{
			ITEM_TYPE.BTL_ATK_UP,
			ITEM_TYPE.BTL_DEF_UP,
			ITEM_TYPE.BTL_SPD_UP,
			ITEM_TYPE.BTL_MAG_UP,
			ITEM_TYPE.CURE_HP,
			ITEM_TYPE.CURE_MP,
			ITEM_TYPE.CURE_EX,
			ITEM_TYPE.PARAM_HP_UP,
			ITEM_TYPE.PARAM_MP_UP,
			ITEM_TYPE.PARAM_ATK_UP,
			ITEM_TYPE.PARAM_DEF_UP,
			ITEM_TYPE.PARAM_SPD_UP,
			ITEM_TYPE.PARAM_MAG_UP,
			ITEM_TYPE.SUMMON_GOOD,
			ITEM_TYPE.SUMMON_NEUTRAL,
			ITEM_TYPE.SUMMON_EVIL,
			ITEM_TYPE.UNICORN_HORN,
			ITEM_TYPE.FENIX_BLOOD,
			ITEM_TYPE.ACTION_STONE,
			ITEM_TYPE.TRADE_STONE,
			ITEM_TYPE.SUMMON_BOOK,
		};

		return GameManager.Instance.getHaveItemList(type);
	}

	/// <summary>
	/// 対象アイテムの使用が可能かを返す
	/// </summary>
	public static bool canUseItem(ItemTable item)
	{
		// The field-use set: cures, unicorn horn, phoenix blood and every PARAM_* type. The BTL_*
		// types and ACTION_STONE return false here.
		switch (item.type)
		{
		case (int)ITEM_TYPE.CURE_HP:
		case (int)ITEM_TYPE.CURE_MP:
		case (int)ITEM_TYPE.CURE_EX:
		case (int)ITEM_TYPE.PARAM_HP_UP:
		case (int)ITEM_TYPE.PARAM_MP_UP:
		case (int)ITEM_TYPE.PARAM_ATK_UP:
		case (int)ITEM_TYPE.PARAM_DEF_UP:
		case (int)ITEM_TYPE.PARAM_SPD_UP:
		case (int)ITEM_TYPE.PARAM_MAG_UP:
		case (int)ITEM_TYPE.UNICORN_HORN:
		case (int)ITEM_TYPE.FENIX_BLOOD:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// 対象アイテムの戦闘中使用が可能かを返す
	/// </summary>
	public static bool canUseBattleItem(ItemTable item)
	{
		// The battle-use set: BTL_* types, cures, unicorn horn, phoenix blood and ACTION_STONE.
		// PARAM_* types return false here.
		switch (item.type)
		{
		case (int)ITEM_TYPE.BTL_ATK_UP:
		case (int)ITEM_TYPE.BTL_DEF_UP:
		case (int)ITEM_TYPE.BTL_SPD_UP:
		case (int)ITEM_TYPE.BTL_MAG_UP:
		case (int)ITEM_TYPE.CURE_HP:
		case (int)ITEM_TYPE.CURE_MP:
		case (int)ITEM_TYPE.CURE_EX:
		case (int)ITEM_TYPE.UNICORN_HORN:
		case (int)ITEM_TYPE.FENIX_BLOOD:
		case (int)ITEM_TYPE.ACTION_STONE:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// 装備アイテム一覧を取得する
	/// </summary>
	public static List<ItemModel> getEquipItemList()
	{
		// Same list as the equipment enum block, passed to getHaveItemList.
		List<ItemModel.ITEM_TYPE> type = new List<ItemModel.ITEM_TYPE>()
		{
			ITEM_TYPE.EQUIP_ATK,
			ITEM_TYPE.EQUIP_DEF,
			ITEM_TYPE.EQUIP_SPD,
			ITEM_TYPE.EQUIP_MAG,
			ITEM_TYPE.EQUIP_CRITICAL,
			ITEM_TYPE.EQUIP_TIRED_ECONOMY,
			ITEM_TYPE.EQUIP_MP_ECONOMY,
			ITEM_TYPE.EQUIP_EXP_UP,
			ITEM_TYPE.EQUIP_DROP_UP,
			ITEM_TYPE.EQUIP_MANTLE_FIRE,
			ITEM_TYPE.EQUIP_MANTLE_ICE,
			ITEM_TYPE.EQUIP_MANTLE_WIND,
			ITEM_TYPE.EQUIP_MANTLE_THUNDER,
			ITEM_TYPE.EQUIP_MANTLE_DARK,
			ITEM_TYPE.EQUIP_MANTLE_HOLY,
			ITEM_TYPE.EQUIP_WING_GOOD,
			ITEM_TYPE.EQUIP_WING_NEUTRAL,
			ITEM_TYPE.EQUIP_WING_BAD
		};

		return GameManager.Instance.getHaveItemList(type);
	}

	/// <summary>
	/// 売却アイテム一覧を取得する
	/// </summary>
	public static List<ItemModel> getSellItemList()
	{
		// Leaves out the PARAM_* types, TRADE_STONE and SUMMON_BOOK, so those do not appear for
		// sale.
		List<ItemModel.ITEM_TYPE> type = new List<ItemModel.ITEM_TYPE>()
		{
			ITEM_TYPE.SUMMON_GOOD,
			ITEM_TYPE.SUMMON_NEUTRAL,
			ITEM_TYPE.SUMMON_EVIL,
			ITEM_TYPE.CURE_HP,
			ITEM_TYPE.CURE_MP,
			ITEM_TYPE.CURE_EX,
			ITEM_TYPE.BTL_ATK_UP,
			ITEM_TYPE.BTL_DEF_UP,
			ITEM_TYPE.BTL_SPD_UP,
			ITEM_TYPE.BTL_MAG_UP,
			ITEM_TYPE.UNICORN_HORN,
			ITEM_TYPE.FENIX_BLOOD,
			ITEM_TYPE.ACTION_STONE,
		};

		return GameManager.Instance.getHaveItemList(type);
	}

	/// <summary>
	/// ロケールリソース設定
	/// </summary>
	public ItemTable getTable()
	{
		// Keeps one table per language setting, each built once on first need. The NonSerialized
		// fields come back null after deserialization and are rebuilt here.
		ItemTable table;

		// リソース取得
		if (GameManager.Instance.isJapanese())
		{
			if (this.table == null)
			{
				this.table = new ItemTable(id);
			}
			table = this.table;
		}
		else if (GameManager.Instance.isChinese())
		{
			if (this.table_cn == null)
			{
				this.table_cn = new ItemTable(id);
			}
			table = this.table_cn;
		}
		else
		{
			if (this.table_en == null)
			{
				this.table_en = new ItemTable(id);
			}
			table = this.table_en;
		}

		return table;
	}
}
