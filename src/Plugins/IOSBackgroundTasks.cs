/*
 * Maps native background task ids to managed expiry callbacks. BeginBackgroundTask registers the
 * static OnBackgroundTaskExpiring with native code and stores the caller's callback under the
 * returned id. On expiry the static handler looks the callback up through the static instance and
 * invokes it. EndBackgroundTask drops the mapping before ending the native task. All dictionary
 * access happens under a lock on the dictionary itself.
 */
using System.Collections.Generic;
using AOT;

namespace Plugins
{
    public class IOSBackgroundTasks
    {
        private static IOSBackgroundTasks instance;
        private Dictionary<uint, BackgroundTaskExpiringCallback> backgroundTaskExpirationCallbacks = new Dictionary<uint, BackgroundTaskExpiringCallback>();

        public delegate void BackgroundTaskExpiringCallback(uint taskId);

        public IOSBackgroundTasks()
        {
            instance = this;
        }

        private static uint IOSBeginBackgroundTask(BackgroundTaskExpiringCallback cb)
        {
            return 0u;
        }

        public uint BeginBackgroundTask(BackgroundTaskExpiringCallback cb)
        {
            Log("IOSBackgroundTasks.BeginBackgroundTask begin");
            uint taskId = IOSBeginBackgroundTask(OnBackgroundTaskExpiring);
            lock (backgroundTaskExpirationCallbacks)
            {
                // A repeated task id overwrites the earlier callback. For example, two begins that
                // both return 0 leave only the second callback registered.
                backgroundTaskExpirationCallbacks[taskId] = cb;
            }

            Log("IOSBackgroundTasks.BeginBackgroundTask return taskId " + taskId);
            return taskId;
        }

        private static void IOSEndBackgroundTask(uint taskId)
        {
        }

        public void EndBackgroundTask(uint taskId)
        {
            Log("IOSBackgroundTasks.EndBackgroundTask begin task Id " + taskId);
            lock (backgroundTaskExpirationCallbacks)
            {
                // The mapping is removed before the native task ends, so an expiry arriving
                // afterwards logs "not found" instead of invoking the callback.
                backgroundTaskExpirationCallbacks.Remove(taskId);
            }
            IOSEndBackgroundTask(taskId);
            Log("IOSBackgroundTasks.EndBackgroundTask end");
        }

        private static void Log(string message)
        {
            IOSLogger.Log(message);
        }

        [MonoPInvokeCallback(typeof(BackgroundTaskExpiringCallback))]
        private static void OnBackgroundTaskExpiring(uint taskId)
        {
            Log("IOSBackgroundTasks.OnBackgroundTaskExpiring begin");
            BackgroundTaskExpiringCallback backCB;
            lock (instance.backgroundTaskExpirationCallbacks)
            {
                instance.backgroundTaskExpirationCallbacks.TryGetValue(taskId, out backCB);
            }

            // The callback runs after the lock is released and on whatever thread native code
            // used. It is not posted to a main thread.
            if (backCB != null)
            {
                backCB.Invoke(taskId);
            }
            else
            {
                Log($"background task with id {taskId} not found");
            }

            Log("IOSBackgroundTasks.OnBackgroundTaskExpiring end");
        }
    }
}
