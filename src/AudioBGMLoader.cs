/*
 * Asks the shared AudioManager to loop the assigned clip as background music on enable and
 * whenever Play is called.
 */
using UnityEngine;

/// <summary>
/// AudioManagerを通して、渡されたBGMを再生する
/// </summary>
public class AudioBGMLoader : MonoBehaviour
{
	public AudioClip clip;

	void OnEnable()
	{
		SingletonMonoBehaviourFast<AudioManager>.Instance.PlayBGMLoop(clip);
	}

	public void Play()
	{
		SingletonMonoBehaviourFast<AudioManager>.Instance.PlayBGMLoop(clip);
	}
}
