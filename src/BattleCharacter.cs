/*
 * Shows one battler's image, optional name and an action gauge. Update fills the gauge from empty
 * to full as actionRemainTime runs down, and pauses whenever the scene is not in battle or
 * stopActionFlag is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleCharacter : MonoBehaviour {
    public Image image;
    public GameObject effect;
    public MonsterModel monster = null;
    public Button touchArea;
    public Text monsterName;
    public float actionSec;
    public float actionRemainTime;
    public bool isDeadAnime;
    public GameObject actionGuageBG;
    public Image actionGuage;
    public BattleScene scene;
    public bool isPartner;
    public GameObject targetIcon;

    // Update is called once per frame
    void Update() {
        if (actionGuage == null || scene == null || !scene.isBattle || scene.stopActionFlag) {
            return;
        }
        if (actionRemainTime > 0) {
            actionRemainTime -= Time.deltaTime;
            // Fill is the share of actionSec that has elapsed: with actionSec 2 and 0.5 s left, it
            // is 1 - 0.25 = 0.75.
            actionGuage.fillAmount = 1f - (actionRemainTime / actionSec);
        }
    }

    /// <summary>
    /// モンスターを設定する
    /// </summary>
    /// <param name="monster">モンスターデータ</param>
    public void setMonster(MonsterModel monster) {
        this.monster = monster;
        // Partners keep their name text and gauge background unchanged, and a null monster only
        // clears the field.
        if (isPartner == false && monster != null) {
            monsterName.text = monster.getTable().name;
            actionGuageBG.SetActive(true);
        }
    }

    public void setColor(float r, float g, float b, float a) {
		this.image.color = new Color(r, g, b, a);
        if (isPartner == false && this.monsterName != null) {
            this.monsterName.color = new Color(r, g, b, a);
        }
	}
}
