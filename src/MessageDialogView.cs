using UnityEngine;

/// <summary>
/// Holds the text component of a message dialog.
/// </summary>
public class MessageDialogView : MonoBehaviour
{
    public HyphenationJpn messageText;// 表示するテキスト

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

}
