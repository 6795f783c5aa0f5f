// Stand-in for HyphenationJpn, the Japanese line-breaking text component: keeps the text in
// str and puts it on the Text of its object (headless, so no line breaking is needed).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class HyphenationJpn : UIBehaviour
{
	public string str;

	public void SetText(string str)
	{
		this.str = str;
		Text text = GetComponent<Text>();
		if (text != null)
		{
			text.text = str;
		}
	}
}
