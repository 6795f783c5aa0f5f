/*
 * Reads game tables from a language-specific SQLite database and turns rows into item and
 * character lists. getDataTable picks the database by the language GameManager reports and returns
 * every row ordered by id; getItemListWithType filters item rows by type, and getSummonCharacter
 * picks a random character row of a type chosen from an item type. The first Instance access
 * deletes three database files from persistentDataPath before locating the component.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SQLiteManager : MonoBehaviour
{

    private static SQLiteManager instance;

    public static SQLiteManager Instance
    {
        get
        {
            // The deletions run only while instance is unset, so they happen once per session when
            // a SQLiteManager is found, and on each access while none is.
            if (null == instance)
            {
                string filePath = Path.Combine(Application.persistentDataPath, "gamedata_sqlite_cn");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                filePath = Path.Combine(Application.persistentDataPath, "gamedata_sqlite_en");

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                filePath = Path.Combine(Application.persistentDataPath, "gamedata_sqlite");

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                instance = (SQLiteManager)FindObjectOfType(typeof(SQLiteManager));

                if (null == instance)
                {
                    Debug.Log(" SQLiteManager Instance Error ");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("SQLiteManager");

        if (1 < objs.Length)
        {
            Destroy(this.gameObject);
        }

        else
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }

    public DataTable getDataTable(string tableName)
    {
        SqliteDatabase sqlDB;
        // Japanese uses gamedata_sqlite, Chinese gamedata_sqlite_cn and any other language
        // gamedata_sqlite_en; a new SqliteDatabase is made on each call.
        if (GameManager.Instance.isJapanese())
        {
            sqlDB = new SqliteDatabase("gamedata_sqlite");
        }
        else if (GameManager.Instance.isChinese())
        {
            sqlDB = new SqliteDatabase("gamedata_sqlite_cn");
        }
        else
        {
            sqlDB = new SqliteDatabase("gamedata_sqlite_en");
        }

        // The name is wrapped in double quotes with inner quotes doubled, as SQL identifier
        // quoting requires: item becomes "item", a"b becomes "a""b", and null becomes "".
        string quotedTableName = "\"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"";
        DataTable dt = sqlDB.ExecuteQuery("select * from " + quotedTableName + " order by id asc");
        return dt;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public List<ItemTable> getItemListWithType(ItemModel.ITEM_TYPE itemType)
    {
        return this.getItemListWithType(new List<ItemModel.ITEM_TYPE>() { itemType });
    }

    public List<ItemTable> getItemListWithType(List<ItemModel.ITEM_TYPE> itemTypeList)
    {
        DataTable items = this.getDataTable("item");
        List<ItemTable> collectItems = new List<ItemTable>();

        // Keeps a row when its type column equals any requested type; rows keep the query's id
        // order, and an empty type list gives an empty result.
        foreach (DataRow row in items.Rows)
        {
            bool hasType = false;
            int type = (int)row["type"];
            foreach (ItemModel.ITEM_TYPE _itemType in itemTypeList)
            {
                if ((int)_itemType == type)
                {
                    hasType = true;
                    break;
                }
            }
            if (!hasType)
            {
                continue;
            }
            collectItems.Add(new ItemTable((int)row["id"]));
        }
        return collectItems;
    }

    public CharacterTable getSummonCharacter(int itemType)
    {
        DataTable characters = this.getDataTable("character");
        CharacterModel.CHARA_TYPE charType = CharacterModel.CHARA_TYPE.GOOD;

        // 19 picks good, neutral or evil with equal chance, since integer Random.Range excludes
        // its upper bound 3; 13, 14 and 15 map to one type each; any other value keeps GOOD.
        switch (itemType)
        {
            case 19:
                int mix = Random.Range(0, 3);
                if (mix == 0)
                {
                    charType = CharacterModel.CHARA_TYPE.GOOD;
                }
                else if (mix == 1)
                {
                    charType = CharacterModel.CHARA_TYPE.NEUTRAL;
                }
                else
                {
                    charType = CharacterModel.CHARA_TYPE.EVIL;
                }
                break;
            case 13:
                charType = CharacterModel.CHARA_TYPE.GOOD;
                break;
            case 14:
                charType = CharacterModel.CHARA_TYPE.NEUTRAL;
                break;
            case 15:
                charType = CharacterModel.CHARA_TYPE.EVIL;
                break;
        }

        List<CharacterTable> collectChars = new List<CharacterTable>();

        foreach (DataRow row in characters.Rows)
        {
            int type = (int)row["type"];
            if ((int)charType != type)
            {
                continue;
            }
            collectChars.Add(new CharacterTable((int)row["id"]));
        }

        // Random.Range(0, Count) returns an index below Count, so at least one character row of
        // the chosen type must exist for the lookup to succeed.
        int rdnIdx = Random.Range(0, collectChars.Count);

        return collectChars[rdnIdx];
    }
}
