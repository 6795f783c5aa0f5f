/*
 * Swaps a Text component's font at Start, choosing a CJK font according to GameManager.isChinese.
 * Because of ExecuteInEditMode, this also runs in the editor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[RequireComponent(typeof(Text))]
public class TextFontUpdate : UIBehaviour {
	private Text text;

	/// <summary>
	/// テキスト実体を保持しているプロパティ
	/// </summary>
	private Text TextObject {
		get {
			if (text == null) {
				text = GetComponent<Text>();
			}
			return text;
		}
	}

	protected override void Start () {
		base.Start ();

		if (GameManager.Instance.isChinese ()) {
			TextObject.font = Resources.Load<Font> ("Font/wqy-MicroHei");
		}else {
			TextObject.font = Resources.Load<Font> ("Font/NotoSansCJKjp-Medium");
		}
	}
}
