// Push-service stand-in for the Prime31 Google Cloud Messaging plug-in: register raises
// registrationSucceededEvent with a registration id made on this machine. No message is sent.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public static class GoogleCloudMessaging
    {
        internal static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();

        public static void register(string senderId)
        {
            GoogleCloudMessagingManager.Raise("local-" + senderId.GetHashCode().ToString("x") + "-" + Guid.NewGuid().ToString("N"));
        }

        public static void setPushNotificationDefaultValueForKey(string key, string value) { defaults[key] = value; }
    }

    public static class GoogleCloudMessagingManager
    {
        public static event Action<string> registrationSucceededEvent;
        internal static void Raise(string registrationId) { registrationSucceededEvent?.Invoke(registrationId); }
    }
}
