using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// ドロップ報酬ダイアログ
/// </summary>
public class RewardDialogView : MonoBehaviour
{
    /// <summary>
    /// ドロップ報酬カード画像
    /// </summary>
    public Image image;

    /// <summary>
    /// カード名
    /// </summary>
    public Text text;
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
    }
    /// <summary>
    /// 初期化
    /// </summary>
    public void init(string text, Sprite sprite)
    {
        this.text.text = text;
        this.image.sprite = sprite;
    }
}
