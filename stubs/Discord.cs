// Stand-in for the chat app behind the Discord Game SDK, which cannot run here: a client of a running
// app whose activity manager keeps the activity that the app now shows and answers each update on
// the client's next RunCallbacks.
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum LogLevel { Debug }

    public enum CreateFlags { NoRequireDiscord = 1 }

    public enum Result { Ok, Conflict }

    public delegate void SetLogHookHandler(LogLevel level, string message);

    public class Discord
    {
        private readonly Queue<Action> _callbacks = new Queue<Action>();
        private readonly ActivityManager _activityManager;
        private bool _disposed;

        public Discord(long clientId, ulong flags)
        {
            _activityManager = new ActivityManager(_callbacks);
        }

        /// <summary>The stand-in app writes no log, so the hook is never called.</summary>
        public void SetLogHook(LogLevel minLevel, SetLogHookHandler callback) { }

        public ActivityManager GetActivityManager() => _activityManager;

        public void RunCallbacks()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(Discord));
            while (_callbacks.Count > 0) _callbacks.Dequeue()();
        }

        public void Dispose() => _disposed = true;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        private readonly Queue<Action> _callbacks;

        internal ActivityManager(Queue<Action> callbacks) => _callbacks = callbacks;

        /// <summary>The activity that the app now shows.</summary>
        public Activity Shown { get; private set; }

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            Shown = activity;
            _callbacks.Enqueue(() => callback(Result.Ok));
        }
    }

    public struct Activity
    {
        public string State, Details;
        public ActivityTimestamps Timestamps;
        public ActivityAssets Assets;
        public bool Instance;
    }

    public struct ActivityTimestamps
    {
        public long Start, End;
    }

    public struct ActivityAssets
    {
        public string LargeImage, LargeText;
    }
}
