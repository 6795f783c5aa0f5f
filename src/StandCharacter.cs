/*
 * Shows a character portrait with a speech balloon that types queued messages one character at a
 * time. Taps go through CharacterBtnAction. A tap on a message still typing completes it, and the
 * next tap dequeues the following message. When the queue is empty, the balloon is cleared if
 * autoClearFlag is set and messageEndAction runs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StandCharacter : MonoBehaviour {

	public GameObject balloon;

	//立ち絵画像
	public Image charaImage;

	//キャラタップボタン
	public Button CharacterButton;

	//吹き出しセリフ
	public HyphenationJpn MessageText;
	private string messageStr;

	private float timeleft;

	//吹き出しセリフのリスト
	public List<string> messageList = new List<string>();

	//吹き出しセリフが全て表示された時に自動的にメッセージをクリアするかどうか
	public bool autoClearFlag = true;

	public UnityEngine.Events.UnityAction messageStartAction;
	public UnityEngine.Events.UnityAction messageEndAction;
	public UnityEngine.Events.UnityAction balloonCloseAction;

	// Update is called once per frame
	void Update () {
		// Every 0.07 s one character moves from messageStr to the displayed text. messageStr
		// becomes null once it is used up, which is what isMessageStrEmpty reports.
		timeleft -= Time.deltaTime;
		if (timeleft <= 0.0)
		{
			timeleft = 0.07f;

			if (messageStr != null && messageStr.Length > 0) {
				MessageText.SetText(MessageText.str + messageStr.Substring(0,1));
				if (messageStr.Length > 1) {
					messageStr = messageStr.Substring(1);
				} else {
					messageStr = null;
				}
			}
		}
	}

	//----------------------------------

	// Use this for initialization
	void Start () {

	}

	public void setCharacterBtnAction(UnityEngine.Events.UnityAction action = null) {
		CharacterButton.onClick.RemoveAllListeners();
		if (action == null) {
			CharacterButton.onClick.AddListener(CharacterBtnAction);
		}else {
			CharacterButton.onClick.AddListener(action);
		}
	}

	public void CharacterBtnAction(float startDelay) {
		GameManager.Instance.DelayAction (startDelay, () => {
			CharacterBtnAction();
		});
	}

	public void CharacterBtnAction() {
		if (messageStr != null) {
			MessageText.SetText(MessageText.str + messageStr.Substring(0));
			messageStr = null;
			return;
		}

		if (messageList.Count > 0) {
			// messageStartAction fires only when the balloon was hidden, that is at the start of a
			// run of messages and not between them.
			if (messageStartAction != null && !balloon.activeInHierarchy) {
				messageStartAction();
			}
			MessageText.SetText(string.Empty);

			balloon.SetActive (true);
			
			messageStr = messageList[0];
			messageList.RemoveAt(0);
		} else {
			if (autoClearFlag) {
				clearMessage();
			}

			if (messageEndAction != null) {
				messageEndAction();
			}
		}
	}

	public void clearMessage() {
		
		messageStr = null;
		MessageText.SetText (string.Empty);
		
		// A new list replaces the old one, so a list reference held elsewhere is no longer the
		// queue.
		messageList = new List<string>();
		
		balloon.SetActive (false);

		if (balloonCloseAction != null) {
			balloonCloseAction();
		}
	}

	public void setCharaImage(Sprite sprite) {
		charaImage.sprite = sprite;

		// A null sprite is made fully transparent instead of drawing a blank image.
		if (sprite == null) {
			charaImage.color = new Color (1f, 1f, 1f, 0f);
		} else {
			charaImage.color = new Color (1f, 1f, 1f, 1f);
		}
	}

	public bool isMessageStrEmpty() {
		return messageStr == null;
	}

	//----------------------------------

}
