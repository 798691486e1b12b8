// Stand-in for the maker's push plugin and subscription backend (Kiloo.Common.Plugins.Notifications, Kiloo.Common.Backend.Notifications): with no push service a device never gets a registration id.
using System;
using System.Collections;

namespace Kiloo.Common.Plugins.Notifications
{
    public interface INotifications
    {
        string registrationId { get; }
        event Action notificationReceived;
        IEnumerator RegisterForRemoteNotifications(Action<bool> onDone);
        void ClearNotifications();
    }

    public class Notifications : INotifications
    {
        public static INotifications instance { get; private set; } = new Notifications();

        // An engine reset starts the game as a fresh process does.
        static Notifications() => UnityEngine.Engine.Resetting += () => instance = new Notifications();

        public string registrationId { get; private set; }

        public event Action notificationReceived;

        public static INotifications Init(bool clearOnStart)
        {
            return instance;
        }

        public IEnumerator RegisterForRemoteNotifications(Action<bool> onDone)
        {
            onDone?.Invoke(false);
            yield break;
        }

        public void ClearNotifications()
        {
        }
    }
}

namespace Kiloo.Common.Backend.Notifications
{
    [Flags]
    public enum NotificationTypes
    {
        DEFAULT = 1
    }

    public class NotificationSubscriptionServer
    {
        private readonly Uri url;

        public NotificationSubscriptionServer(Uri url)
        {
            this.url = url;
        }
    }

    public static class NotificationSubscription
    {
        public static int minimumResendInterval;
        public static NotificationTypes subscription { get; private set; }

        private static NotificationSubscriptionServer server;
        private static string registrationId;

        // An engine reset starts the game as a fresh process does.
        static NotificationSubscription() => UnityEngine.Engine.Resetting += () =>
        {
            minimumResendInterval = 0;
            subscription = default;
            server = null;
            registrationId = null;
        };

        public static void Init(NotificationSubscriptionServer server)
        {
            NotificationSubscription.server = server;
        }

        // Kept here; with no network the server is never told.
        public static IEnumerator SetSubscriptionAndCommit(NotificationTypes types, string registrationId)
        {
            subscription = types;
            NotificationSubscription.registrationId = registrationId;
            yield break;
        }
    }
}
