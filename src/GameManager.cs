using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


/// <summary>
/// Holds the game in play (nowData), the save slots, the settings, the open modal dialogs and the
/// network clock. Lives on a persistent object tagged "GameManager", like the other managers.
/// </summary>
public class GameManager : MonoBehaviour
{

    private static GameManager instance;

    /// <summary>
    /// SNTP server asked by getUTCDateTime (inspector values).
    /// </summary>
    public string ntpHost = "pool.ntp.org";
    public int ntpPort = 123;

    public GameDataModel nowData;

    /// <summary>
    /// Stack of the dialogs on screen: the last entry is the topmost one.
    /// </summary>
    public List<ModalDialog> modalDialogList = new List<ModalDialog>();

    public bool isStartGame;

    private const int NTP_TIMEOUT_MS = 3000;
    private const int KILL_QUEST_COUNT = 3;

    private const string SOUND_KEY = "SoundSetting";
    private const string LANGUAGE_KEY = "LanguageSetting";
    private const string DISPLAY_QUALITY_KEY = "DisplayQualitySetting";
    private const string GPGS_SIGN_OUT_KEY = "GPGSSignOutFlag";
    private const string GPGS_SIGN_IN_KEY = "GPGSSignInFlag";

    // Language index as in the settings dropdown: 0 Japanese, 1 English, 2 Chinese. -1 = not read yet.
    private int languageIndex = -1;

    public static GameManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = (GameManager)FindObjectOfType(typeof(GameManager));

                if (null == instance)
                {
                    Debug.Log(" GameManager Instance Error ");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("GameManager");

        if (1 < objs.Length)
        {
            Destroy(this.gameObject);
        }

        else
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }

    /// <summary>
    /// Region build flag (scripting define symbol CHINA), independent of the language.
    /// </summary>
    public static bool IsChina()
    {
#if CHINA
        return true;
#else
        return false;
#endif
    }

    /// <summary>
    /// Runs on this persistent object, so the action still fires after a scene change.
    /// </summary>
    public void DelayAction(float seconds, UnityAction action)
    {
        StartCoroutine(delayEnumerator(seconds, action));
    }

    private IEnumerator delayEnumerator(float seconds, UnityAction action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    // ---- Save slots (1 to 3), one file each ----

    private string slotPath(int slot)
    {
        return Path.Combine(Application.persistentDataPath, "savedata" + slot + ".dat");
    }

    /// <summary>
    /// Also makes the loaded slot the game in play; null when the slot is empty or unreadable.
    /// </summary>
    public GameDataModel loadGameData(int slot)
    {
        string path = slotPath(slot);
        nowData = File.Exists(path) ? toObject<GameDataModel>(File.ReadAllBytes(path)) : null;
        return nowData;
    }

    /// <summary>
    /// A new game holds only one each of the three summon stones (items 1, 2, 3) for the tutorial.
    /// </summary>
    public void initGameData(int slot)
    {
        nowData = new GameDataModel(slot);
        for (int itemId = 1; itemId <= 3; itemId++)
        {
            nowData.itemDict[itemId] = new ItemModel(itemId, 1);
        }
        saveGameData();
    }

    public void saveGameData()
    {
        if (nowData != null)
        {
            saveGameData(nowData.id, nowData);
        }
    }

    /// <summary>
    /// A null data (an empty slot in a cloud backup) empties the slot.
    /// </summary>
    public void saveGameData(int slot, GameDataModel data)
    {
        if (data == null)
        {
            deleteGameData(slot);
            return;
        }
        data.id = slot;
        File.WriteAllBytes(slotPath(slot), toByteArray(data));
    }

    public void deleteGameData(int slot)
    {
        string path = slotPath(slot);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        if (nowData != null && nowData.id == slot)
        {
            nowData = null;
        }
    }

    /// <summary>
    /// Returns null instead of throwing when the bytes are not a T.
    /// </summary>
    public T toObject<T>(byte[] data) where T : class
    {
        try
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(stream) as T;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    public byte[] toByteArray(object obj)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            new BinaryFormatter().Serialize(stream, obj);
            return stream.ToArray();
        }
    }

