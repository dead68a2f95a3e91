// Analytics stand-in for the Google Analytics plug-in: a hit is only logged.
namespace GoogleAnalytics
{
    public static class Client
    {
        public static void SendScreenHit(string screenName) { UnityEngine.Debug.Log("Analytics screen hit: " + screenName); }
        public static void SendEventHit(string category, string action, string label, int value)
        {
            UnityEngine.Debug.Log("Analytics event hit: " + category + "/" + action + "/" + label + "/" + value);
        }
    }
}
