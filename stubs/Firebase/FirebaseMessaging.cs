// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): listeners are kept; with no push service no token or message ever arrives.
using System;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        // An engine reset starts the game as a fresh process does: no listeners.
        static FirebaseMessaging() => UnityEngine.Engine.Resetting += () =>
        {
            TokenReceived = null;
            MessageReceived = null;
        };
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
    }

    public sealed class FirebaseMessage
    {
        public FirebaseNotification Notification { get; }
    }

    public sealed class FirebaseNotification
    {
        public string Title { get; }
    }
}
