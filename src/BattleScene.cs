using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
using UnityEngine.Purchasing;

public class BattleScene : MonoBehaviour
{
    private DungeonDataModel dungeonData;
    public bool isBattle = false;

    public GameObject canvas;
    public Header header;
    public BattleFooter footerBtn1;
    public BattleFooter footerBtn2;
    public BattleFooter footerBtn3;
    public BattleFooter footerBtn4;
    public BattleFooter footerBtn5;
    public GameObject dropItemDialog;
    public Image dropItemImage;
    public HyphenationJpn dropItemText;

    public BattleCharacter battleMonsterBoss;
    public BattleCharacter battleMonsterCenter;
    public BattleCharacter battleMonsterLeft;
    public BattleCharacter battleMonsterRight;
    private BattleCharacter targetingMonster;
    public GameObject effectAllObject;
    public BattleCharacter battlePartner;

    public ListDialog listDialogComponent;

    public Image skillCutInImage;
    private Vector2 defaultSkillCutInPos;
    private Vector2 defaultSkillCutInSize;
    private UnityAction skillAction;
    private SKILL_CUTIN_ANIME skillCutInAnime = SKILL_CUTIN_ANIME.NONE;

    private bool isBtnLock = false;

    public bool stopActionFlag = false;
    public Button debugBtn;

    private DungeonTable dungeonTable;

    void Start()
    {
        debugBtn.gameObject.SetActive(false);
        footerBtn1.btnTxt.text = LocalizeManager.Instance.Get("攻撃");
        footerBtn2.btnTxt.text = LocalizeManager.Instance.Get("固有スキル");
        footerBtn3.btnTxt.text = LocalizeManager.Instance.Get("召喚術");
        footerBtn4.btnTxt.text = LocalizeManager.Instance.Get("アイテム");
        footerBtn5.btnTxt.text = LocalizeManager.Instance.Get("逃げる");
        defaultSkillCutInPos = skillCutInImage.rectTransform.anchoredPosition;
        defaultSkillCutInSize = skillCutInImage.rectTransform.sizeDelta;
    }

    public void initOnClick()
    {
        footerBtn1.actionBtn.onClick.AddListener(footerBtnAction1);
        footerBtn2.actionBtn.onClick.AddListener(footerBtnAction2);
        footerBtn3.actionBtn.onClick.AddListener(footerBtnAction3);
        footerBtn4.actionBtn.onClick.AddListener(footerBtnAction4);
        footerBtn5.actionBtn.onClick.AddListener(footerBtnAction5);
    }

    // Update is called once per frame
    void Update()
    {
        if (!this.isBattle)
        {
            return;
        }

        if (!this.isCharacterVisible(this.battlePartner) && !this.isCharacterAlive(this.battlePartner))
        {
            this.loseAction();
        }
        else if (!this.isCharacterVisible(this.battleMonsterCenter) &&
            !this.isCharacterVisible(this.battleMonsterLeft) &&
            !this.isCharacterVisible(this.battleMonsterRight) &&
            !this.isCharacterVisible(this.battleMonsterBoss) &&

            !this.isCharacterAlive(this.battleMonsterCenter) &&
            !this.isCharacterAlive(this.battleMonsterLeft) &&
            !this.isCharacterAlive(this.battleMonsterRight) &&
            !this.isCharacterAlive(this.battleMonsterBoss))
        {
            this.winAction();
        }
        else if (!stopActionFlag && this.isCharacterAlive(this.battlePartner))
        {
            if (this.isCharracterActive(this.battleMonsterCenter))
            {
                this.monsterAction(this.battleMonsterCenter);
            }
            else if (this.isCharracterActive(this.battleMonsterLeft))
            {
                this.monsterAction(this.battleMonsterLeft);
            }
            else if (this.isCharracterActive(this.battleMonsterRight))
            {
                this.monsterAction(this.battleMonsterRight);
            }
            else if (this.isCharracterActive(this.battleMonsterBoss))
            {
                this.monsterAction(this.battleMonsterBoss);
            }
        }
        switch (this.skillCutInAnime)
        {
            case SKILL_CUTIN_ANIME.START:
                this.skillCutInImage.rectTransform.anchoredPosition = defaultSkillCutInPos;
                this.skillCutInImage.rectTransform.sizeDelta = defaultSkillCutInSize;
                this.skillCutInImage.gameObject.SetActive(true);
                this.skillCutInAnime = SKILL_CUTIN_ANIME.ANIMATING;
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision18");
                break;
            case SKILL_CUTIN_ANIME.ANIMATING:
                if (-this.defaultSkillCutInSize.x >= this.skillCutInImage.rectTransform.anchoredPosition.x - 70)
                {
                    this.skillCutInAnime = SKILL_CUTIN_ANIME.NONE;
                    this.skillCutInImage.rectTransform.anchoredPosition = new Vector2(-this.defaultSkillCutInSize.x, defaultSkillCutInPos.y);
                    GameManager.Instance.DelayAction(0.3f, () =>
                    {
                        this.skillCutInAnime = SKILL_CUTIN_ANIME.DESTROY;
                    });
                }
                else
                {
                    this.skillCutInImage.rectTransform.anchoredPosition = new Vector2(this.skillCutInImage.rectTransform.anchoredPosition.x - 70, defaultSkillCutInPos.y);
                }
                break;
            case SKILL_CUTIN_ANIME.DESTROY:
                if (0 >= this.skillCutInImage.rectTransform.sizeDelta.y)
                {
                    this.skillCutInAnime = SKILL_CUTIN_ANIME.NONE;
                    GameManager.Instance.DelayAction(0.05f, () =>
                    {
                        this.skillCutInImage.gameObject.SetActive(false);
                        this.skillAction();
                    });
                }
                else
                {
                    this.skillCutInImage.rectTransform.sizeDelta = new Vector2(this.skillCutInImage.rectTransform.sizeDelta.x, this.skillCutInImage.rectTransform.sizeDelta.y - 20);
                }
                break;
            case SKILL_CUTIN_ANIME.NONE:
            default:
                break;
        }
        this.deadAnime(this.battlePartner);
        this.deadAnime(this.battleMonsterCenter);
        this.deadAnime(this.battleMonsterLeft);
        this.deadAnime(this.battleMonsterRight);
        this.deadAnime(this.battleMonsterBoss);
    }

