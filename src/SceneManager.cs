/*
 * Moves between scenes behind a screen fade drawn in OnGUI, blocking input with an overlay and
 * switching background music on the way. transfer places a blocking button prefab over the given
 * canvas, then a coroutine fades a black texture in, swaps in a full-screen background image and
 * new BGM, fades back out and loads the scene. isFading is shared by both, so a transfer requested
 * while one runs is ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class SceneManager : MonoBehaviour {

	private static SceneManager instance;

	private float fadeAlpha = 0f;

	private const float FADE_INTERVAL = 0.6f;

	private Texture2D blackTexture;

	private bool isFading = false;

	public static SceneManager Instance {
		get {
			if (null == instance) {
				instance = (SceneManager)FindObjectOfType (typeof(SceneManager));

				if (null == instance) {
					Debug.Log (" SceneManager Instance Error ");
				}
			}
			return instance;
		}
	}

	void Awake() {
		GameObject[] objs = GameObject.FindGameObjectsWithTag ("SceneManager");

		if (1 < objs.Length) {
			Destroy (this.gameObject);
		} else {
			DontDestroyOnLoad (this.gameObject);
		}

		blackTexture = new Texture2D(32, 32, TextureFormat.RGB24, false );
	}

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// The texture is tinted by GUI.color, so it is drawn black at fadeAlpha opacity; nothing is
	/// drawn while no fade is running.
	/// </summary>
	void OnGUI()
	{
		if (!isFading) {
			return;
		}
		GUI.color = new Color(0.0f, 0.0f, 0.0f, fadeAlpha);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blackTexture);
	}


	public void transferDungeon(GameObject parentCanvas, DungeonTable dungeon) {
		// Dungeon 18 gets its own BGM path; every other dungeon uses the DungeonScene track from
		// SoundManager.
		if (dungeon.id == 18) {
			transfer (parentCanvas, "DungeonScene", dungeon.image, "sound/pocketSound/crave");
		} else {
			transfer (parentCanvas, "DungeonScene", dungeon.image, SoundManager.Instance.getSceneBGM("DungeonScene"));
		}
	}

	public void transfer(GameObject parentCanvas, string scene, string bgImagePath) {
		this.transfer(parentCanvas, scene, bgImagePath, SoundManager.Instance.getSceneBGM (scene));
	}

	public void transfer(GameObject parentCanvas, string scene, string bgImagePath, string nextBGM) {
		if (isFading) {
			return;
		}

		GameObject obj = PrefabManager.Instance.GetGameObject ((GameObject)Resources.Load ("Prefabs/lockBtn"), Vector3.zero, Quaternion.identity);
		obj.transform.SetParent (parentCanvas.transform);
		RectTransform rect = (RectTransform)obj.transform; 
		rect.sizeDelta = new Vector2(0, 0);
		rect.anchoredPosition = new Vector2 (0, 0);
		rect.localPosition = new Vector3(0,0,0);
		rect.localScale = new Vector3(1,1,1);
		obj.SetActive (true);
		// As the last sibling the overlay is drawn above the canvas's other children and receives
		// clicks before them.
		obj.transform.SetAsLastSibling ();

		StartCoroutine (transferEnumerator (parentCanvas, scene, bgImagePath, nextBGM));
	}

	private IEnumerator transferEnumerator(GameObject parentCanvas, string scene, string bgImagePath, string nextBGM) {
		GameObject prefab = PrefabManager.Instance.GetGameObject ((GameObject)Resources.Load ("Prefabs/FullScreenImage"), Vector3.zero, Quaternion.identity);
		Image fullScreen = prefab.GetComponent<Image> ();

		// StartCoroutine runs this body up to its first yield before transfer returns, so isFading
		// is already true for any later call.
		isFading = true;

		SoundManager.Instance.fadeOut ();
		float time = 0;
		while (time <= FADE_INTERVAL)
		{
			// Alpha rises linearly with elapsed time: 0.3 s of the 0.6 s interval gives 0.5; the
			// loop ends once time passes 0.6.
			fadeAlpha = Mathf.Lerp(0, 1.0f, time/FADE_INTERVAL);
			time += Time.deltaTime;
			yield return 0;
		}

		prefab.transform.SetParent (parentCanvas.transform);
		prefab.transform.localPosition = new Vector3 (0, 0, 0);
		prefab.transform.localScale = new Vector3 (1, 1, 1);
		fullScreen.rectTransform.sizeDelta = new Vector2 (0, 0);
		fullScreen.sprite = (Sprite)Resources.Load<Sprite>(bgImagePath);
		SoundManager.Instance.fadeStartBGM (nextBGM);

		time = 0;
		while (time <= FADE_INTERVAL)
		{
			fadeAlpha = Mathf.Lerp(1f, 0, time/FADE_INTERVAL);
			time += Time.deltaTime;
			yield return 0;
		}
		// isFading is cleared only after the load is requested; this object survives the load
		// through DontDestroyOnLoad.
		UnityEngine.SceneManagement.SceneManager.LoadScene (scene);
		isFading = false;
	}
}
