/*
 * Reusable list row with an id, an image, a title, two detail texts and a click action. Every
 * initCellParameter overload funnels into the one taking a Sprite and isDisable, filling defaults
 * on the way: detail2 becomes empty, isDisable becomes false, and an image path is loaded with
 * Resources.Load. The id is set only by overloads that take one. clear blanks the row for reuse.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageTextButtonListCell : MonoBehaviour {
    /// <summary>
    /// Only the id-taking overloads and no other method write this, so the other overloads and
    /// clear keep the previous value on a reused cell.
    /// </summary>
    public int id;
    public Image image;
    public Text title;
    public HyphenationJpn detail;
    public Text detail2;
    public Button cellBtn;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Passes an empty detail2 and resolves to the five-argument path overload, which then adds
    /// isDisable false.
    /// </summary>
    public void initCellParameter(int id, string title, string detail, string imagePath, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction) {
        this.id = id;
        this.initCellParameter(title, detail, string.Empty, imagePath, cellBtnAction);
    }

    public void initCellParameter(int id, string title, string detail, string detail2, string imagePath, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction) {
        this.id = id;
        // Resources.Load<Sprite> gives null when nothing is found at the path, which leaves the
        // image without a sprite.
        this.initCellParameter(title, detail, detail2, Resources.Load<Sprite>(imagePath), cellBtnAction);
    }

    public void initCellParameter(int id, string title, string detail, string detail2, Sprite sprite, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction) {
        this.id = id;
        this.initCellParameter(title, detail, detail2, sprite, cellBtnAction);
    }

    public void initCellParameter(int id, string title, string detail, string detail2, string imagePath, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction, bool isDisable) {
        this.id = id;
        this.initCellParameter(title, detail, detail2, Resources.Load<Sprite>(imagePath), cellBtnAction, isDisable);
    }

    public void initCellParameter(int id, string title, string detail, string detail2, Sprite sprite, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction, bool isDisable) {
        this.id = id;
        this.initCellParameter(title, detail, detail2, sprite, cellBtnAction, isDisable);
    }

    public void initCellParameter(string title, string detail, string imagePath, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction) {
        this.initCellParameter(title, detail, string.Empty, imagePath, cellBtnAction);
    }

    public void initCellParameter(string title, string detail, string detail2, string imagePath, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction) {
        this.initCellParameter(title, detail, detail2, imagePath, cellBtnAction, false);
    }

    public void initCellParameter(string title, string detail, string detail2, Sprite sprite, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction) {
        this.initCellParameter(title, detail, detail2, sprite, cellBtnAction, false);
    }

    public void initCellParameter(string title, string detail, string detail2, string imagePath, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction, bool isDisable) {
        this.initCellParameter(title, detail, detail2, Resources.Load<Sprite>(imagePath), cellBtnAction, isDisable);
    }

    /// <summary>
    /// Resets colors and the listener before the content, so a reused cell carries nothing over.
    /// Alpha returns to 1 because clear sets it to 0.
    /// </summary>
    public void initCellParameter(string title, string detail, string detail2, Sprite sprite, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction, bool isDisable) {
        this.disableCellColor(isDisable);
        this.setCellBtnAction(cellBtnAction);
        this.title.text = title;
        this.detail.SetText(detail);
        this.detail2.text = detail2;
        this.image.sprite = sprite;
        this.image.color = new Color(1f, 1f, 1f, 1f);
    }

    /// <summary>
    /// Only tints the button's color states, and clicks are not blocked. Disabled rows get a 0.2
    /// black tint in every state; enabled rows are transparent except for 0.15 while pressed.
    /// </summary>
    public void disableCellColor(bool isDisable) {
        ColorBlock colors = this.cellBtn.colors;
        if (isDisable) {
            colors.normalColor = new Color(0f, 0f, 0f, 0.2f);
            colors.highlightedColor = new Color(0f, 0f, 0f, 0.2f);
            colors.pressedColor = new Color(0f, 0f, 0f, 0.2f);
            colors.disabledColor = new Color(0f, 0f, 0f, 0.2f);
        }
        else {
            colors.normalColor = new Color(0f, 0f, 0f, 0f);
            colors.highlightedColor = new Color(0f, 0f, 0f, 0f);
            colors.pressedColor = new Color(0f, 0f, 0f, 0.15f);
            colors.disabledColor = new Color(0f, 0f, 0f, 0f);
        }
        this.cellBtn.colors = colors;
    }

    public void setCellBtnAction(UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction) {
        // Removing old listeners first keeps a reused cell from firing an earlier row's action. A
        // null action leaves the cell with no listener.
        this.cellBtn.onClick.RemoveAllListeners();
        if (cellBtnAction != null) {
            this.cellBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                // Passes the cell itself, so the callback can read id and the other fields.
                cellBtnAction(this);
            }));
        }
    }

    public void clear() {
        this.cellBtn.onClick.RemoveAllListeners();
        this.title.text = string.Empty;
        this.detail.SetText(string.Empty);
        this.detail2.text = string.Empty;
        this.image.sprite = null;
        // Alpha 0 hides the image, so an empty cell shows no blank sprite.
        this.image.color = new Color(1f, 1f, 1f, 0f);
    }
}
