/*
 * Static helpers that turn character, condition and element data into display text: a
 * null-or-blank test, a newline-separated partner status sheet, condition names and color codes,
 * and colored element labels. getPartnerStatus builds on getConditionName and getElementName, and
 * every visible word goes through LocalizeManager.
 */
using UnityEngine;

public class Common : MonoBehaviour {

    public static int MAX_LEVEL = 99;

    /// <summary>
    /// Null か空白かを判定する
    /// </summary>
    /// <param name="value">判定する文字列</param>
    /// <returns>true : Null か空白 / false : 文字が入っている</returns>
    public static bool IsNullOrWhiteSpace(string value) {
        // Null and empty skip the loop and return true. Otherwise any single non-whitespace
        // character returns false, so " \t" gives true and " a" gives false.
        if (value != null && value != string.Empty) {
            for (int i = 0; i < value.Length; i++) {
                if (!char.IsWhiteSpace(value[i])) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Expects a non-null partner. The stat strings are built before the final join so that an item
    /// bonus can be appended to one of them.
    /// </summary>
    public static string getPartnerStatus(CharacterModel partner) {
        CharacterTable table = partner.getTable();
        string loveTypeName = string.Empty;
        // A love type not listed here leaves loveTypeName empty, which gives a blank line in the
        // result.
        switch (partner.getLoveType()) {
            case CharacterModel.LOVE_TYPE.NORMAL:
                loveTypeName = LocalizeManager.Instance.Get("普通");
                break;
            case CharacterModel.LOVE_TYPE.FRIEND:
                loveTypeName = LocalizeManager.Instance.Get("友好");
                break;
            case CharacterModel.LOVE_TYPE.LIKE:
                loveTypeName = LocalizeManager.Instance.Get("好意");
                break;
            case CharacterModel.LOVE_TYPE.TRUST:
                loveTypeName = LocalizeManager.Instance.Get("信頼");
                break;
            case CharacterModel.LOVE_TYPE.LOVE:
                loveTypeName = LocalizeManager.Instance.Get("敬愛");
                break;
        }
        string condition = getConditionName(partner);
        ItemModel item = partner.getEquippedItem();
        string itemName;
        string atk = partner.atk.ToString();
        string def = partner.def.ToString();
        string mag = partner.mag.ToString();
        string spd = partner.spd.ToString();
        // The equipped item's point is appended to at most one stat, chosen by its table type: atk
        // 12 with point 5 and type 1002 shows "12(+5)". Any other type still shows the item name
        // but marks no stat.
        if (item != null) {
            ItemTable itemTable = item.getTable();
            switch (itemTable.type) {
                case 1002:
                    atk += "(+" + itemTable.getPoint().ToString() + ")";
                    break;
                case 1003:
                    def += "(+" + itemTable.getPoint().ToString() + ")";
                    break;
                case 1005:
                    mag += "(+" + itemTable.getPoint().ToString() + ")";
                    break;
                case 1004:
                    spd += "(+" + itemTable.getPoint().ToString() + ")";
                    break;
            }
            itemName = itemTable.name;
        }
        else {
            itemName = LocalizeManager.Instance.Get("なし");
        }
        // Fifteen values, one per line in a fixed order; inserting or removing a line shifts every
        // line after it.
        return partner.getName()
            + "\n" + partner.level.ToString()
            + "\n" + partner.hp.ToString() + " / " + partner.maxHp.ToString()
            + "\n" + partner.mp.ToString() + " / " + partner.maxMp.ToString()
            + "\n" + atk
            + "\n" + def
            + "\n" + mag
            + "\n" + spd
            + "\n" + partner.getTable().skill.name
            + "\n" + itemName
            + "\n" + CharacterModel.getTypeName(table.type)
            + "\n" + Common.getElementName(table.element)
            + "\n" + condition
            + "\n" + loveTypeName
            + "\n" + LocalizeManager.Instance.Get("あと") + partner.nextLevelExp;
    }

    public static string getConditionName(CharacterModel chara) {
        // A set tripEndTime takes precedence over the condition type, and isRestTrip picks between
        // the two trip labels.
        if (chara.tripEndTime != null) {
            if (chara.isRestTrip) {
                return LocalizeManager.Instance.Get("治療中");
            }
            else {
                return LocalizeManager.Instance.Get("遠征中");
            }
        }
        switch (chara.getConditionType()) {
            // GOOD and any unlisted condition share the same label.
            case CharacterModel.CONDITION_TYPE.GOOD:
            default:
                return LocalizeManager.Instance.Get("絶好調");
            case CharacterModel.CONDITION_TYPE.NORMAL:
                return LocalizeManager.Instance.Get("元気");
            case CharacterModel.CONDITION_TYPE.HUNGRY:
                return LocalizeManager.Instance.Get("少し空腹");
            case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
                return LocalizeManager.Instance.Get("空腹");
            case CharacterModel.CONDITION_TYPE.INJURY:
                return LocalizeManager.Instance.Get("負傷");
        }
    }

    /// <summary>
    /// Returns a short hex color code based only on the condition type. Unlike getConditionName it
    /// ignores trips, which Header colors separately.
    /// </summary>
    public static string getConditionColorHex(CharacterModel chara) {
        switch (chara.getConditionType()) {
            case CharacterModel.CONDITION_TYPE.GOOD:
            default:
                return "#00d";
            case CharacterModel.CONDITION_TYPE.NORMAL:
                return "#065";
            case CharacterModel.CONDITION_TYPE.HUNGRY:
                return "#772";
            case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
                return "#f62";
            case CharacterModel.CONDITION_TYPE.INJURY:
                return "#f20";
        }
    }

    /// <summary>
    /// Wraps the localized element name in a rich-text color tag; any value outside 0 to 6 returns
    /// an empty string with no tag.
    /// </summary>
    public static string getElementName(int element) {
        switch (element) {
            case 0:
                return "<color=#000>" + LocalizeManager.Instance.Get("無属性") + "</color>";
            case 1:
                return "<color=#F00>" + LocalizeManager.Instance.Get("炎属性") + "</color>";
            case 2:
                return "<color=#00F>" + LocalizeManager.Instance.Get("氷属性") + "</color>";
            case 3:
                return "<color=#3B0>" + LocalizeManager.Instance.Get("風属性") + "</color>";
            case 4:
                return "<color=#860>" + LocalizeManager.Instance.Get("雷属性") + "</color>";
            case 5:
                return "<color=#90F>" + LocalizeManager.Instance.Get("闇属性") + "</color>";
            case 6:
                return "<color=#0BF>" + LocalizeManager.Instance.Get("聖属性") + "</color>";
            default:
                return "";
        }
    }
}
