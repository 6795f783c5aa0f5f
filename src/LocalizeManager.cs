/*
 * Loads two pipe-separated translation tables from Resources at Start and answers text lookups by
 * the language that GameManager reports. Instance finds the scene's LocalizeManager lazily and
 * caches it, and Awake keeps just one tagged object alive across scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class LocalizeManager : MonoBehaviour
{

    private static LocalizeManager instance;

    /// <summary>
    /// Both dictionaries stay null until Start runs, so Get for Chinese or English must not be
    /// called before then.
    /// </summary>
    private Dictionary<string, string> sDictEN;
    private Dictionary<string, string> sDictCN;

    public static LocalizeManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = (LocalizeManager)FindObjectOfType(typeof(LocalizeManager));

                if (null == instance)
                {
                    Debug.Log(" LocalizeManager Instance Error ");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("LocalizeManager");

        if (1 < objs.Length)
        {
            Destroy(this.gameObject);
        }

        else
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }


    void Start()
    {
        sDictEN = initDIct(Resources.Load<TextAsset>("Text/english"));
        sDictCN = initDIct(Resources.Load<TextAsset>("Text/chinese"));
    }

    private Dictionary<string, string> initDIct(TextAsset csv)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        StringReader reader = new StringReader(csv.text);
        // Each line must hold at least one '|'; the first field is the key and the second the
        // value, further fields are ignored, and a literal backslash-n in either becomes a
        // newline. A repeated key makes Dictionary.Add throw.
        while (reader.Peek() > -1)
        {
            string[] lines = reader.ReadLine().Split('|');
            dict.Add(lines[0].Replace("\\n", "\n"), lines[1].Replace("\\n", "\n"));
            Debug.Log(lines[0].Replace("\\n", "\n"));
            Debug.Log(lines[1].Replace("\\n", "\n"));
        }
        return dict;
    }

    public string Get(string key)
    {
        // Japanese returns the key unchanged; Chinese and any other language look in their own
        // table and yield an empty string when the key is absent.
        if (GameManager.Instance.isJapanese())
        {
            return key;
        }
        if (GameManager.Instance.isChinese())
        {
            if (sDictCN.ContainsKey(key))
            {
                return sDictCN[key];
            }
            return string.Empty;
        }
        if (sDictEN.ContainsKey(key))
        {
            return sDictEN[key];
        }
        return string.Empty;
    }
}
