/*
 * Forwards an event with category, action, label and value to the Google Analytics client.
 */
using UnityEngine;

/// <summary>
/// Google Analyticsへのイベント送信
/// </summary>
public class GoogleAnalyticsManager : SingletonMonoBehaviourFast<GoogleAnalyticsManager>
{
    public void SendEvent(string category, string action, string label, int value)
    {
        GoogleAnalytics.Client.SendEventHit(category, action, label, value);
    }
}
