/*
 * Keeps a pool of instantiated prefabs, grouped by the prefab's instance ID, under this object's
 * transform, and persists across scenes. GetGameObject hands back a free pooled copy or
 * instantiates a new one, and ReleaseGameObject returns a copy by reparenting it here and
 * deactivating it. preLoad fills the pool ahead of use by creating and releasing copies of a fixed
 * set of UI and effect prefabs.
 */
using System.Collections.Generic;
using UnityEngine;


public class PrefabManager : MonoBehaviour
{

    private static PrefabManager instance;

    public static PrefabManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = (PrefabManager)FindObjectOfType(typeof(PrefabManager));

                if (null == instance)
                {
                    Debug.Log(" PrefabManager Instance Error ");
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Counts every object carrying the tag, so this one is destroyed when another tagged object
    /// already exists, for example when a scene that also holds a PrefabManager is loaded.
    /// </summary>
    void Awake()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("PrefabManager");

        if (1 < objs.Length)
        {
            Destroy(this.gameObject);
        }

        else
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }

    public void preLoad()
    {
        List<string> preLoadList = new List<string>();
        preLoadList.Add("Prefabs/MessageDialogView");
        preLoadList.Add("Prefabs/ConfirmDialogView");
        preLoadList.Add("Prefabs/ListDialog");

        // A path listed n times yields n pooled copies, since each entry is instantiated with
        // forceCreate; here 2 ModalPanel, 45 list cells and later 2 PopupText.
        for (int i = 0; i < 2; i++)
        {
            preLoadList.Add("Prefabs/ModalPanel");
        }

        for (int i = 0; i < 45; i++)
        {
            preLoadList.Add("Prefabs/ImageTextButtonListCell");
        }

        //battle Prefab
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/heal_LV1");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/heal_LV2");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/heal_LV3");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/impact");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/shockSpark");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/slash1");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/damageFlash");

        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/fire_LV1");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/fire_LV3");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/fire_LV5");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/ice_LV1");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/ice_LV3");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/ice_LV4");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/wind_LV1");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/wind_LV4");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/wind_LV5");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/thander_LV1");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/thander_LV4");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/thander_LV5");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/dark_LV1");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/dark_LV2");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/dark_LV3");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/shine_LV1");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/shine_LV2");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/shine_LV5");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/explosion_LV1");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/explosion_LV2");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/explosion_LV3");
        preLoadList.Add("KY_effects/QuestandRPGFX/prefab/bigban");

        for (int i = 0; i < 2; i++)
        {
            preLoadList.Add("Prefabs/PopupText");
        }

        // Each copy is created and released at once, so it ends inactive under this transform and
        // ready for reuse; Resources.Load must find every path.
        foreach (string path in preLoadList)
        {
            ReleaseGameObject(GetGameObject((GameObject)Resources.Load(path), Vector3.zero, Quaternion.identity, true));
        }
    }

    /// <summary>
    /// Maps a prefab's instance ID to every copy made from it, whether in use or free.
    /// </summary>
    private Dictionary<int, List<GameObject>> pooledGameObjects = new Dictionary<int, List<GameObject>>();

    public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return GetGameObject(prefab, position, rotation, false);
    }

    public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation, bool forceCreate)
    {
        int id = prefab.GetInstanceID();
        if (!pooledGameObjects.ContainsKey(id))
        {
            pooledGameObjects.Add(id, new List<GameObject>());
        }

        List<GameObject> gameObjects = pooledGameObjects[id];

        GameObject go = null;

        // Scans from the newest copy back; destroyed copies compare equal to null and are dropped,
        // and a copy counts as free only when its parent is this transform, so a caller must
        // reparent a copy it keeps or a later call may hand it out again.
        if (!forceCreate)
        {
            for (int i = gameObjects.Count - 1; i >= 0; i--)
            {
                go = (GameObject)gameObjects[i];

                if (go == null)
                {
                    gameObjects.RemoveAt(i);
                }

                else if (go.transform.parent == this.transform)
                {
                    go.transform.position = position;
                    go.transform.rotation = rotation;
                    go.SetActive(true);
                    return go;
                }
            }
        }

        // New copies are parented here and recorded before return, so the pool grows by one each
        // time no free copy is found.
        go = (GameObject)Instantiate(prefab, position, rotation);

        go.transform.SetParent(this.transform);
        gameObjects.Add(go);

        return go;
    }

    /// <summary>
    /// Only parent and active state change; position and rotation are set again by the next
    /// GetGameObject that reuses the copy.
    /// </summary>
    public void ReleaseGameObject(GameObject go)
    {
        go.transform.SetParent(this.transform);
        go.SetActive(false);
    }
}
