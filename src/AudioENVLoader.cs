/*
 * Starts the assigned environment clip through AudioManager on enable and stops that same clip on
 * disable.
 */
using UnityEngine;

public class AudioENVLoader : MonoBehaviour
{
	public AudioClip clip;

	void OnEnable()
	{
        SingletonMonoBehaviourFast<AudioManager>.Instance.PlayENV(clip);
	}

    void OnDisable()
    {
        SingletonMonoBehaviourFast<AudioManager>.Instance.StopENV(clip);
    }
}