    private void loseAction()
    {
        this.isBattle = false;
        foreach (var modalDialog in GameManager.Instance.modalDialogList)
        {
            modalDialog.disShow();
        }
        this.stopAction(true);
        this.dungeonData.partner.setInjury(true);
        this.dungeonData.partner.addLove(-20);
        GameManager.Instance.setDungeonData(null);
        GameManager.Instance.DelayAction(0.1f, () =>
        {
            SoundManager.Instance.fadeStartBGM("sound/pocketSound/orehamou");
            GameManager.Instance.DelayAction(2.0f, () =>
            {
                MessageDialogView messageDialog = GameManager.Instance.createMessageDialog(this.dungeonData.partner.getName() + LocalizeManager.Instance.Get("が\n倒れてしまいました。\n村まで撤退します。"));
                UnityAction closedAct = () =>
                {
                    this.startActionCuzDialogEmpty();
                    PrefabManager.Instance.ReleaseGameObject(messageDialog.gameObject);
                    this.listDialogComponent.clearListDialog();
                    SceneManager.Instance.transfer(this.canvas, "OfficeScene", "2DFantasyArt/background/background_12");
                    SoundManager.Instance.PlayOneShotSE("sound/maoudamashii/escape");
                };
                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, messageDialog.gameObject), closedAct);
            });
        });
    }

    private void winAction()
    {
        this.isBattle = false;
        this.stopAction(true);
        foreach (MonsterModel monster in this.dungeonData.monsterList)
        {
            if (monster.isEscape)
            {
                continue;
            }
            GameManager.Instance.setKilledMonster(monster.id);
            foreach (KillQuestModel killQuest in GameManager.Instance.nowData.killQuestList)
            {
                killQuest.updateStatus(monster.id);
            }
        }

        if (this.dungeonTable.id == 18
            && this.battleMonsterBoss.monster != null
            && this.battleMonsterBoss.monster.id == this.dungeonTable.bossId)
        {
            // 禁断の書庫 ボス撃墜時は実績解除
            // この実績の取得は原則として禁断の書庫に来てから行う必要があるように設計しているので、実績の解除に必要なのは禁止の書庫ボス討伐のみ。
#if (!UNITY_IOS && !UNITY_ANDROID) || UNITY_EDITOR
#else
            if (!GameManager.IsChina()) {
                GooglePlayGames.BasicApi.Achievement achievement = GooglePlayGames.PlayGamesPlatform.Instance.GetAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
                if (achievement != null && !achievement.IsUnlocked)
                {
                    GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress("ACHIEVEMENT_ID_PLACEHOLDER", 100, success => { });
                }
            }
#endif
            this.showLastBossBattleResult();
        }
        else if (this.battleMonsterBoss.monster != null &&
            this.battleMonsterBoss.monster.id == this.dungeonTable.bossId)
        {
            this.showBossBattleResult();
        }
        else
        {
            this.showNormalBattleResult();
        }
    }

    private bool isCharracterActive(BattleCharacter chara)
    {
        return this.isCharacterAlive(chara) && chara.actionRemainTime <= 0;
    }

    private bool isCharacterAlive(BattleCharacter chara)
    {
        if (chara == null || !chara.gameObject.activeSelf)
        {
            return false;
        }
        if (chara.isPartner)
        {
            return this.dungeonData.partner.hp > 0;
        }
        else
        {
            return !chara.monster.isDead();
        }
    }

    private bool isCharacterVisible(BattleCharacter chara)
    {
        if (chara == null || chara.image == null || !chara.gameObject.activeSelf)
        {
            return false;
        }
        if (chara.image.color.a > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void monsterAction(BattleCharacter battleMonster)
    {
        this.stopAction(true);
        battleMonster.actionRemainTime = battleMonster.actionSec;
        this.ActionFlash(battleMonster.image, false, 0, () =>
        {
            if (battleMonster.monster.getTable().type == 4 &&
                UnityEngine.Random.Range(0, 10) >= 8)
            {
                GameManager.Instance.DelayAction(0.4f, () =>
                {
                    battleMonster.monster.hp = 0;
                    battleMonster.monster.isEscape = true;
                    battleMonster.isDeadAnime = true;
                    GameManager.Instance.setDungeonData(this.dungeonData);
                    SoundManager.Instance.PlayOneShotSE("sound/maoudamashii/escape");
                });
            }
            else
            {
                SkillTable skill = battleMonster.monster.getSkill();
                if (skill != null && UnityEngine.Random.Range(0, 10) > 5)
                {
                    // モンスターのスキルを使用
                    if (skill.type != 0)
                    {
                        // 攻撃系スキル
                        this.actionWithEffect(
                            this.battlePartner.effect,
                            skill.effect,
                            skill.sound,
                            () =>
                            {
                                this.damageEffect(this.battlePartner.effect, this.dungeonData.attackSkillToPartner(battleMonster.monster, skill));
                                this.checkDead();
                            }
                        );
                    }
                    else if (this.battleMonsterBoss == battleMonster)
                    {
                        if (battleMonster.monster.hp < battleMonster.monster.getTable().hp)
                        {
                            // ボスの回復スキル
                            actionWithEffect(
                                battleMonster.effect,
                                skill.effect,
                                skill.sound,
                                () =>
                                {
                                    this.damageEffect(battleMonster.effect, -this.dungeonData.cureToMonster(skill, battleMonster.monster.mag, battleMonster.monster));
                                    this.checkDead();
                                }
                            );
                        }
                        else
                        {
                            // ボスの回復スキル使えず物理攻撃
                            this.physicalAttack(battleMonster, this.battlePartner,
                                "KY_effects/QuestandRPGFX/prefab/slash1",
                                "sound/soundeffect-lab/katana-slash2",
                                () =>
                                {
                                    this.checkDead();
                                }
                            );
                        }
                    }
                    else
                    {
                        // ザコモンスターの回復スキル
                        int damage = 0;
                        BattleCharacter target = null;
                        if (this.isCharacterAlive(this.battleMonsterCenter))
                        {
                            target = this.battleMonsterCenter;
                            damage = this.battleMonsterCenter.monster.getTable().hp - this.battleMonsterCenter.monster.hp;
                        }
                        if (this.battleMonsterLeft.monster != null && this.battleMonsterLeft.monster.hp > 0)
                        {
                            int tmp = this.battleMonsterLeft.monster.getTable().hp - this.battleMonsterLeft.monster.hp;
                            if (tmp > damage)
                            {
                                damage = tmp;
                                target = this.battleMonsterLeft;
                            }
                        }
                        if (this.battleMonsterRight.monster != null && this.battleMonsterRight.monster.hp > 0)
                        {
                            int tmp = this.battleMonsterRight.monster.getTable().hp - this.battleMonsterRight.monster.hp;
                            if (tmp > damage)
                            {
                                damage = tmp;
                                target = this.battleMonsterRight;
                            }
                        }
                        if (damage > 0)
                        {
                            actionWithEffect(
                                target.effect,
                                skill.effect,
                                skill.sound,
                                () =>
                                {
                                    this.damageEffect(target.effect, -this.dungeonData.cureToMonster(skill, battleMonster.monster.mag, target.monster));
                                    this.checkDead();
                                }
                            );
                        }
                        else
                        {
                            // ザコモンスターの回復スキル使えず物理攻撃
                            this.physicalAttack(battleMonster, this.battlePartner,
                                "KY_effects/QuestandRPGFX/prefab/slash1",
                                "sound/soundeffect-lab/katana-slash2",
                                () =>
                                {
                                    this.checkDead();
                                }
                            );
                        }
                    }
                }
                else
                {
                    //モンスターの通常スキル
                    this.physicalAttack(battleMonster, this.battlePartner,
                        "KY_effects/QuestandRPGFX/prefab/slash1",
                        "sound/soundeffect-lab/katana-slash2",
                        () =>
                        {
                            this.checkDead();
                        }
                    );
                }
            }
        });
    }

    private void physicalAttack(BattleCharacter from, BattleCharacter target, string effect, string se)
    {
        this.physicalAttack(from, target, effect, se, null, null);
    }

    private void physicalAttack(BattleCharacter from, BattleCharacter target, string effect, string se, UnityAction afterAction)
    {
        this.physicalAttack(from, target, effect, se, null, afterAction);
    }

    private void physicalAttack(BattleCharacter from, BattleCharacter target, string effect, string se, SkillTable skill, UnityAction afterAction)
    {
        bool isMiss = this.dungeonData.isMiss(target);
        bool isCritical = this.dungeonData.isCritical(from != this.battlePartner);
        string tmpSe = null;
        if (isCritical)
        {
            tmpSe = "sound/soundeffect-lab/sword-slash3";
        }
        else if (isMiss)
        {
            tmpSe = "sound/soundeffect-lab/sword-gesture1";
        }
        else
        {
            tmpSe = se;
        }

        this.actionWithEffect(
            target.effect,
            effect,
            tmpSe,
            () =>
            {
                if (!isCritical && isMiss)
                {
                    this.missEffect(target.effect);
                }
                else if (from == this.battlePartner)
                {
                    if (skill != null)
                    {
                        this.damageEffect(target.effect, this.dungeonData.attackSkillToMonster(target.monster, skill, isCritical), isCritical);
                    }
                    else
                    {
                        this.damageEffect(target.effect, this.dungeonData.attackToMonster(target.monster, isCritical), isCritical);
                    }
                }
                else
                {
                    this.damageEffect(target.effect, this.dungeonData.attackToPartner(from.monster, isCritical), isCritical);
                }
                if (afterAction != null)
                {
                    afterAction();
                }
            }
        );
    }

    private void physicalSummonAttack(CharacterModel chara, BattleCharacter target, string effect, string se, SkillTable skill, UnityAction afterAction)
    {
        this.actionWithEffect(
            target.effect,
            effect,
            se,
            () =>
            {
                this.damageEffect(target.effect, this.dungeonData.attackSkillToMonster(target.monster, skill, false, chara));
                if (afterAction != null)
                {
                    afterAction();
                }
            }
        );
    }

    private void ActionFlash(Image image, bool isLight, int count, UnityAction attackAction)
    {
        Color c;
        if(isLight)
        {
            c = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            c = new Color(image.color.r - 0.3f, image.color.g - 0.3f, image.color.b - 0.3f, 1);
        }

        image.color = c;

        if(count < 5)
        {
            GameManager.Instance.DelayAction(0.08f, () =>
            {
                ActionFlash(image, !isLight, count + 1, attackAction);
            });
        }
        else
        {
            GameManager.Instance.DelayAction(0.1f, () =>
            {
                attackAction();
            });
        }
    }

    private void actionWithEffect(GameObject target, string effect, string se, UnityAction onPlayEndAction)
    {

        GameObject effectPrefab = Resources.Load(effect) as GameObject;
        GameObject effectObj = PrefabManager.Instance.GetGameObject(effectPrefab, Vector3.zero, Quaternion.identity);
        effectObj.transform.SetParent(this.gameObject.transform);
        effectObj.transform.position = new Vector3(target.transform.position.x + effectPrefab.transform.position.x, target.transform.position.y + effectPrefab.transform.position.y, 1);
        effectObj.transform.localScale = new Vector3(1f, 1f, 1f);
        ParticleSystemListener particleSystemListener = effectObj.GetComponent<ParticleSystemListener>();
        particleSystemListener.onPlayEnd = () =>
            {
                PrefabManager.Instance.ReleaseGameObject(effectObj);
                onPlayEndAction();
            };
        particleSystemListener.Play();
        SoundManager.Instance.PlayOneShotSE(se);
    }

    private void damageEffect(GameObject target, int damage)
    {
        this.damageEffect(target, damage, false);
    }

    private void damageEffect(GameObject target, int damage, bool isCritical)
    {
        GameObject popupPrefab = Resources.Load("Prefabs/PopupText") as GameObject;
        GameObject popupObj = PrefabManager.Instance.GetGameObject(popupPrefab, Vector3.zero, Quaternion.identity);
        popupObj.transform.SetParent(target.transform);

        RectTransform rectTransform = (RectTransform)target.transform;
        popupObj.transform.localPosition = new Vector3(rectTransform.rect.width / 2.0f - 80, rectTransform.rect.height / 2.0f - 50, 0);
        popupObj.transform.localRotation = Quaternion.identity;
        popupObj.transform.localScale = new Vector3(1f, 1f, 1f);
        PopupDamageText popup = popupObj.GetComponent<PopupDamageText>();
        if (damage >= 0)
        {
            Color color;
            if (isCritical)
            {
                color = new Color(1f, 1f, 0f, 1f);
            }
            else
            {
                color = new Color(1f, 1f, 1f, 1f);
            }
            popup.start(damage.ToString(), color);
        }
        else
        {
            popup.start((-damage).ToString(), new Color(0f, 1f, 0f, 1f));
        }

        this.header.setHeaderStatus(this.dungeonData.partner);
    }

    private void missEffect(GameObject target)
    {
        GameObject popupPrefab = Resources.Load("Prefabs/PopupText") as GameObject;
        GameObject popupObj = PrefabManager.Instance.GetGameObject(popupPrefab, Vector3.zero, Quaternion.identity);
        popupObj.transform.SetParent(target.transform);
        RectTransform rectTransform = (RectTransform)target.transform;
        popupObj.transform.localPosition = new Vector3(rectTransform.rect.width / 2.0f - 80, rectTransform.rect.height / 2.0f - 50, 0);
        popupObj.transform.localRotation = Quaternion.identity;
        popupObj.transform.localScale = new Vector3(1f, 1f, 1f);
        PopupDamageText popup = popupObj.GetComponent<PopupDamageText>();
        popup.start("Miss", new Color(0.8f, 0.8f, 0.8f, 0.8f));
    }

    private void deadAnime(BattleCharacter chara)
    {
        if (chara == null)
        {
            return;
        }

        if (chara.isDeadAnime && !this.isCharacterAlive(chara))
        {
            chara.setColor(chara.image.color.r, chara.image.color.g, chara.image.color.b, chara.image.color.a - 0.1f);
            if (!this.isCharacterVisible(chara))
            {
                chara.isDeadAnime = false;
                if (chara.monster != null)
                {
                    this.setAutoTargetMonster();
                }
                if (this.isCharacterAlive(this.battlePartner) && !this.isAnimatingDead())
                {
                    if (isCharacterVisible(battleMonsterCenter) ||
                        isCharacterVisible(battleMonsterLeft) ||
                        isCharacterVisible(battleMonsterRight) ||
                        isCharacterVisible(battleMonsterBoss)
                    )
                    {
                        this.stopAction(false);
                    }
                }
                chara.gameObject.SetActive(false);
            }
        }
    }

    private bool isAnimatingDead()
    {
        if (this.isCharacterVisible(this.battlePartner) && !this.isCharacterAlive(this.battlePartner))
        {
            return true;
        }
        if (this.isCharacterVisible(this.battleMonsterCenter) && !this.isCharacterAlive(this.battleMonsterCenter))
        {
            return true;
        }
        if (this.isCharacterVisible(this.battleMonsterLeft) && !this.isCharacterAlive(this.battleMonsterLeft))
        {
            return true;
        }
        if (this.isCharacterVisible(this.battleMonsterRight) && !this.isCharacterAlive(this.battleMonsterRight))
        {
            return true;
        }
        if (this.isCharacterVisible(this.battleMonsterBoss) && !this.isCharacterAlive(this.battleMonsterBoss))
        {
            return true;
        }
        return false;
    }

    public void initBossBattleData(DungeonScene dungeonScene)
    {
        this.dungeonData = dungeonScene.dungeonData;
        this.initBossBattleData(dungeonScene.standCharacter.charaImage.sprite);
    }

    private void initBossBattleData(Sprite partnerSprite)
    {
        this.dungeonTable = new DungeonTable(this.dungeonData.dungeonId);

        this.listDialogComponent.gameObject.transform.SetParent(this.gameObject.transform);
        this.dropItemDialog.transform.SetParent(this.gameObject.transform);

        this.battlePartner.image.sprite = partnerSprite;
        this.battlePartner.setMonster(null);

        this.battleMonsterBoss.touchArea.onClick.RemoveAllListeners();
        this.battleMonsterBoss.setMonster(null);
        this.battleMonsterCenter.setMonster(null);
        this.battleMonsterLeft.setMonster(null);
        this.battleMonsterRight.setMonster(null);
        this.battleMonsterBoss.gameObject.SetActive(false);
        this.battleMonsterCenter.gameObject.SetActive(false);
        this.battleMonsterLeft.gameObject.SetActive(false);
        this.battleMonsterRight.gameObject.SetActive(false);
        if (this.dungeonData.monsterList.Count > 0)
        {
            MonsterModel monster = this.dungeonData.monsterList[0];
            this.battleMonsterBoss.setMonster(monster);
            if (!monster.isDead())
            {
                this.battleMonsterBoss.gameObject.SetActive(true);
                this.battleMonsterBoss.image.sprite = Resources.Load<Sprite>(monster.getTable().image);
                this.battleMonsterBoss.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                this.changeTargetMonsterGuageColor(this.battleMonsterBoss);
            }
        }

        this.setAutoTargetMonster();
        GameManager.Instance.DelayAction(1f, () =>
        {
            this.isBattle = true;
            this.checkDead();
            this.initActionSpeedTime();
        });
    }

    public void initBattleData(DungeonScene dungeonScene)
    {
        this.dungeonData = dungeonScene.dungeonData;
        this.initBattleData(dungeonScene.standCharacter.charaImage.sprite);
    }

    private void initBattleData(Sprite partnerSprite)
    {
        this.dungeonTable = new DungeonTable(this.dungeonData.dungeonId);

        this.listDialogComponent.gameObject.transform.SetParent(this.gameObject.transform);
        this.dropItemDialog.transform.SetParent(this.gameObject.transform);

        this.battlePartner.image.sprite = partnerSprite;
        this.battlePartner.setMonster(null);

        this.battleMonsterCenter.touchArea.onClick.RemoveAllListeners();
        this.battleMonsterLeft.touchArea.onClick.RemoveAllListeners();
        this.battleMonsterRight.touchArea.onClick.RemoveAllListeners();

        this.battleMonsterBoss.setMonster(null);
        this.battleMonsterCenter.setMonster(null);
        this.battleMonsterLeft.setMonster(null);
        this.battleMonsterRight.setMonster(null);
        this.battleMonsterBoss.gameObject.SetActive(false);
        this.battleMonsterCenter.gameObject.SetActive(false);
        this.battleMonsterLeft.gameObject.SetActive(false);
        this.battleMonsterRight.gameObject.SetActive(false);
        if (this.dungeonData.monsterList.Count > 0)
        {
            MonsterModel monster = this.dungeonData.monsterList[0];
            this.battleMonsterCenter.setMonster(monster);
            if (!monster.isDead())
            {
                this.battleMonsterCenter.gameObject.SetActive(true);
                this.battleMonsterCenter.image.sprite = Resources.Load<Sprite>(monster.getTable().image);
                this.battleMonsterCenter.touchArea.onClick.AddListener(() =>
                {
                    this.monsterCenterAction();
                });
                this.battleMonsterCenter.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                this.changeTargetMonsterGuageColor(this.battleMonsterCenter);
            }
        }

        if (this.dungeonData.monsterList.Count > 1)
        {
            MonsterModel monster = this.dungeonData.monsterList[1];
            this.battleMonsterLeft.setMonster(monster);
            if (!monster.isDead())
            {
                this.battleMonsterLeft.gameObject.SetActive(true);
                this.battleMonsterLeft.image.sprite = Resources.Load<Sprite>(monster.getTable().image);
                this.battleMonsterLeft.touchArea.onClick.AddListener(() =>
                {
                    this.monsterLeftAction();
                });
                this.battleMonsterLeft.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                this.changeTargetMonsterGuageColor(this.battleMonsterLeft);
            }
        }

        if (this.dungeonData.monsterList.Count > 2)
        {
            MonsterModel monster = this.dungeonData.monsterList[2];
            this.battleMonsterRight.setMonster(monster);
            if (!monster.isDead())
            {
                this.battleMonsterRight.gameObject.SetActive(true);
                this.battleMonsterRight.image.sprite = Resources.Load<Sprite>(monster.getTable().image);
                this.battleMonsterRight.touchArea.onClick.AddListener(() =>
                {
                    this.monsterRightAction();
                });
                this.battleMonsterRight.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                this.changeTargetMonsterGuageColor(this.battleMonsterRight);
            }
        }

        this.setAutoTargetMonster();
        GameManager.Instance.DelayAction(1f, () =>
        {
            this.isBattle = true;
            this.checkDead();
            this.initActionSpeedTime();
        });
    }

    private void initActionSpeedTime()
    {
        float unitSec = this.footerBtn1.actionSec;
        this.footerBtn1.setActiveButton(false);
        this.footerBtn2.setActiveButton(false);
        this.footerBtn3.setActiveButton(false);
        this.footerBtn4.setActiveButton(false);
        this.footerBtn5.setActiveButton(false);
        if (this.battleMonsterCenter.monster != null)
        {
            this.battleMonsterCenter.actionSec = unitSec * this.dungeonData.getTotalSpd() / this.battleMonsterCenter.monster.spd;
            this.battleMonsterCenter.actionRemainTime = UnityEngine.Random.Range(0, this.battleMonsterCenter.actionSec);
        }
        if (this.battleMonsterLeft.monster != null)
        {
            this.battleMonsterLeft.actionSec = unitSec * this.dungeonData.getTotalSpd() / this.battleMonsterLeft.monster.spd;
            this.battleMonsterLeft.actionRemainTime = UnityEngine.Random.Range(0, this.battleMonsterLeft.actionSec);
        }
        if (this.battleMonsterRight.monster != null)
        {
            this.battleMonsterRight.actionSec = unitSec * this.dungeonData.getTotalSpd() / this.battleMonsterRight.monster.spd;
            this.battleMonsterRight.actionRemainTime = UnityEngine.Random.Range(0, this.battleMonsterRight.actionSec);
        }
        if (this.battleMonsterBoss.monster != null)
        {
            this.battleMonsterBoss.actionSec = unitSec * this.dungeonData.getTotalSpd() / this.battleMonsterBoss.monster.spd;
            this.battleMonsterBoss.actionRemainTime = UnityEngine.Random.Range(0, this.battleMonsterBoss.actionSec);
        }
    }

    private void reloadActionSpeedTime()
    {
        float unitSec = this.footerBtn1.actionSec;
        float beforeActSec = 0;
        if (this.battleMonsterCenter.monster != null)
        {
            beforeActSec = this.battleMonsterCenter.actionSec;
            this.battleMonsterCenter.actionSec = unitSec * this.dungeonData.getTotalSpd() / this.battleMonsterCenter.monster.spd;
            this.battleMonsterCenter.actionRemainTime *= this.battleMonsterCenter.actionSec / beforeActSec;
        }
        if (this.battleMonsterLeft.monster != null)
        {
            beforeActSec = this.battleMonsterLeft.actionSec;
            this.battleMonsterLeft.actionSec = unitSec * this.dungeonData.getTotalSpd() / this.battleMonsterLeft.monster.spd;
            this.battleMonsterLeft.actionRemainTime *= this.battleMonsterLeft.actionSec / beforeActSec;
        }
        if (this.battleMonsterRight.monster != null)
        {
            beforeActSec = this.battleMonsterRight.actionSec;
            this.battleMonsterRight.actionSec = unitSec * this.dungeonData.getTotalSpd() / this.battleMonsterRight.monster.spd;
            this.battleMonsterRight.actionRemainTime *= this.battleMonsterRight.actionSec / beforeActSec;
        }
        if (this.battleMonsterBoss.monster != null)
        {
            beforeActSec = this.battleMonsterBoss.actionSec;
            this.battleMonsterBoss.actionSec = unitSec * this.dungeonData.getTotalSpd() / this.battleMonsterBoss.monster.spd;
            this.battleMonsterBoss.actionRemainTime *= this.battleMonsterBoss.actionSec / beforeActSec;
        }
    }

    void setAutoTargetMonster()
    {
        BattleCharacter oldTarget = this.targetingMonster;
        if (this.battleMonsterCenter.monster != null && !this.battleMonsterCenter.monster.isDead())
        {
            this.targetingMonster = this.battleMonsterCenter;
        }
        else if (this.battleMonsterLeft.monster != null && !this.battleMonsterLeft.monster.isDead())
        {
            this.targetingMonster = this.battleMonsterLeft;
        }
        else if (this.battleMonsterRight.monster != null && !this.battleMonsterRight.monster.isDead())
        {
            this.targetingMonster = this.battleMonsterRight;
        }
        else if (this.battleMonsterBoss.monster != null)
        {
            this.targetingMonster = this.battleMonsterBoss;
        }
        if (this.targetingMonster != oldTarget)
        {
            if (oldTarget != null)
            {
                oldTarget.targetIcon.SetActive(false);
            }
            this.targetingMonster.targetIcon.SetActive(true);
        }
        this.changeTargetMonsterNameColor();
    }

    void monsterCenterAction()
    {
        if (this.stopActionFlag || (this.battleMonsterCenter.monster != null && this.battleMonsterCenter.monster.isDead()))
        {
            return;
        }
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        BattleCharacter oldTarget = this.targetingMonster;
        this.targetingMonster = this.battleMonsterCenter;
        if (this.targetingMonster != oldTarget)
        {
            if (oldTarget != null)
            {
                oldTarget.targetIcon.SetActive(false);
            }
            this.targetingMonster.targetIcon.SetActive(true);
            this.changeTargetMonsterNameColor();
        }
    }

    void monsterLeftAction()
    {
        if (this.stopActionFlag || (this.battleMonsterLeft.monster != null && this.battleMonsterLeft.monster.isDead()))
        {
            return;
        }
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        BattleCharacter oldTarget = this.targetingMonster;
        this.targetingMonster = this.battleMonsterLeft;
        if (this.targetingMonster != oldTarget)
        {
            if (oldTarget != null)
            {
                oldTarget.targetIcon.SetActive(false);
            }
            this.targetingMonster.targetIcon.SetActive(true);
            this.changeTargetMonsterNameColor();
        }
    }

    void monsterRightAction()
    {
        if (this.stopActionFlag || (this.battleMonsterRight.monster != null && this.battleMonsterRight.monster.isDead()))
        {
            return;
        }
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        BattleCharacter oldTarget = this.targetingMonster;
        this.targetingMonster = this.battleMonsterRight;
        if (this.targetingMonster != oldTarget)
        {
            if (oldTarget != null)
            {
                oldTarget.targetIcon.SetActive(false);
            }
            this.targetingMonster.targetIcon.SetActive(true);
            this.changeTargetMonsterNameColor();
        }
    }

    private void changeTargetMonsterNameColor()
    {
        if (this.targetingMonster == this.battleMonsterCenter)
        {
            this.changeTargetMonsterNameColor(this.battleMonsterCenter, 1.0f);
            this.changeTargetMonsterNameColor(this.battleMonsterLeft, 0.3f);
            this.changeTargetMonsterNameColor(this.battleMonsterRight, 0.3f);
        }
        else if (this.targetingMonster == this.battleMonsterLeft)
        {
            this.changeTargetMonsterNameColor(this.battleMonsterCenter, 0.3f);
            this.changeTargetMonsterNameColor(this.battleMonsterLeft, 1.0f);
            this.changeTargetMonsterNameColor(this.battleMonsterRight, 0.3f);
        }
        else if (this.targetingMonster == this.battleMonsterRight)
        {
            this.changeTargetMonsterNameColor(this.battleMonsterCenter, 0.3f);
            this.changeTargetMonsterNameColor(this.battleMonsterLeft, 0.3f);
            this.changeTargetMonsterNameColor(this.battleMonsterRight, 1.0f);
        }
        else
        {
            this.changeTargetMonsterNameColor(this.battleMonsterBoss, 1.0f);
        }
    }

    private void changeTargetMonsterNameColor(BattleCharacter chara, float alpha)
    {
        if (chara == null || chara.isPartner || chara.monster == null)
        {
            return;
        }

        chara.monsterName.color = new Color(1.0f, 1.0f, 1.0f, alpha);
    }

    private void changeTargetMonsterGuageColor(BattleCharacter chara)
    {
        if (chara == null || chara.isPartner || chara.monster == null)
        {
            return;
        }
        if (chara.monster.hp <= chara.monster.getTable().hp / 5)
        {
            chara.actionGuage.color = new Color(1.0f, 0.0f, 0.3f, 1f);
        }
        else if (chara.monster.hp <= chara.monster.getTable().hp / 2)
        {
            chara.actionGuage.color = new Color(1.0f, 0.5f, 0.2f, 1f);
        }
        else
        {
            chara.actionGuage.color = new Color(0.2f, 1f, 1.0f, 1f);
        }
    }

    void footerBtnAction1()
    {
        if (this.isBtnLock || this.stopActionFlag)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        this.stopAction(true);
        this.footerBtn1.setActiveButton(false);
        this.ActionFlash(this.battlePartner.image, false, 0, () =>
        {
            this.physicalAttack(this.battlePartner, this.targetingMonster,
                "KY_effects/QuestandRPGFX/prefab/slash1",
                "sound/soundeffect-lab/katana-slash2",
                () =>
                {
                    this.checkDead();
                }
            );
        });
        this.isBtnLock = false;
    }

    void footerBtnAction2()
    {
        if (this.isBtnLock || this.stopActionFlag)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        this.skillConfirm();
        this.isBtnLock = false;
    }

    void footerBtnAction3()
    {
        if (this.isBtnLock || this.stopActionFlag)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        this.showSummonList();
        this.isBtnLock = false;
    }

    void footerBtnAction4()
    {
        if (this.isBtnLock || this.stopActionFlag)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        List<ItemModel> itemList = ItemModel.getItemList();
        if (itemList == null || itemList.Count <= 0)
        {
            this.showMessageDialog(LocalizeManager.Instance.Get("使用可能なアイテムを\n持っていません。"));
        }
        else
        {
            this.stopAction(true);
            this.listDialogComponent.clearListDialog();
            float dialogHeight = 0;
            foreach (ItemModel itemData in itemList)
            {
                ItemTable itemTable = itemData.getTable();
                GameObject cellObj = this.listDialogComponent.addImageTextButtonListCell(dialogHeight);
                ImageTextButtonListCell cellComponent = cellObj.GetComponent<ImageTextButtonListCell>();
                UnityAction<ImageTextButtonListCell> cellAction = null;
                bool isDisable = true;
                if (ItemModel.canUseBattleItem(itemTable))
                {
                    isDisable = false;
                    cellAction = (listCell) =>
                    {
                        if (!this.isBattle)
                        {
                            return;
                        }
                        if (isBtnLock)
                        {
                            return;
                        }
                        this.isBtnLock = true;
                        ItemModel useItem = GameManager.Instance.loadItem(listCell.id);
                        ItemTable itemTable2 = useItem.getTable();
                        ConfirmDialogView confirmDialog;
                        if (GameManager.Instance.isJapanese())
                        {
                            confirmDialog = GameManager.Instance.createConfirmDialog(itemTable2.name + "\nを使用しますか？", LocalizeManager.Instance.Get("使用する"));
                        }
                        else if (GameManager.Instance.isChinese())
                        {
                            confirmDialog = GameManager.Instance.createConfirmDialog("要使用" + itemTable2.name + "吗？", LocalizeManager.Instance.Get("使用する"));
                        }
                        else
                        {
                            confirmDialog = GameManager.Instance.createConfirmDialog(itemTable2.name + "\nDo you use this?", LocalizeManager.Instance.Get("使用する"));
                        }
                        UnityAction closedAct = () =>
                        {
                            this.startActionCuzDialogEmpty();
                            this.isBtnLock = false;
                            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                        };
                        confirmDialog.singleBtn.onClick.AddListener(() =>
                        {
                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                            {
                                int count = useItem.haveCount;
                                string usedMessage = useItem.use(GameManager.Instance.loadPartner(), this.dungeonData);
                                if (count != useItem.haveCount)
                                {
                                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                                    if (useItem.getTable().type == 20)
                                    {
                                        this.footerBtn1.setActiveButton(true);
                                        this.footerBtn2.setActiveButton(true);
                                        this.footerBtn3.setActiveButton(true);
                                        this.footerBtn4.setActiveButton(true);
                                        this.footerBtn5.setActiveButton(true);
                                    }
                                    else
                                    {
                                        this.footerBtn4.setActiveButton(false);
                                    }
                                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                                    {
                                        closedAct();
                                        this.showMessageDialog(usedMessage);
                                    });
                                    this.dungeonData.partner = GameManager.Instance.loadPartner();
                                    this.header.setHeaderStatus(this.dungeonData.partner);
                                    this.reloadActionSpeedTime();
                                }
                                else
                                {
                                    closedAct();
                                    this.showMessageDialog(usedMessage);
                                }
                            });
                        });
                        this.checkDead();
                        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmDialog.gameObject), closedAct);
                    };
                }
                cellComponent.initCellParameter(
                    itemData.id,
                    itemTable.name,
                    itemTable.detail,
                    LocalizeManager.Instance.Get("所持：") + itemData.haveCount.ToString() + LocalizeManager.Instance.Get("個"),
                    itemTable.getSprite(),
                    cellAction,
                    isDisable
                );
                dialogHeight += cellObj.GetComponent<RectTransform>().sizeDelta.y;
            }

            RectTransform listSizeDela = (RectTransform)listDialogComponent.gameObject.transform;
            listSizeDela.sizeDelta = new Vector3(listSizeDela.sizeDelta.x, dialogHeight, 0);
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.listDialogComponent.gameObject, LocalizeManager.Instance.Get("【アイテム】")), () =>
            {
                this.startActionCuzDialogEmpty();
            });
        }
        this.isBtnLock = false;
    }

    void footerBtnAction5()
    {
        if (this.isBtnLock || this.stopActionFlag)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("戦闘から離脱しますか？"), LocalizeManager.Instance.Get("逃走する"));
        UnityAction closedAct = () =>
        {
            this.startActionCuzDialogEmpty();
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        };
        confirmDialog.singleBtn.onClick.AddListener(() =>
        {
            this.footerBtn5.setActiveButton(false);
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                closedAct();
                if (UnityEngine.Random.Range(0, 100) > 70)
                {
                    this.showMessageDialog(LocalizeManager.Instance.Get("逃走失敗！！"));
                }
                else
                {
                    this.isBattle = false;
                    this.dungeonData.clearMonster();
                    this.listDialogComponent.clearListDialog();
                    SceneManager.Instance.transferDungeon(this.canvas, this.dungeonTable);
                    SoundManager.Instance.PlayOneShotSE("sound/maoudamashii/escape");
                }
            });
        });
        this.stopAction(true);
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmDialog.gameObject), closedAct);
        this.isBtnLock = false;
    }

    void skillConfirm()
    {
        SkillTable skill = this.dungeonData.partner.getTable().skill;
        if (skill == null)
        {
            this.showMessageDialog(LocalizeManager.Instance.Get("スキルを覚えていません。"));
            return;
        }
        string message = skill.detail + LocalizeManager.Instance.Get("\n(消費MP:") + skill.getUseMp(this.dungeonData.partner).ToString() + ")";
        this.stopAction(true);
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(message, LocalizeManager.Instance.Get("スキル使用"));
        UnityAction closedAct = () =>
        {
            this.startActionCuzDialogEmpty();
            this.isBtnLock = false;
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        };
        if (this.dungeonData.partner.mp < skill.getUseMp(this.dungeonData.partner))
        {
            confirmDialog.singleBtnText.text = LocalizeManager.Instance.Get("MP不足");
            confirmDialog.singleBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1f);
        }
        else
        {
            confirmDialog.singleBtn.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                if (skill.type == 0 && this.dungeonData.partner.hp >= this.dungeonData.partner.maxHp)
                {
                    this.showMessageDialog(LocalizeManager.Instance.Get("回復の必要がありません。"));
                }
                else
                {
                    this.footerBtn2.setActiveButton(false);
                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                    {
                        this.isBtnLock = false;
                        PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                        this.stopAction(true);
                        this.ActionFlash(this.battlePartner.image, false, 0, () =>
                        {
                            this.skillAction = () =>
                            {
                                this.actSkill(skill);
                            };
                            this.skillCutIn(this.dungeonData.partner.getTable());
                        });
                    });
                }
            });
        }
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmDialog.gameObject, LocalizeManager.Instance.Get("固有スキル") + "【" + skill.name + "】"), closedAct);
    }

    void skillCutIn(CharacterTable charaTable)
    {
        this.skillCutInImage.sprite = Resources.Load<Sprite>(charaTable.image + "_skill");
        this.skillCutInAnime = SKILL_CUTIN_ANIME.START;
    }

    void actSkill(SkillTable skill)
    {
        this.actSkill(skill, null);
    }

    void actSkill(SkillTable skill, CharacterModel summonChara)
    {
        this.stopAction(true);
        switch (skill.type)
        {
            case 0:
                this.actionWithEffect(
                    this.battlePartner.effect,
                    skill.effect,
                    skill.sound,
                    () =>
                    {
                        this.damageEffect(this.battlePartner.effect, -this.dungeonData.cureToPartner(skill, summonChara));
                        this.checkDead();
                    }
                );
                break;
            case 2:
                this.actionWithEffect(
                    this.targetingMonster.effect,
                    skill.effect,
                    skill.sound,
                    () =>
                    {
                        this.recursionAction(1, skill.count, 0.3f, (afterAction) =>
                        {
                            this.damageEffect(this.targetingMonster.effect, this.dungeonData.attackSkillToMonster(this.targetingMonster.monster, skill, summonChara));
                            if (afterAction != null)
                            {
                                afterAction();
                            }
                        }, () =>
                        {
                            this.checkDead();
                        });
                    }
                );
                break;
            case 1:
            case 3:
                this.recursionAction(1, skill.count, 0.3f, (afterAction) =>
                {
                    if (summonChara == null)
                    {
                        this.physicalAttack(this.battlePartner, this.targetingMonster, skill.effect, skill.sound, skill, afterAction);
                    }
                    else
                    {
                        this.physicalSummonAttack(summonChara, this.targetingMonster, skill.effect, skill.sound, skill, afterAction);
                    }
                }, () =>
                {
                    this.checkDead();
                });
                break;
            case 4:
                this.actionWithEffect(
                    this.effectAllObject,
                    skill.effect,
                    skill.sound,
                    () =>
                    {
                        if (isCharacterVisible(this.battleMonsterCenter) && this.isCharacterAlive(this.battleMonsterCenter))
                        {
                            this.damageEffect(this.battleMonsterCenter.effect, this.dungeonData.attackSkillToMonster(this.battleMonsterCenter.monster, skill, summonChara));
                        }
                        if (isCharacterVisible(this.battleMonsterLeft) && this.isCharacterAlive(this.battleMonsterLeft))
                        {
                            this.damageEffect(this.battleMonsterLeft.effect, this.dungeonData.attackSkillToMonster(this.battleMonsterLeft.monster, skill, summonChara));
                        }
                        if (isCharacterVisible(this.battleMonsterRight) && this.isCharacterAlive(this.battleMonsterRight))
                        {
                            this.damageEffect(this.battleMonsterRight.effect, this.dungeonData.attackSkillToMonster(this.battleMonsterRight.monster, skill, summonChara));
                        }
                        if (isCharacterVisible(this.battleMonsterBoss) && this.isCharacterAlive(this.battleMonsterBoss))
                        {
                            this.damageEffect(this.battleMonsterBoss.effect, this.dungeonData.attackSkillToMonster(this.battleMonsterBoss.monster, skill, summonChara));
                        }
                        this.checkDead();
                    }
                );
                break;
            default:
                this.checkDead();
                break;
        }
        if (summonChara == null)
        {
            this.dungeonData.partner.addMp(-skill.getUseMp(this.dungeonData.partner));
        }
        this.header.setHeaderStatus(this.dungeonData.partner);
    }

    private void recursionAction(int count, int countMax, float delay, UnityAction<UnityAction> action, UnityAction lastAction)
    {
        GameManager.Instance.DelayAction(delay, () =>
        {
            if (count < countMax)
            {
                action(null);
                this.recursionAction(count + 1, countMax, delay, action, lastAction);
            }
            else if (count == countMax)
            {
                action(lastAction);
            }
        });
    }

    void showSummonList()
    {
        if (GameManager.Instance.nowData.memberDict.Count < 2)
        {
            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("召喚できる娘がいません。"));
        }
        else
        {
            this.stopAction(true);
            float dialogHeight = 0;
            this.listDialogComponent.clearListDialog();
            List<UnityAction> cellSetAction = new List<UnityAction>();
            foreach (CharacterModel member in GameManager.Instance.nowData.memberList())
            {
                if (GameManager.Instance.nowData.partnerId != member.id)
                {
                    CharacterModel chara = GameManager.Instance.loadMember(member.id);
                    CharacterTable charaTable = member.getTable();
                    GameObject cellObj = this.listDialogComponent.addImageTextButtonListCell(dialogHeight);
                    ImageTextButtonListCell cellComponent = cellObj.GetComponent<ImageTextButtonListCell>();
                    SkillTable skill = member.getTable().skill;
                    string detail = "";
                    UnityAction<ImageTextButtonListCell> cellAction = null;
                    bool isDisable = false;
                    if (member.injury)
                    {
                        detail = "\n    <size=28><color=#f00>" + LocalizeManager.Instance.Get("負傷中") + "</color></size>";
                        isDisable = true;
                    }
                    else if (member.tripEndTime != null)
                    {
                        if (member.isRestTrip)
                        {
                            detail = "\n    <size=28><color=#088>" + LocalizeManager.Instance.Get("治療中") + "</color></size>";
                        }
                        else
                        {
                            detail = "\n    <size=28><color=#65F>" + LocalizeManager.Instance.Get("遠征中") + "</color></size>";
                        }
                        isDisable = true;
                    }
                    else if (skill == null)
                    {
                        detail = "\n    <size=28>" + LocalizeManager.Instance.Get("スキル未修得") + "</size>";
                        isDisable = true;
                    }
                    else
                    {
                        detail = skill.detail;
                        cellAction = (listCell) =>
                        {
                            this.onClickSummonDemi(listCell);
                        };
                    }
                    cellSetAction.Add(() =>
                    {
                        cellComponent.initCellParameter(
                            chara.id,
                            chara.getName() + "  (Lv " + chara.level.ToString() + ")",
                            detail,
                            CharacterModel.getTypeName(charaTable.type),
                            charaTable.image + "_icon",
                            cellAction,
                            isDisable
                        );
                    });
                    dialogHeight += cellObj.GetComponent<RectTransform>().sizeDelta.y;
                }
            }
            RectTransform listSizeDela = (RectTransform)listDialogComponent.gameObject.transform;
            listSizeDela.sizeDelta = new Vector3(listSizeDela.sizeDelta.x, dialogHeight, 0);

            ModalDialog modalDialog = GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.listDialogComponent.gameObject, LocalizeManager.Instance.Get("【習得スキル】"));
            modalDialog.showedAction = () =>
            {
                foreach (UnityAction act in cellSetAction)
                {
                    act();
                }
            };

            GameManager.Instance.showDialog(modalDialog, () =>
            {
                this.startActionCuzDialogEmpty();
            });
        }
    }

    void onClickSummonDemi(ImageTextButtonListCell cell)
    {
        if (this.isBtnLock) {
            return;
        }
        this.isBtnLock = true;
        CharacterModel chara = GameManager.Instance.loadMember(cell.id);
        CharacterTable charaTable = chara.getTable();
        List<ItemModel> haveSummonItemList = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_BOOK);
        ItemModel summonItem = null;
        string dispMessage = string.Empty;
        if (haveSummonItemList.Count > 0)
        {
            summonItem = haveSummonItemList[0];
            if (GameManager.Instance.isJapanese())
            {
                dispMessage = charaTable.name + "\nの力を召喚しますか？\n\n" + summonItem.getTable().name + "(無制限)";
            }
            else if (GameManager.Instance.isChinese())
            {
                dispMessage = "要召唤" + charaTable.name + "的力量吗？\n\n" + summonItem.getTable().name + "(无限制)";
            }
            else
            {
                dispMessage = "Do you Summon " + charaTable.name + "'s Skill?\n\n"  + summonItem.getTable().name + "(No Limit)";
            }
        }
        else
        {
            List<ItemModel.ITEM_TYPE> summonItemTypes = new List<ItemModel.ITEM_TYPE>();
            summonItemTypes.Add(ItemModel.ITEM_TYPE.SUMMON_GOOD);
            summonItemTypes.Add(ItemModel.ITEM_TYPE.SUMMON_NEUTRAL);
            summonItemTypes.Add(ItemModel.ITEM_TYPE.SUMMON_EVIL);
            List<ItemTable> items = SQLiteManager.Instance.getItemListWithType(summonItemTypes);
            foreach (ItemTable itemTable in items)
            {
                if (itemTable.type == (int)ItemModel.ITEM_TYPE.SUMMON_GOOD && charaTable.type == 1)
                {
                    summonItem = GameManager.Instance.loadItem(itemTable.id);
                    break;
                }
                else if (itemTable.type == (int)ItemModel.ITEM_TYPE.SUMMON_NEUTRAL && charaTable.type == 2)
                {
                    summonItem = GameManager.Instance.loadItem(itemTable.id);
                    break;
                }
                else if (itemTable.type == (int)ItemModel.ITEM_TYPE.SUMMON_EVIL && charaTable.type == 3)
                {
                    summonItem = GameManager.Instance.loadItem(itemTable.id);
                    break;
                }
            }
            if (summonItem != null && summonItem.haveCount > 0)
            {
                if (GameManager.Instance.isJapanese())
                {
                    dispMessage = charaTable.name + "\nの力を召喚しますか？\n\n" + summonItem.getTable().name + "(残り" + summonItem.haveCount.ToString() + "枚)";
                }
                else if (GameManager.Instance.isChinese())
                {
                    dispMessage = "要召唤" + charaTable.name + "的力量吗？\n\n" + summonItem.getTable().name + "(剩余" + summonItem.haveCount.ToString() + "枚)";
                }
                else
                {
                    dispMessage = "Do you Summon " + charaTable.name + "'s Skill？\n\n" + summonItem.getTable().name + "(Stock " + summonItem.haveCount.ToString() + ")";
                }
            }
        }

        if (summonItem == null || summonItem.haveCount <= 0)
        {
            this.showMessageDialog(LocalizeManager.Instance.Get("召喚書を持っていません。"));
            this.isBtnLock = false;
            return;
        }

        this.stopAction(true);
        SkillTable skill = chara.getTable().skill;
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(dispMessage, LocalizeManager.Instance.Get("召喚する"));
        UnityAction closedAct = () =>
        {
            this.startActionCuzDialogEmpty();
            this.isBtnLock = false;
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        };
        confirmDialog.singleBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            this.footerBtn3.setActiveButton(false);
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                {
                    this.isBtnLock = false;
                    PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                    this.stopAction(true);
                    this.skillAction = () =>
                    {
                        this.actSkill(skill, chara);
                        if (summonItem.getTable().type != 19)
                        {
                            GameManager.Instance.addItem(summonItem.id, -1);
                        }
                    };
                    this.skillCutIn(charaTable);
                });
            });
        });

        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmDialog.gameObject), closedAct);
    }

    public void stopAction(bool stop)
    {
        if (!this.isBattle || (!stop && GameManager.Instance.modalDialogList.Count > 0))
        {
            return;
        }

        this.stopActionFlag = stop;
    }

    void showLastBossBattleResult()
    {
        string resultMessage = this.battleResult();
        GameManager.Instance.addItem(ItemTable.getLastBossDropItem().id, 1);
        this.dungeonData.clearMonster();
        this.header.setHeaderStatus(this.dungeonData.partner);
        GameManager.Instance.DelayAction(0.5f, () =>
        {
            SoundManager.Instance.fadeStartBGM("sound/DragonicSymphony/Winner");
            GameManager.Instance.DelayAction(0.5f, () =>
            {
                MessageDialogView lastBossMsgDialog = GameManager.Instance.createMessageDialog(LocalizeManager.Instance.Get("暴走していた魔導書を\n討伐し、回収に成功しました！"));
                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, lastBossMsgDialog.gameObject, string.Empty), () =>
                {
                    PrefabManager.Instance.ReleaseGameObject(lastBossMsgDialog.gameObject);
                    MessageDialogView reslutMsgDialog = GameManager.Instance.createMessageDialog(resultMessage);
                    GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, reslutMsgDialog.gameObject, string.Empty), () =>
                    {
                        PrefabManager.Instance.ReleaseGameObject(reslutMsgDialog.gameObject);
                        this.transferAfterBossBattle();
                    });
                });
            });
        });
    }

    void showBossBattleResult()
    {
        string resultMessage = this.battleResult();
        foreach (var itemTable in ItemTable.getNormalBossDropItemList()) {
            GameManager.Instance.addItem(itemTable.id, 1);
        }
        this.dungeonData.clearMonster();
        this.header.setHeaderStatus(this.dungeonData.partner);
        GameManager.Instance.DelayAction(0.5f, () =>
        {
            SoundManager.Instance.fadeStartBGM("sound/DragonicSymphony/Winner");
            GameManager.Instance.DelayAction(0.5f, () =>
            {
                MessageDialogView messageDialog;
                if (GameManager.Instance.isJapanese())
                {
                    messageDialog = GameManager.Instance.createMessageDialog(this.dungeonTable.name + "の支配者を\n討伐しました！");
                }
                else if (GameManager.Instance.isChinese())
                {
                    messageDialog = GameManager.Instance.createMessageDialog("讨伐了『" + this.dungeonTable.name + "』的支配者！");
                }
                else
                {
                    messageDialog = GameManager.Instance.createMessageDialog(this.dungeonTable.name + "\n\nSubdued a BOSS in the dungeon.");
                }
                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, messageDialog.gameObject, string.Empty), () =>
                {
                    DungeonTable newDungeonTable = new DungeonTable(this.dungeonTable.id + 1);
                    this.dropItemImage.sprite = Resources.Load<Sprite>(newDungeonTable.image + "_icon");
                    if (GameManager.Instance.isJapanese())
                    {
                        this.dropItemText.SetText("新ダンジョン【" + newDungeonTable.name + "】に行けるようになりました！");
                    }
                    else if (GameManager.Instance.isChinese())
                    {
                        this.dropItemText.SetText("可以去新的迷宫【" + newDungeonTable.name + "】了！");
                    }
                    else
                    {
                        this.dropItemText.SetText("【" + newDungeonTable.name + "】\nYou became able to go to New Dungeon!");
                    }
                    GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.dropItemDialog, LocalizeManager.Instance.Get("【エリア開拓！】")), () =>
                    {
                        MessageDialogView reslutMsgDialog = GameManager.Instance.createMessageDialog(resultMessage);
                        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, reslutMsgDialog.gameObject, string.Empty), () =>
                        {
                            PrefabManager.Instance.ReleaseGameObject(reslutMsgDialog.gameObject);
                            this.showBossDropItemDaialog();
                        });
                    });
                });
            });
        });
    }

    void showNormalBattleResult()
    {
        string resultMessage = string.Empty;
        ItemTable item = null;

        if (this.isAllEscape())
        {
            resultMessage = LocalizeManager.Instance.Get("モンスターがいなくなりました。");
        }
        else
        {
            item = this.battleResultItem();
            resultMessage = this.battleResult();
            if (item != null)
            {
                GameManager.Instance.addItem(item.id, 1);
            }
        }

        this.dungeonData.clearMonster();
        this.header.setHeaderStatus(this.dungeonData.partner);
        GameManager.Instance.DelayAction(0.5f, () =>
        {
            SoundManager.Instance.fadeStartBGM("sound/DragonicSymphony/Winner");
            GameManager.Instance.DelayAction(0.5f, () =>
            {
                MessageDialogView reslutMsgDialog = GameManager.Instance.createMessageDialog(resultMessage);
                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, reslutMsgDialog.gameObject, string.Empty), () =>
                {
                    PrefabManager.Instance.ReleaseGameObject(reslutMsgDialog.gameObject);
                    if (item != null)
                    {
                        showDropItemDaialog(item);
                    }
                    else
                    {
                        this.listDialogComponent.clearListDialog();
                        SceneManager.Instance.transferDungeon(this.canvas, this.dungeonTable);
                    }
                });
            });
        });
    }

    void transferAfterBossBattle()
    {
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("支配者は討伐しましたが、探索を続けますか？"), LocalizeManager.Instance.Get("探索を続ける"), LocalizeManager.Instance.Get("村へ戻る"));
        UnityAction confirmDialogClosedAct = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        };
        confirmDialog.leftBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                confirmDialogClosedAct();
                this.listDialogComponent.clearListDialog();
                SceneManager.Instance.transferDungeon(this.canvas, this.dungeonTable);
            });
        });
        confirmDialog.rightBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                confirmDialogClosedAct();
                GameManager.Instance.setDungeonData(null);
                this.listDialogComponent.clearListDialog();
                SceneManager.Instance.transfer(this.canvas, "OfficeScene", "2DFantasyArt/background/background_12");
            });
        });
        ModalDialog modalDialog = GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmDialog.gameObject);
        modalDialog.closeBtnAction = () => { };
        GameManager.Instance.showDialog(modalDialog);
    }

    ItemTable battleResultItem()
    {
        // 魔獣がいたら確定でドロップ
        bool isAnyDemonBeast = false;
        foreach (MonsterModel monsterModel in this.dungeonData.monsterList)
        {
            if (monsterModel.getTable().type == 4)
            {
                isAnyDemonBeast = true;
                break;
            }
        }

        ItemModel equippedItem = this.dungeonData.partner.getEquippedItem();
        int upPoint = 1;
        if (equippedItem != null && equippedItem.getTable().type == 1016)
        {
            upPoint = equippedItem.getTable().getPoint() / 100;
        }

        ItemTable item = null;
        if (isAnyDemonBeast || UnityEngine.Random.Range(0, 10) * upPoint >= 7)
        {
            // 何体いるうちのどいつかをチラ見して確率落下
            int index = UnityEngine.Random.Range(0, this.dungeonData.monsterList.Count);
            List<int> monsterDropItemList = this.dungeonData.monsterList[index].getTable().dropItemList;
            if (monsterDropItemList.Count > 0)
            {
                item = new ItemTable(monsterDropItemList[UnityEngine.Random.Range(0, monsterDropItemList.Count)]);
            }
        }
        return item;
    }

    string battleResult()
    {
        string resultMessage = string.Empty;
        long exp = 0;
        int gold = 0;
        foreach (MonsterModel monsterModel in this.dungeonData.monsterList)
        {
            if (monsterModel.getTable().type == 4)
            {
                if (monsterModel.isEscape)
                {
                    continue;
                }
                int level = this.dungeonData.dungeonId * 5;
                if (level <= 0)
                {
                    level = 1;
                }
                exp += MonsterModel.monsterExp(level) * 7;
                gold += level * 100;
            }
            else if (monsterModel.id == this.dungeonTable.bossId)
            {
                exp += monsterModel.exp * 10;
                gold += monsterModel.getTable().level * 100;
            }
            else
            {
                exp += monsterModel.exp;
                gold += monsterModel.getTable().level * 10;
            }
        }

        ItemModel equippedItem = this.dungeonData.partner.getEquippedItem();
        if (equippedItem != null)
        {
            ItemTable itemTable = equippedItem.getTable();
            if (itemTable.type == 1015)
            {
                exp = (itemTable.getPoint() * exp) / 100;
            }
            else if (itemTable.type == 1016)
            {
                gold = gold * itemTable.getPoint() / 100;
            }
        }

        if (GameManager.Instance.isJapanese())
        {
            resultMessage += "経験値を" + exp.ToString() + "取得しました。";
        }
        else if (GameManager.Instance.isChinese())
        {
            resultMessage += "获得了" + exp.ToString() + "点经验值";
        }
        else
        {
            resultMessage += exp.ToString() + "Exp GET!!";
        }
        int currentLevel = this.dungeonData.partner.level;
        this.dungeonData.partner.addExp(exp);
        if (currentLevel < this.dungeonData.partner.level)
        {
            if (GameManager.Instance.isJapanese())
            {
                resultMessage += "\nレベルが" + (this.dungeonData.partner.level - currentLevel).ToString() + "上がりました。";
            }
            else if (GameManager.Instance.isChinese())
            {
                resultMessage += "\n等级提升了" + (this.dungeonData.partner.level - currentLevel).ToString() + "级";
            }
            else
            {
                resultMessage += "\n" + (this.dungeonData.partner.level - currentLevel).ToString() + " Level Up!";
            }
        }

        if (GameManager.Instance.isJapanese())
        {
            resultMessage += "\nお金を" + gold.ToString() + "G取得しました。";
        }
        else if(GameManager.Instance.isChinese())
        {
            resultMessage += "\n得到了" + gold.ToString() + "G的金币";
        }
        else
        {
            resultMessage += "\n" + gold.ToString() + "G GET!!";
        }
        GameManager.Instance.addMoney(gold);
        return resultMessage;
    }

    void showBossDropItemDaialog()
    {
        this.dropItemImage.sprite = Resources.Load<Sprite>("DiWoLootIcons/brown_scroll");
        this.dropItemText.SetText(LocalizeManager.Instance.Get("モンスターの姿が解け、魔力の篭った巻物を回収しました！"));
        this.dungeonData.droppedItemId = 0;
        UnityAction closedAct = () =>
        {
            this.transferAfterBossBattle();
        };
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.dropItemDialog, LocalizeManager.Instance.Get("【巻物入手】")), closedAct);
    }

    void showDropItemDaialog(ItemTable item)
    {
        this.dropItemImage.sprite = item.getSprite();
        this.dropItemText.SetText("\n" + item.name);
        this.dungeonData.droppedItemId = 0;
        UnityAction closedAct = () =>
        {
            this.listDialogComponent.clearListDialog();
            SceneManager.Instance.transferDungeon(this.canvas, this.dungeonTable);
        };
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.dropItemDialog, LocalizeManager.Instance.Get("【アイテム発見！】")), closedAct);
    }

    void checkDead()
    {
        bool checkResult = false;

        if (this.startDead(this.battlePartner))
        {
            checkResult = true;
        }
        if (this.startDead(this.battleMonsterCenter))
        {
            checkResult = true;
        }
        if (this.startDead(this.battleMonsterLeft))
        {
            checkResult = true;
        }
        if (this.startDead(this.battleMonsterRight))
        {
            checkResult = true;
        }
        if (this.startDead(this.battleMonsterBoss))
        {
            checkResult = true;
        }

        this.changeTargetMonsterGuageColor(this.battleMonsterCenter);
        this.changeTargetMonsterGuageColor(this.battleMonsterLeft);
        this.changeTargetMonsterGuageColor(this.battleMonsterRight);
        this.changeTargetMonsterGuageColor(this.battleMonsterBoss);

        if (!checkResult)
        {
            this.stopAction(false);
        }
    }

    private bool startDead(BattleCharacter chara)
    {
        if (chara == null)
        {
            return false;
        }
        if (this.isCharacterAlive(chara))
        {
            return false;
        }

        if (!chara.gameObject.activeInHierarchy || chara.isDeadAnime)
        {
            return false;
        }
        if (chara.actionGuageBG != null)
        {
            chara.actionGuageBG.SetActive(false);
        }

        GameManager.Instance.DelayAction(0.4f, () =>
        {
            chara.isDeadAnime = true;
            SoundManager.Instance.PlayOneShotSE("sound/maoudamashii/explosion06");
        });
        return true;
    }

    private bool isAllEscape()
    {
        if (this.battleMonsterCenter.monster != null && !battleMonsterCenter.monster.isEscape)
        {
            return false;
        }
        if (this.battleMonsterLeft.monster != null && !battleMonsterLeft.monster.isEscape)
        {
            return false;
        }
        if (this.battleMonsterRight.monster != null && !battleMonsterRight.monster.isEscape)
        {
            return false;
        }
        if (this.battleMonsterBoss.monster != null && !battleMonsterBoss.monster.isEscape)
        {
            return false;
        }

        return true;
    }

    void showMessageDialog(string message)
    {
        this.showMessageDialog(message, null);
    }

    void showMessageDialog(string message, string titleStr)
    {
        this.stopAction(true);
        MessageDialogView messageDialog = GameManager.Instance.createMessageDialog(message);
        UnityAction closedAct = () =>
        {
            this.startActionCuzDialogEmpty();
            PrefabManager.Instance.ReleaseGameObject(messageDialog.gameObject);
        };
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, messageDialog.gameObject, titleStr), closedAct);
    }

    private void startActionCuzDialogEmpty()
    {
        if (GameManager.Instance.modalDialogList.Count <= 0)
        {
            this.stopAction(false);
        }
    }

    private enum SKILL_CUTIN_ANIME : int
    {
        START,
        ANIMATING,
        DESTROY,
        NONE,
    }
}
