// Stand-in for the UTNotifications local-notification plugin: keeps the settings; with no device no notification is ever clicked.
using System.Collections.Generic;

namespace UTNotifications
{
    public class Manager
    {
        public delegate void OnNotificationClickedHandler(ReceivedNotification notification);

        public static Manager Instance { get; } = new Manager();

        public event OnNotificationClickedHandler OnNotificationClicked;

        private bool notificationsEnabled = true;
        private bool initialized;

        private Manager()
        {
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            initialized = true;
            return initialized;
        }

        public void SetNotificationsEnabled(bool enabled)
        {
            notificationsEnabled = enabled;
        }
    }

    public class ReceivedNotification
    {
        public IDictionary<string, string> userData;
    }
}
