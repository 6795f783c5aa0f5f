/*
 * Holds one kill quest: a target monster, a number to kill, and a reward of money or trade stones.
 * The constructor rolls the goal and the reward. updateStatus counts matching kills and moves
 * status from NOT_CLEAR to CLEAR. showQuestRewardDialog grants the reward once and moves status to
 * CLEARED. A money reward leaves rewardId at 0, so getReward returns null, and every display and
 * grant path branches on that null.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 討伐依頼（クエスト）モデルクラス
/// </summary>
[System.Serializable]
public class KillQuestModel
{
	/// <summary>
	/// クエストステータス
	/// </summary>
	public enum QUEST_STATUS
    {
		NOT_CLEAR,	//クリア前
		CLEAR,		//クリア済み・未報告
		CLEARED		//クリア済み・報告済み
    }

	/// <summary>
	/// The int status stores QUEST_STATUS values, and the checks below depend on NOT_CLEAR being 0.
	/// </summary>
	public  int id;				//依頼ID(依頼処理の回数)
	public  int status;			//依頼ステータス
	private int targetId;		//目標ID
	public  int targetCount;	//目標達成数
	private int rewardId;		//報酬アイテムID
	public  int rewardCount;	//報酬数
	public  int killedTargetCount;	//達成数

	/// <summary>DBテーブルクラス(モンスターリソース反映用)</summary>
	[System.NonSerialized]	private MonsterTable target;	

	/// <summary>DBテーブルクラス(アイテムリソース反映用)</summary>
	[System.NonSerialized]	private ItemTable reward;	

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public KillQuestModel(int id, int targetId)
	{
		this.id = id;
		this.targetId = targetId;
		// Random.Range with int arguments excludes the upper bound, so this gives 3 to 10.
		this.targetCount = Random.Range(3, 11); //3～10

		//報酬設定
		this.target = new MonsterTable(this.targetId);
		// Values 0 to 5 give money and 6 to 9 give trade stones, about four chances in ten.
		// Example: a level 12 target with roll 2 pays 12 * 70 + 1000 = 1840.
		int setRewardType = Random.Range(0, 10);
		switch (setRewardType)
		{
			case 0:
				this.rewardCount = ((target.level) * 50) + 1000;
				break;
			case 1:
				this.rewardCount = ((target.level) * 60) + 1000;
				break;
			case 2:
				this.rewardCount = ((target.level) * 70) + 1000;
				break;
			case 3:
				this.rewardCount = ((target.level) * 80) + 1000;
				break;
			case 4:
				this.rewardCount = ((target.level) * 90) + 1000;
				break;
			case 5:
				this.rewardCount = ((target.level) * 100) + 1000;
				break;
			default:
				this.reward = ItemTable.getTradeStone();
				this.rewardId = this.reward.id;
				// Gives 3 to 7 stones.
				this.rewardCount = Random.Range(3, 8); //3～7
				break;
		}
	}

	/// <summary>
	/// ステータス更新
	/// </summary>
	public void updateStatus(int killMonsterId)
	{
		// 達成済みであれば何もしない
		if (status > 0)
		{
			// A status above 0 means CLEAR or CLEARED, so kills are counted only while NOT_CLEAR.
			return;
		}

		if (targetId != killMonsterId)
		{
			// ターゲットのモンスターでなければ何もしない
			return;
		} 
		else
		{
			// ターゲットのモンスターを倒していれば達成数＋１
			killedTargetCount ++;
			// Example: with targetCount 5, the fifth matching kill sets CLEAR. Every matching kill
			// is saved.
			if (killedTargetCount >= targetCount)
			{
				// 達成数が目標達成数を超えたら達成
				status = (int)QUEST_STATUS.CLEAR;
			}
			// 保存
			GameManager.Instance.saveGameData();
		}
	}

	/// <summary>
	/// 報酬受け取りonClick
	/// </summary>
	public void showQuestRewardDialog(GameObject parentCanvas, GameObject rootObject)
	{
		ItemTable item = getReward();
		switch (status)
		{
		// Before clearing, the dialog only previews the reward.
		case (int)QUEST_STATUS.NOT_CLEAR:
			if (item == null)
			{
				//報酬内容の表示
				GameManager.Instance.showRewardDialog(
					parentCanvas,
					rootObject,
					rewardCount.ToString() + "G",
					Resources.Load<Sprite>("DiWoLootIcons/coin_04")
				);
			}
			else
			{
				//報酬内容の表示
				GameManager.Instance.showRewardDialog(
					parentCanvas,
					rootObject,
					getReward().name + "(" + rewardCount + LocalizeManager.Instance.Get("個") + ")",
					item.getSprite()
				);
			}
			break;
		// Grants the reward, sets CLEARED and saves, in that order. A second call then falls into
		// the CLEARED case, so the reward cannot be paid twice.
		case (int)QUEST_STATUS.CLEAR:
			if (item == null)
			{
				//銅貨の加算
				GameManager.Instance.addMoney(rewardCount);

				//ステータスを受け取り済みに更新
				this.status = (int)QUEST_STATUS.CLEARED;

				//保存
				GameManager.Instance.saveGameData();

				//報酬内容の表示
				if (GameManager.Instance.isJapanese())
				{
					GameManager.Instance.showRewardDialog(
						parentCanvas,
						rootObject,
						rewardCount.ToString() + "Gを受け取りました！",
						Resources.Load<Sprite>("DiWoLootIcons/coin_04")
					);
				}
				else if (GameManager.Instance.isChinese())
				{
					GameManager.Instance.showRewardDialog(
						parentCanvas,
						rootObject,
						"获得了" + rewardCount.ToString() + "G！",
						Resources.Load<Sprite>("DiWoLootIcons/coin_04")
					);
				}
				else
				{
					GameManager.Instance.showRewardDialog(
						parentCanvas,
						rootObject,
						"Received " + rewardCount.ToString() + "G.",
						Resources.Load<Sprite>("DiWoLootIcons/coin_04")
					);
				}
			}
			else
			{
				//アイテムの加算
				GameManager.Instance.addItem(item.id, rewardCount);

				//ステータスを受け取り済みに更新
				this.status = (int)QUEST_STATUS.CLEARED;

				//保存
				GameManager.Instance.saveGameData();

				//報酬内容の表示
				if (GameManager.Instance.isJapanese())
				{
					GameManager.Instance.showRewardDialog(
						parentCanvas,
						rootObject,
						getReward().name + "(" + rewardCount + "個)\nを受け取りました！",
						item.getSprite()
					);
				}
				else if (GameManager.Instance.isChinese())
				{
					GameManager.Instance.showRewardDialog(
						parentCanvas,
						rootObject,
						"获得了" + getReward().name + "(" + rewardCount + "个)",
						item.getSprite()
					);
				}
				else
				{
					GameManager.Instance.showRewardDialog(
						parentCanvas,
						rootObject,
						"Received " + getReward().name + "(" + rewardCount + "pcs).",
						item.getSprite()
					);
				}
			}
			break;
		case (int)QUEST_STATUS.CLEARED:
			break;
		default:
			//ダイアログは表示しない
			break;
		}
	}

	/// <summary>
	/// 討伐依頼（クエスト）の説明文を取得
	/// </summary>
	public string getDetail()
	{
		// A null reward means a money reward.
		ItemTable item = this.getReward();
		if (item == null)
		{
			return LocalizeManager.Instance.Get("      報酬：") + this.rewardCount + "G";
		}
		else
		{
			return LocalizeManager.Instance.Get("      報酬：") + getReward().name + "(" + this.rewardCount + LocalizeManager.Instance.Get("個") + ")";
		}
	}

	/// <summary>
	/// 討伐依頼（クエスト）の説明文を取得
	/// </summary>
	public string getDetail2()
	{
		switch (this.status)
		{
		case (int)QUEST_STATUS.NOT_CLEAR:
			// Shows the kills still needed. Example: targetCount 7 with 3 kills shows 4.
			return LocalizeManager.Instance.Get("あと") + (this.targetCount - this.killedTargetCount).ToString() + LocalizeManager.Instance.Get("体");
		case (int)QUEST_STATUS.CLEAR:
			return LocalizeManager.Instance.Get("依頼達成！");
		case (int)QUEST_STATUS.CLEARED:
			return LocalizeManager.Instance.Get("報告済");
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// 目標Monster取得
	/// </summary>
	public MonsterTable getTarget()
	{
		// The target field is NonSerialized, so after a load it is rebuilt here from targetId.
		if (this.target == null)
		{
			this.target = new MonsterTable(this.targetId);
		}
		return this.target;
	}

	/// <summary>
	/// 報酬Item取得
	/// </summary>
	public ItemTable getReward()
	{
		// The rewardId > 0 guard keeps money quests returning null.
		if (this.rewardId > 0 && this.reward == null)
		{
			this.reward = new ItemTable(this.rewardId);
		}
		return this.reward;
	}
}
