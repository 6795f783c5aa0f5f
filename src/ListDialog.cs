/*
 * Places ImageTextButtonListCell rows under itself, tracks them in cellList, and releases all of
 * them through PrefabManager in clearListDialog.
 */
using UnityEngine;
using System.Collections.Generic;

public class ListDialog : MonoBehaviour {
    private List<GameObject> cellList = new List<GameObject>();

    public void clearListDialog() {
        foreach(GameObject o in this.cellList) {
            PrefabManager.Instance.ReleaseGameObject(o);
        }
        this.cellList.Clear();
    }

    /// <summary>
    /// ImageTextButtonListCell を追加する
    /// </summary>
    public GameObject addImageTextButtonListCell(float listHeight) {
        GameObject go = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ImageTextButtonListCell"), Vector3.zero, Quaternion.identity);
        ImageTextButtonListCell cell = go.GetComponent<ImageTextButtonListCell>();
        // clear resets texts, sprite and listeners, so the row starts blank whatever state the
        // instance was in.
        cell.clear();
        go.transform.SetParent(this.transform);
        // The caller supplies the running list height and this method does not advance it; 240
        // puts the row at y -240.
        go.transform.localPosition = new Vector3(0f, -listHeight, 0f);
        go.transform.localScale = new Vector3(1f, 1f, 0f);
        this.cellList.Add(go);
        return go;
    }
}