    // ---- Party, items and money (every change is saved) ----

    public CharacterModel loadPartner()
    {
        if (nowData == null)
        {
            return null;
        }
        return loadMember(nowData.partnerId);
    }

    /// <summary>
    /// The live instance held in nowData, or null.
    /// </summary>
    public CharacterModel loadMember(int id)
    {
        CharacterModel member;
        nowData.memberDict.TryGetValue(id, out member);
        return member;
    }

    public void setMember(CharacterModel member)
    {
        nowData.memberDict[member.id] = member;
        saveGameData();
    }

    public void setPartner(CharacterModel member)
    {
        nowData.partnerId = member.id;
        saveGameData();
    }

    public bool existMember(int charaId)
    {
        return nowData.memberDict.ContainsKey(charaId);
    }

    /// <summary>
    /// The live instance held in nowData, or null if the item was never owned.
    /// </summary>
    public ItemModel loadItem(int id)
    {
        ItemModel item;
        nowData.itemDict.TryGetValue(id, out item);
        return item;
    }

    public void setItem(ItemModel item)
    {
        nowData.itemDict[item.id] = item;
        saveGameData();
    }

    /// <summary>
    /// A negative count consumes. Entries stay at count 0, so the dictionary records every item
    /// ever owned.
    /// </summary>
    public void addItem(int itemId, int count)
    {
        ItemModel item = loadItem(itemId);
        if (item == null)
        {
            nowData.itemDict[itemId] = new ItemModel(itemId, count);
        }
        else
        {
            item.haveCount += count;
        }
        saveGameData();
    }

    public bool existCollectItem(int itemId)
    {
        return nowData.itemDict.ContainsKey(itemId);
    }

    public List<ItemModel> getHaveItemList(ItemModel.ITEM_TYPE type)
    {
        return getHaveItemList(new List<ItemModel.ITEM_TYPE>() { type });
    }

    /// <summary>
    /// Owned items (count above 0) grouped in the order of the given types, each group by id.
    /// </summary>
    public List<ItemModel> getHaveItemList(List<ItemModel.ITEM_TYPE> types)
    {
        List<ItemModel> items = nowData.itemList();
        List<ItemModel> haveList = new List<ItemModel>();
        foreach (ItemModel.ITEM_TYPE type in types)
        {
            foreach (ItemModel item in items)
            {
                if (item.haveCount > 0 && item.getTable().type == (int)type)
                {
                    haveList.Add(item);
                }
            }
        }
        return haveList;
    }

    public void addMoney(int amount)
    {
        nowData.money += amount;
        saveGameData();
    }

    public void setIsConfirmIAB(bool isConfirm)
    {
        nowData.isConfirmIAB = isConfirm;
        saveGameData();
    }

    /// <summary>
    /// A summon book (SUMMON_BOOK) is never used up; a summon stone is. A character already in the
    /// party is returned as it is, so the caller sees no new member.
    /// </summary>
    public CharacterModel summon(ItemTable summonItem)
    {
        CharacterTable table = SQLiteManager.Instance.getSummonCharacter(summonItem.type);
        if (summonItem.type != (int)ItemModel.ITEM_TYPE.SUMMON_BOOK)
        {
            addItem(summonItem.id, -1);
        }
        CharacterModel member = loadMember(table.id);
        if (member == null)
        {
            member = new CharacterModel(table.id);
            setMember(member);
        }
        return member;
    }

    // ---- Dungeon, monsters and quests ----

    public void setDungeonData(DungeonDataModel dungeonData)
    {
        nowData.dungeon = dungeonData;
        saveGameData();
    }

