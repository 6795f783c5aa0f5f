/*
 * Runs the action button's cooldown. setActiveButton(false) covers the button with a full mask and
 * starts a countdown of actionSec. Update shrinks the mask while the battle runs unpaused, and at
 * zero calls setActiveButton(true) to uncover the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleFooter : MonoBehaviour {
    public Button actionBtn;
    public Text btnTxt;
    public Image btnMask;
    float actionRemainTime = 0f;
    public float actionSec;
    public BattleScene scene;

    // Update is called once per frame
    void Update() {
        if (scene == null || !scene.isBattle || scene.stopActionFlag) {
            return;
        }
        if (actionRemainTime > 0) {
            actionRemainTime -= Time.deltaTime;
            // The mask shows the remaining share: 1.5 s left of 3 s gives 0.5.
            btnMask.fillAmount = actionRemainTime / actionSec;
            if (actionRemainTime <= 0) {
                setActiveButton(true);
            }
        }
    }

    /// <summary>
    /// アクションボタンの表示設定
    /// </summary>
    /// <param name="active">表示設定</param>
    public void setActiveButton(bool active) {
        if (active) {
            btnMask.gameObject.SetActive(false);
            // Zeroing the timer stops Update from counting, so the ready sound plays once per
            // cooldown.
            actionRemainTime = 0f;
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision16");
        } else {
            btnMask.gameObject.SetActive(true);
            btnMask.fillAmount = 1f;
            actionRemainTime = actionSec;
        }
    }
}
