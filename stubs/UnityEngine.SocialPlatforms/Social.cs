// Stand-in for the engine's social API (UnityEngine.Social, UnityEngine.SocialPlatforms): the local user is never signed in and reports fail.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ILocalUser localUser { get; } = new SignedOutUser();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        private sealed class SignedOutUser : ILocalUser
        {
            public bool authenticated => false;

            public void Authenticate(Action<bool, string> callback)
            {
                callback?.Invoke(false, "Not signed in: no social platform on this machine");
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool, string> callback);
    }
}
