/*
 * Plays background music, sound effects and a looping ambient sound through four AudioSources that
 * Awake adds to this object, with BGM and SE volume read from PlayerPrefs at start. Music either
 * loops one clip or plays an intro clip and then starts a separate loop source after a given
 * delay. The coroutine handle for that delay is kept so that any new music request cancels a
 * pending loop start. Clips are loaded by name from Resources under Audio/.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// BGM・SE・環境音の再生。音量はPlayerPrefsの bgm_value / se_value
/// </summary>
public class AudioManager : SingletonMonoBehaviourFast<AudioManager>
{
    public class Volume
    {
        public float BGM = 1f;
        public float SE = 1f;
    }

    private const string PATH_AUDIO = "Audio/";

    /// <summary>
    /// Volumes are applied when each sound starts, so changing these fields affects only sounds
    /// started afterwards.
    /// </summary>
    public Volume VOLUME = new Volume();
    public AudioSource BGMIntroSource;
    public AudioSource BGMLoopSource;
    private AudioSource seSource;
    private AudioSource envSource;
    private Coroutine introAndLoop;

    void Awake()
    {
        VOLUME.BGM = PlayerPrefs.GetFloat("bgm_value", 1f);
        VOLUME.SE = PlayerPrefs.GetFloat("se_value", 1f);
        BGMIntroSource = gameObject.AddComponent<AudioSource>();
        BGMLoopSource = gameObject.AddComponent<AudioSource>();
        BGMLoopSource.loop = true;
        seSource = gameObject.AddComponent<AudioSource>();
        envSource = gameObject.AddComponent<AudioSource>();
        envSource.loop = true;
    }

    private AudioClip Load(string clipName)
    {
        return Resources.Load<AudioClip>(PATH_AUDIO + clipName);
    }

    public void PlaySE(string clipName)
    {
        PlaySE(clipName, VOLUME.SE);
    }

    public void PlaySE(string clipName, float volume)
    {
        seSource.PlayOneShot(Load(clipName), volume * VOLUME.SE);
    }

    public void PlayBGMLoop(string clipName)
    {
        PlayBGMLoop(Load(clipName));
    }

    public void PlayBGMLoop(AudioClip clip)
    {
        // Stopping first cancels any pending intro-to-loop switch, which would otherwise call Play
        // on the loop source again later.
        StopIntroAndLoopBGM();
        BGMLoopSource.clip = clip;
        BGMLoopSource.volume = VOLUME.BGM;
        BGMLoopSource.Play();
    }

    public void StartIntroAndLoopBGM(float introLength, string intro, string loop)
    {
        StopIntroAndLoopBGM();
        BGMIntroSource.clip = Load(intro);
        BGMIntroSource.volume = VOLUME.BGM;
        BGMIntroSource.Play();
        BGMLoopSource.clip = Load(loop);
        BGMLoopSource.volume = VOLUME.BGM;
        // Example: with introLength 12.5 the loop source starts 12.5 seconds of scaled game time
        // after the intro begins, since WaitForSeconds follows Time.timeScale.
        introAndLoop = StartCoroutine(PlayLoopAfter(introLength));
    }

    private IEnumerator PlayLoopAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        BGMLoopSource.Play();
    }

    public void StopIntroAndLoopBGM()
    {
        if (introAndLoop != null) {
            StopCoroutine(introAndLoop);
            introAndLoop = null;
        }
        BGMIntroSource.Stop();
        BGMLoopSource.Stop();
    }

    public void PlayENV(AudioClip clip)
    {
        envSource.clip = clip;
        envSource.volume = VOLUME.SE;
        envSource.Play();
    }

    public void StopENV()
    {
        envSource.Stop();
    }

    public void StopENV(AudioClip clip)
    {
        if (envSource.clip == clip) {
            envSource.Stop();
        }
    }
}
