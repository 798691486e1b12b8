// Stand-in for the Facebook SDK (Facebook.Unity): initialises at once, logs events nowhere, and a login answers "not logged in".
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
    }

    public sealed class AccessToken
    {
        // Nobody can log in, so there is never a token.
        public static AccessToken CurrentAccessToken { get; }

        public string UserId { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        // An engine reset starts the game as a fresh process does.
        static FB() => UnityEngine.Engine.Resetting += () => IsInitialized = false;

        public static bool IsLoggedIn { get; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            callback?.Invoke(new LoginResult());
        }

        public static void LogOut()
        {
        }

        public static class Mobile
        {
            public static void SetAdvertiserIDCollectionEnabled(bool advertiserIDCollectionEnabled)
            {
            }
        }

        private sealed class LoginResult : ILoginResult
        {
        }
    }
}
