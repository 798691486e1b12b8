// Stand-in for the UTNotifications local-notification plugin: keeps the settings and the scheduled notifications; with no device none is shown or clicked.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    public class Manager
    {
        public delegate void OnNotificationClickedHandler(ReceivedNotification notification);

        public static Manager Instance { get; private set; } = new Manager();

        // An engine reset starts the game as a fresh process does: a manager not yet initialised.
        static Manager() => UnityEngine.Engine.Resetting += () => Instance = new Manager();

        public event OnNotificationClickedHandler OnNotificationClicked;

        private readonly Dictionary<int, (DateTime triggerAt, string title, string text, IDictionary<string, string> userData, string profile)> scheduled =
            new Dictionary<int, (DateTime, string, string, IDictionary<string, string>, string)>();
        private bool notificationsEnabled = true;
        private int badge;

        public bool Initialized { get; private set; }

        private Manager()
        {
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            Initialized = true;
            return Initialized;
        }

        public void SetNotificationsEnabled(bool enabled)
        {
            notificationsEnabled = enabled;
        }

        // Kept until cancelled; with no device none is ever shown.
        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null)
        {
            if (notificationsEnabled)
            {
                scheduled[id] = (DateTime.UtcNow.AddSeconds(triggerInSeconds), title, text, userData, notificationProfile);
            }
        }

        public void CancelAllNotifications()
        {
            scheduled.Clear();
        }

        public void SetBadge(int badgeNumber)
        {
            badge = badgeNumber;
        }
    }

    public class ReceivedNotification
    {
        public IDictionary<string, string> userData;
    }
}
