// Stand-in for the maker's telemetry uploader (Kiloo.Common.Backend.EventLogger): queues events in sessions; with no network nothing is uploaded.
using System;
using System.Collections.Generic;

namespace Kiloo.Common.Backend
{
    public class EventLogger
    {
        public static EventLogger instance = new EventLogger();

        // An engine reset starts the game as a fresh process does: with a logger not yet initialised.
        static EventLogger() => UnityEngine.Engine.Resetting += () => instance = new EventLogger();

        private readonly List<(DateTime time, string id, object data)> pending = new List<(DateTime, string, object)>();
        private Uri url;
        private int maxAgeSeconds;
        private bool sessionRunning;

        public void Init(Uri url, string dataPath, string deviceId, int sendInterval, int maxAgeSeconds)
        {
            this.url = url;
            this.maxAgeSeconds = maxAgeSeconds;
        }

        public void StartOrResumeSession()
        {
            if (url == null)
            {
                throw new InvalidOperationException("EventLogger.Init has not been called");
            }
            sessionRunning = true;
        }

        public void StopSession(string reason)
        {
            sessionRunning = false;
        }

        public void LogEvent(string id, object data, bool immediate)
        {
            lock (pending)
            {
                pending.Add((DateTime.UtcNow, id, data));
            }
        }

        public void SendOnPause(bool enabled, float timeout, float retryDelay)
        {
        }

        // No upload is possible, so events stay queued until they are older than the maximum age.
        public void Send(float timeout, float retryDelay)
        {
            DateTime oldest = DateTime.UtcNow.AddSeconds(-maxAgeSeconds);
            lock (pending)
            {
                pending.RemoveAll(e => e.time < oldest);
            }
        }
    }
}
