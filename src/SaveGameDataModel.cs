/*
 * Gathers the three save slots by calling GameManager.loadGameData for slots 1, 2 and 3 at
 * construction.
 */
using UnityEngine;

/// <summary>
/// ゲームデータ(セーブデータ)モデルクラス
/// </summary>
[System.Serializable]
public class SaveGameDataModel
{
	/// <summary>ゲームデータ1</summary>
	public GameDataModel data1;	
	/// <summary>ゲームデータ2</summary>
	public GameDataModel data2;	
	/// <summary>ゲームデータ3</summary>
	public GameDataModel data3;

	/// <summary>
	/// 指定したデータ番号に紐づくゲームデータを作成し、
	/// パラメーターを作成する
	/// </summary>
	public SaveGameDataModel()
	{
		// All three slots are loaded during construction.
		this.data1 = GameManager.Instance.loadGameData(1);
		this.data2 = GameManager.Instance.loadGameData(2);
		this.data3 = GameManager.Instance.loadGameData(3);
	}
}
