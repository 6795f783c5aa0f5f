using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a set of particle systems, stops them after animeTime seconds and fires onPlayEnd once.
/// </summary>
public class ParticleSystemListener : MonoBehaviour {

    public List<ParticleSystem> effectList;

    public UnityEngine.Events.UnityAction onPlayEnd;

    public float animeTime;
    private float animeDeltaTime;

    private bool isPlaying = false;

    void Update () {
        if (isPlaying)
        {
            animeDeltaTime += Time.deltaTime;
            // Strictly greater, so with animeTime 1.0 the stop happens on the first frame whose
            // total passes 1.0.
            if (animeTime < animeDeltaTime)
            {
                isPlaying = false;
                animeDeltaTime = 0f;
                foreach (ParticleSystem effect in effectList)
                {
                    effect.Stop();
                }
                if (onPlayEnd != null)
                {
                    // Cleared before the call so the callback fires only once, even if Play is
                    // called again later, and a callback it sets for a chained Play is kept.
                    UnityEngine.Events.UnityAction endAction = onPlayEnd;
                    onPlayEnd = null;
                    endAction();
                }
            }
        }
    }

	/// <summary>
	/// Calling this again while playing does not reset the elapsed time already counted.
	/// </summary>
	public void Play()
    {
        foreach (ParticleSystem effect in effectList)
        {
            effect.Play();
        }
        isPlaying = true;
    }
}
