/*
 * Initialises Unity Ads on supported platforms and shows a rewarded video ad, turning its result
 * into success or failure callbacks.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdsManager : SingletonMonoBehaviourFast<UnityAdsManager>
{

    void Start()
    {
        string gameID = "YOUR_UNITY_ADS_GAME_ID";
        if (Advertisement.isSupported)
        {
            // Precaching is turned on before Initialize, and the false after the game ID is the
            // test mode flag.
            Advertisement.allowPrecache = true;
            Advertisement.Initialize(gameID, false);
        }
        else
        {
            Debug.Log("Platform not supported");
        }

    }

    public bool IsEnabled()
    {
        return Advertisement.isSupported;
    }

    public void Show(System.Action successAction, System.Action failedAction)
    {
        string zoneId = "rewardedVideoZone";

        ShowOptions options = new ShowOptions();
        // With pause set, the game is paused while the ad plays.
        options.pause = true;
        options.resultCallback = result => 
        {
            switch (result)
            {
                case ShowResult.Finished:
                    Debug.Log("The ad was successfully shown.");

                    // Only a finished ad runs successAction, and each action must be non-null for
                    // the case that calls it.
                    successAction();
                    break;
                // A skipped ad calls neither action, so the caller gets no reward and no failure
                // notice.
                case ShowResult.Skipped:
                    Debug.Log("The ad was skipped before reaching the end.");
                    break;
                case ShowResult.Failed:
                    Debug.LogError("The ad failed to be shown.");

                    failedAction();
                    break;
                default:
                    break;
            }
        };

        Advertisement.Show(zoneId, options);
    }
}