    /// <summary>
    /// The partner is not serialized, so it is attached again as the live member.
    /// </summary>
    public DungeonDataModel loadDungeonData()
    {
        if (nowData.dungeon != null)
        {
            nowData.dungeon.partner = loadPartner();
        }
        return nowData.dungeon;
    }

    public bool existKilledMonster(int monsterId)
    {
        return nowData.killedMonsterIdDict.ContainsKey(monsterId);
    }

    public void setKilledMonster(int monsterId)
    {
        int count;
        nowData.killedMonsterIdDict.TryGetValue(monsterId, out count);
        nowData.killedMonsterIdDict[monsterId] = count + 1;
        saveGameData();
    }

    /// <summary>
    /// Issues three quests whose id is their list index. Targets are the normal monsters of the
    /// open dungeons: rows in order up to and including the first whose boss is not killed yet.
    /// </summary>
    public void refreshKillQuestList(DateTime jstDate)
    {
        List<int> pool = new List<int>();
        foreach (DataRow row in SQLiteManager.Instance.getDataTable("dungeon").Rows)
        {
            DungeonTable dungeon = new DungeonTable(row);
            foreach (int monsterId in dungeon.monsterList)
            {
                if (!pool.Contains(monsterId))
                {
                    pool.Add(monsterId);
                }
            }
            if (!existKilledMonster(dungeon.bossId))
            {
                break;
            }
        }

        // Targets differ while the pool allows it; a small pool starts over.
        List<int> left = new List<int>();
        nowData.killQuestList = new List<KillQuestModel>();
        for (int i = 0; i < KILL_QUEST_COUNT && pool.Count > 0; i++)
        {
            if (left.Count == 0)
            {
                left.AddRange(pool);
            }
            int index = UnityEngine.Random.Range(0, left.Count);
            nowData.killQuestList.Add(new KillQuestModel(i, left[index]));
            left.RemoveAt(index);
        }
        nowData.killQuestRefreshDate = jstDate;
        saveGameData();
    }

    // ---- Network time ----

    /// <summary>
    /// One SNTP query on a worker thread; the callback runs on the main thread with the UTC time,
    /// or null when no answer came within the timeout.
    /// </summary>
    public void getUTCDateTime(UnityAction<DateTime?> callback)
    {
        string host = ntpHost;
        int port = ntpPort;
        Task<DateTime?> query = Task.Run(() => queryNtp(host, port));
        StartCoroutine(utcDateTimeEnumerator(query, callback));
    }

    private IEnumerator utcDateTimeEnumerator(Task<DateTime?> query, UnityAction<DateTime?> callback)
    {
        while (!query.IsCompleted)
        {
            yield return 0;
        }
        callback(query.Result);
    }

