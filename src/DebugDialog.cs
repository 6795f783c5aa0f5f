/*
 * Debug panel whose buttons, wired once in Start, grant resources through GameManager or close the
 * panel by destroying its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugDialog : MonoBehaviour {
    public Text debugLog;
    public Button closeBtn;
    public Button disableDebugBtn;
    public Button tradeStoneBtn;
    public Button lvUpBtn;
    public Button goldBtn;
    public Button summonScrollBtn;

    // Use this for initialization
    void Start () {
        this.closeBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            Destroy(this.gameObject);
        }));
        this.tradeStoneBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            // Grants one of item 48 and, if a partner loads, calls addTired(10); nothing happens
            // when nowData is null.
            GameDataModel nowData = GameManager.Instance.nowData;
            if (nowData != null) {
                GameManager.Instance.addItem(48, 1);
                CharacterModel loadedPartner = GameManager.Instance.loadPartner();
                if (loadedPartner != null) {
                    loadedPartner.addTired(10);
                }
            }
        }));
        this.lvUpBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            CharacterModel loadedPartner = GameManager.Instance.loadPartner();
            if (loadedPartner != null) {
                // Adds the partner's nextLevelExp as experience, plus 10 love. Unlike the other
                // buttons, this one does not check nowData.
                loadedPartner.addExp(loadedPartner.nextLevelExp);
                loadedPartner.addLove(10);
            }
        }));
        this.goldBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            GameDataModel nowData = GameManager.Instance.nowData;
            if (nowData != null) {
                    // Adds 10000 money only when nowData is set.
                    GameManager.Instance.addMoney(10000);
            }
        }));
        this.summonScrollBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            GameDataModel nowData = GameManager.Instance.nowData;
            if (nowData != null) {
                // One each of items 1, 2 and 3.
                GameManager.Instance.addItem(1, 1);
                GameManager.Instance.addItem(2, 1);
                GameManager.Instance.addItem(3, 1);
            }
        }));
    }
	
	// Update is called once per frame
	void Update () {
	}
}
