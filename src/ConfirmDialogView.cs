using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class only holds references; it sets no text and wires no buttons itself.
/// </summary>
public class ConfirmDialogView : MonoBehaviour {
    public HyphenationJpn messageText;
    public Button singleBtn;
    public Text singleBtnText;
    public Button leftBtn;
    public Text leftBtnText;
    public Button rightBtn;
    public Text rightBtnText;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