    private static DateTime? queryNtp(string host, int port)
    {
        try
        {
            using (UdpClient client = new UdpClient())
            {
                client.Client.ReceiveTimeout = NTP_TIMEOUT_MS;
                client.Connect(host, port);
                byte[] request = new byte[48];
                request[0] = 0x1B; // LI 0, version 3, mode 3 (client)
                client.Send(request, request.Length);

                IPEndPoint remote = null;
                byte[] reply = client.Receive(ref remote);
                if (reply.Length < 48)
                {
                    return null;
                }
                // Transmit timestamp (bytes 40-47): big-endian seconds and fraction since 1900.
                ulong seconds = 0;
                ulong fraction = 0;
                for (int i = 0; i < 4; i++)
                {
                    seconds = (seconds << 8) | reply[40 + i];
                    fraction = (fraction << 8) | reply[44 + i];
                }
                return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                    .AddSeconds(seconds)
                    .AddMilliseconds(fraction * 1000.0 / 4294967296.0);
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    public void startLoadingIndicator()
    {
        Handheld.StartActivityIndicator();
    }

    public void stopLoadingIndicator()
    {
        Handheld.StopActivityIndicator();
    }

    // ---- Dialogs ----

    /// <summary>
    /// Takes a pooled ModalPanel, stretches it over the canvas and clears what an earlier use left
    /// on it (title and actions). It is pushed onto modalDialogList by showDialog.
    /// </summary>
    public ModalDialog createModalDialog(GameObject parentCanvas, GameObject rootObject, GameObject contents, string title = null)
    {
        GameObject obj = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ModalPanel"), Vector3.zero, Quaternion.identity);
        obj.transform.SetParent(parentCanvas.transform);
        RectTransform rect = (RectTransform)obj.transform;
        rect.sizeDelta = new Vector2(0, 0);
        rect.anchoredPosition = new Vector2(0, 0);
        rect.localPosition = new Vector3(0, 0, 0);
        rect.localScale = new Vector3(1, 1, 1);
        obj.transform.SetAsLastSibling();

        ModalDialog dialog = obj.GetComponent<ModalDialog>();
        dialog.rootObject = rootObject;
        dialog.mainContentsPanel = contents;
        dialog.titleText.text = title ?? string.Empty;
        dialog.showedAction = null;
        dialog.closeBtnAction = null;
        dialog.closedAction = null;
        return dialog;
    }

    /// <summary>
    /// closedAction replaces any earlier one (null with one argument).
    /// </summary>
    public void showDialog(ModalDialog dialog, UnityAction closedAction = null)
    {
        dialog.closedAction = closedAction;
        modalDialogList.Add(dialog);
        dialog.transform.SetAsLastSibling();
        dialog.show();
    }

    /// <summary>
    /// Closes the topmost dialog, keeping its closedAction.
    /// </summary>
    public void disShowDialog()
    {
        modalDialogList[modalDialogList.Count - 1].disShow();
    }

    /// <summary>
    /// Closes the topmost dialog, replacing its closedAction.
    /// </summary>
    public void disShowDialog(UnityAction closedAction)
    {
        modalDialogList[modalDialogList.Count - 1].disShow(closedAction);
    }

    /// <summary>
    /// Called by ModalDialog when its close animation ends, before its closedAction.
    /// </summary>
    public void removeDialogList()
    {
        if (modalDialogList.Count > 0)
        {
            modalDialogList.RemoveAt(modalDialogList.Count - 1);
        }
    }

    public ConfirmDialogView createConfirmDialog(string message, string singleBtnText)
    {
        ConfirmDialogView view = createConfirmDialogView(message, true);
        view.singleBtnText.text = singleBtnText;
        return view;
    }

    public ConfirmDialogView createConfirmDialog(string message, string leftBtnText, string rightBtnText)
    {
        ConfirmDialogView view = createConfirmDialogView(message, false);
        view.leftBtnText.text = leftBtnText;
        view.rightBtnText.text = rightBtnText;
        return view;
    }

    /// <summary>
    /// Callers add listeners and restyle the single button on pooled views, so listeners are
    /// removed and the button's colour and font size are reset to the prefab's.
    /// </summary>
    private ConfirmDialogView createConfirmDialogView(string message, bool isSingle)
    {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/ConfirmDialogView");
        ConfirmDialogView original = prefab.GetComponent<ConfirmDialogView>();
        ConfirmDialogView view = PrefabManager.Instance.GetGameObject(prefab, Vector3.zero, Quaternion.identity).GetComponent<ConfirmDialogView>();

        view.messageText.SetText(message);
        foreach (Button btn in new Button[] { view.singleBtn, view.leftBtn, view.rightBtn })
        {
            btn.onClick.RemoveAllListeners();
        }
        view.singleBtn.image.color = original.singleBtn.image.color;
        view.singleBtnText.fontSize = original.singleBtnText.fontSize;
        view.singleBtn.gameObject.SetActive(isSingle);
        view.leftBtn.gameObject.SetActive(!isSingle);
        view.rightBtn.gameObject.SetActive(!isSingle);
        return view;
    }

    /// <summary>
    /// The caller wraps the view in a modal dialog and releases it when closed.
    /// </summary>
    public MessageDialogView createMessageDialog(string message)
    {
        MessageDialogView view = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/MessageDialogView"), Vector3.zero, Quaternion.identity).GetComponent<MessageDialogView>();
        view.messageText.SetText(message);
        return view;
    }

    /// <summary>
    /// Shows a message and returns at once; the view goes back to the pool when closed.
    /// </summary>
    public void showMessageDialog(GameObject parentCanvas, GameObject rootObject, string message, string title = null)
    {
        MessageDialogView view = createMessageDialog(message);
        showDialog(createModalDialog(parentCanvas, rootObject, view.gameObject, title), () =>
        {
            PrefabManager.Instance.ReleaseGameObject(view.gameObject);
        });
    }

    public void showRewardDialog(GameObject parentCanvas, GameObject rootObject, string text, Sprite sprite)
    {
        RewardDialogView view = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/RewardDialogView"), Vector3.zero, Quaternion.identity).GetComponent<RewardDialogView>();
        view.init(text, sprite);
        showDialog(createModalDialog(parentCanvas, rootObject, view.gameObject), () =>
        {
            PrefabManager.Instance.ReleaseGameObject(view.gameObject);
        });
    }

    // ---- Settings (PlayerPrefs). No argument: apply the stored value; with one: store and apply ----

    public bool SoundSetting()
    {
        return PlayerPrefs.GetInt(SOUND_KEY, 1) == 1;
    }

    public void setSoundSetting()
    {
        // Volume of the whole listener: SoundManager ramps bgm.volume itself for fades.
        AudioListener.volume = SoundSetting() ? 1f : 0f;
    }

    public void setSoundSetting(bool isOn)
    {
        PlayerPrefs.SetInt(SOUND_KEY, isOn ? 1 : 0);
        PlayerPrefs.Save();
        setSoundSetting();
    }

    /// <summary>
    /// Until the player picks one, the language follows the device: Japanese, Chinese, else English.
    /// </summary>
    public int LanguageSetting()
    {
        if (languageIndex < 0)
        {
            setLanguageSetting();
        }
        return languageIndex;
    }

    public void setLanguageSetting()
    {
        int systemIndex = 1;
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Japanese:
                systemIndex = 0;
                break;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
                systemIndex = 2;
                break;
        }
        languageIndex = PlayerPrefs.GetInt(LANGUAGE_KEY, systemIndex);
    }

    public void setLanguageSetting(int index)
    {
        PlayerPrefs.SetInt(LANGUAGE_KEY, index);
        PlayerPrefs.Save();
        languageIndex = index;
    }

    public bool isJapanese()
    {
        return LanguageSetting() == 0;
    }

    public bool isChinese()
    {
        return LanguageSetting() == 2;
    }

    public int DisplayQualitySetting()
    {
        return PlayerPrefs.GetInt(DISPLAY_QUALITY_KEY, QualitySettings.GetQualityLevel());
    }

    public void setDisplayQualitySetting()
    {
        QualitySettings.SetQualityLevel(DisplayQualitySetting(), true);
    }

    public void setDisplayQualitySetting(int index)
    {
        PlayerPrefs.SetInt(DISPLAY_QUALITY_KEY, index);
        PlayerPrefs.Save();
        setDisplayQualitySetting();
    }

    public bool GPGSSignOutFlag()
    {
        return PlayerPrefs.GetInt(GPGS_SIGN_OUT_KEY, 0) == 1;
    }

    public void setGPGSSignOutFlag(bool flag)
    {
        PlayerPrefs.SetInt(GPGS_SIGN_OUT_KEY, flag ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void setGPGSSignInFlag(bool flag)
    {
        PlayerPrefs.SetInt(GPGS_SIGN_IN_KEY, flag ? 1 : 0);
        PlayerPrefs.Save();
    }
}
