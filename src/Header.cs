/*
 * Top bar that shows money and the partner's name, condition and Lv/HP/MP, and opens the menu. The
 * menu button creates a MenuDialog through PrefabManager, hands it the canvas and
 * beforeTransferAction, and shows it as a modal dialog. When the dialog closes, the menu is
 * released again. setBtnLock can block the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class Header : MonoBehaviour {
    public Text money;
    public Text demiName;
    public Text status;
    public Button menuBtn;
    public GameObject canvas;
    private bool isBtnLock = false;
    public UnityEngine.Events.UnityAction beforeTransferAction;

    // Use this for initialization
    void Start () {
        this.menuBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            // The lock is checked at click time, so setBtnLock takes effect without re-adding the
            // listener.
            if (isBtnLock) {
                return;
            }
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameObject menu = null;
            if (GameManager.IsChina()) {
                menu = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/MenuDialog_China"), Vector3.zero, Quaternion.identity);
            } else {
                menu = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/MenuDialog"), Vector3.zero, Quaternion.identity);
            }
            MenuDialog menuDialog = menu.GetComponent<MenuDialog>();
            menuDialog.canvas = this.canvas;
            // beforeTransferAction is read when the button is clicked, so an action assigned after
            // Start is still passed on.
            menuDialog.beforeTransferAction = beforeTransferAction;
            ModalDialog dialog = GameManager.Instance.createModalDialog(this.canvas, null, menu, string.Empty);
            menuDialog.dialog = dialog;
            GameManager.Instance.showDialog(dialog, () => {
                // Parents loadingLock under the menu right before the menu is released, so the two
                // are released together.
                menuDialog.loadingLock.transform.SetParent(menu.transform);
                PrefabManager.Instance.ReleaseGameObject(menu);
                Debug.Log("MenuDialog closed");
            });
        }));
    }

    public void setHeaderStatus() {
        // Needs a loaded save and partner, because the overload reads both without null checks.
        setHeaderStatus(GameManager.Instance.loadPartner());
    }

    public void setHeaderStatus(CharacterModel partner) {
        this.money.text = LocalizeManager.Instance.Get("所持金 ") + GameManager.Instance.nowData.money + "G";
        string condition = string.Empty;
        // A trip overrides the condition: rest and other trips get fixed colors and labels. Only
        // otherwise are Common's condition color and name used.
        if (partner.tripEndTime != null) {
            if (partner.isRestTrip) {
                condition = "   <size=26><color=#088>" + LocalizeManager.Instance.Get("[状態 : 治療中]") + "</color></size>";
            }
            else {
                condition = "   <size=26><color=#65F>" + LocalizeManager.Instance.Get("[状態 : 遠征中]") + "</color></size>";
            }
        }
        else {
            condition = "   <size=26><color=" + Common.getConditionColorHex(partner) + ">[" + LocalizeManager.Instance.Get("状態 : ") + Common.getConditionName(partner) + "]</color></size>";
        }
        this.demiName.text = partner.getName() + condition;
        // Example result: "Lv 5  HP 30/40  MP 10/12".
        this.status.text = "Lv " + partner.level
            + "  HP " + partner.hp + "/" + partner.maxHp
            + "  MP " + partner.mp + "/" + partner.maxMp;
    }

    public void setBtnLock(bool isBtnLock) {
        this.isBtnLock = isBtnLock;
        if (this.isBtnLock) {
            // Dimming to 40% opacity is the only visual sign of the lock; the click handler just
            // returns while locked.
            this.menuBtn.image.color = new Color(1f, 1f, 1f, 0.4f);
        } else {
            this.menuBtn.image.color = new Color(1f, 1f, 1f, 1f);
        }
    }
}
