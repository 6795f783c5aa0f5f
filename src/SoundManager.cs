/*
 * Plays background music and sound effects on two AudioSources and persists across scenes. Update
 * moves the music volume one step each frame toward silent or full depending on the fadeout flag,
 * so fadeOut and fadeStartBGM only set the flag or the clip and the volume change happens over the
 * following frames.
 */
using UnityEngine;
using UnityEngine.UI;


public class SoundManager : MonoBehaviour
{

    private static SoundManager instance;
    public AudioSource bgm, se;
    public bool fadeout;

    private AudioClip clickSE;

    public static SoundManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = (SoundManager)FindObjectOfType(typeof(SoundManager));

                if (null == instance)
                {
                    Debug.Log(" SoundManager Instance Error ");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("SoundManager");

        if (1 < objs.Length)
        {
            Destroy(this.gameObject);
        }

        else
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }


    void Start()
    {
        clickSE = (AudioClip)Resources.Load("sound/soundeffect-lab/decision22");
    }

    /// <summary>
    /// Steps are per frame, not per second: from 1 a fade out takes about 50 frames, and a fade in
    /// from 0 about 20; AudioSource clamps volume to the 0 to 1 range.
    /// </summary>
    void Update()
    {
        if (fadeout)
        {
            if (bgm.volume > 0)
            {
                bgm.volume -= 0.02f;
            }
        }
        else
        {
            if (bgm.volume < 1f)
            {
                bgm.volume += 0.05f;
            }
        }
    }

    /// <summary>
    /// Scene names not listed here return null.
    /// </summary>
    public string getSceneBGM(string scene)
    {
        switch (scene)
        {
            case "StartScene":
                return "sound/pocketSound/shinekind";
            case "SummonScene":
                return "sound/pocketSound/farming";
            case "ShopScene":
                return "sound/ontama/guild";
            case "BarScene":
                return "sound/ontama/koubou";
            case "OfficeScene":
                return "sound/ontama/mori01";
            case "DungeonScene":
                return "sound/pocketSound/holy";
        }
        return null;
    }

    public void fadeStartBGM(string bgmName)
    {
        AudioClip newClip = (AudioClip)Resources.Load(bgmName);
        this.fadeout = false;
        // When the same clip is already set it keeps playing without restarting, and clearing
        // fadeout lets Update raise the volume back.
        if (bgm.clip == newClip)
        {
            return;
        }
        // Volume starts at 0 so Update fades the new clip in.
        this.bgm.volume = 0;
        this.bgm.clip = newClip;
        this.bgm.Play();
    }

    public void startBGM(string bgmName)
    {
        AudioClip newClip = (AudioClip)Resources.Load(bgmName);
        this.fadeout = false;
        if (bgm.clip == newClip)
        {
            return;
        }
        // Unlike fadeStartBGM, the current volume is left as it is.
        this.bgm.clip = newClip;
        this.bgm.Play();
    }

    public void fadeOut()
    {
        fadeout = true;
    }

    public void PlayOneShotSE(string seName)
    {
        // The click sound is loaded once in Start and reused; any other path is loaded from
        // Resources on each call.
        if (seName == "sound/soundeffect-lab/decision22")
        {
            this.se.PlayOneShot(clickSE);
        }
        else
        {
            this.se.PlayOneShot((AudioClip)Resources.Load(seName));
        }
    }

    public void startSE(string seName)
    {
        this.se.clip = (AudioClip)Resources.Load(seName);
        this.se.Play();
    }

    public void stopSE()
    {
        this.se.Stop();
    }
}
