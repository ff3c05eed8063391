/*
 * Bridges native application lifecycle, URL-open and local-notification callbacks to managed
 * events. The constructor stores a static instance and records its own thread as the main thread.
 * It also registers the four lifecycle and URL callbacks. The notification-related callbacks are
 * registered only when SubscribeToLocalNotifications is called. Settings and notification
 * callbacks post their events through beginInvokeOnMainThread. The background, active and
 * terminate callbacks instead raise their events synchronously on the calling thread. The URL
 * callback requires the main thread and returns its result to native code. The class also answers
 * simple queries: the launch notification payload, the source application, and safe-area insets.
 */
using System;
using System.Threading;
using AOT;
using Plugins.Utils;

namespace Plugins
{
    public class IOSMyAppController : IDisposable
    {
        /// <summary>
        /// Static so that the static MonoPInvokeCallback methods can reach the object. Each new
        /// controller replaces it.
        /// </summary>
        private static IOSMyAppController instance;
        private readonly Action<Action> beginInvokeOnMainThread;
        /// <summary>
        /// The id of the thread that ran the constructor. OnApplicationOpenURLCallback treats this
        /// thread as the main thread.
        /// </summary>
        private readonly int mainThreadId;

        public delegate void UserNotificationSettingsCallback();

        public delegate void ApplicationDidReceiveLocalNotificationCallbackNative(IntPtr userInfoJson);

        public delegate void ApplicationDidEnterBackgroundCallback();

        public delegate void ApplicationDidBecomeActiveCallback();

        public delegate void ApplicationWillTerminateCallback();

        public delegate bool ApplicationOpenUrlCallback(IntPtr sourceApplication);

        public event Action UserNotificationSettingsChanged = delegate { };

        public event Action<string> ApplicationDidReceiveLocalNotification = delegate { };

        public event Action ApplicationDidEnterBackground = delegate { };

        public event Action ApplicationDidBecomeActive = delegate { };

        public event Action ApplicationWillTerminate = delegate { };

        public event Action ApplicationOpenedFromDA = delegate { };

        public IOSMyAppController(Action<Action> beginInvokeOnMainThread)
        {
            instance = this;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            this.beginInvokeOnMainThread = beginInvokeOnMainThread;
            IOSSetApplicationDidEnterBackgroundCallback(OnApplicationDidEnterBackground);
            IOSSetApplicationDidBecomeActiveCallback(OnApplicationDidBecomeActive);
            IOSSetApplicationWillTerminateCallback(OnApplicationWillTerminate);
            IOSSetApplicationOpenURLCallback(OnApplicationOpenURLCallback);
        }

        /// <summary>
        /// Replaces the settings, lifecycle and opened-from handlers with empty delegates. Later
        /// native callbacks then reach no earlier subscriber but still invoke safely.
        /// </summary>
        public void Dispose()
        {
            UserNotificationSettingsChanged = delegate { };
            ApplicationDidEnterBackground = delegate { };
            ApplicationDidBecomeActive = delegate { };
            ApplicationWillTerminate = delegate { };
            ApplicationOpenedFromDA = delegate { };

            Log("IOSMyAppController.Dispose done");
        }

        private static void IOSSetUserNotificationSettingsCallback(UserNotificationSettingsCallback cb)
        {
        }

        [MonoPInvokeCallback(typeof(UserNotificationSettingsCallback))]
        private static void OnUserNotificationSettingsChanged()
        {
            instance.beginInvokeOnMainThread.Invoke(() =>
            {
                instance.UserNotificationSettingsChanged.Invoke();
            });
        }

        private static void IOSSetApplicationDidReceiveLocalNotificationCallback(
            ApplicationDidReceiveLocalNotificationCallbackNative cb
        )
        {
        }

        [MonoPInvokeCallback(typeof(ApplicationDidReceiveLocalNotificationCallbackNative))]
        private static void OnApplicationDidReceiveLocalNotification(IntPtr userInfoJson)
        {
            // A null pointer becomes a null string. The check runs before conversion, so
            // StringUtils is never called with a null pointer here.
            var userInfoJsonStr = userInfoJson != IntPtr.Zero ? StringUtils.GetStringFromNativeUtf8(userInfoJson) : null;
            instance.beginInvokeOnMainThread.Invoke(() =>
            {
                instance.ApplicationDidReceiveLocalNotification.Invoke(userInfoJsonStr);
            });
        }

        private static void IOSSetApplicationDidEnterBackgroundCallback(ApplicationDidEnterBackgroundCallback cb)
        {
        }

        [MonoPInvokeCallback(typeof(ApplicationDidEnterBackgroundCallback))]
        private static void OnApplicationDidEnterBackground()
        {
            Log("IOSMyAppController.OnApplicationDidEnterBackground begin");
            // Handlers run synchronously inside the native callback, not through
            // beginInvokeOnMainThread, so they finish before control returns to native code.
            instance.ApplicationDidEnterBackground.Invoke();
            Log("IOSMyAppController.OnApplicationDidEnterBackground end");
        }

        private static void IOSSetApplicationDidBecomeActiveCallback(ApplicationDidBecomeActiveCallback cb)
        {
        }

        [MonoPInvokeCallback(typeof(ApplicationDidBecomeActiveCallback))]
        private static void OnApplicationDidBecomeActive()
        {
            Log("IOSMyAppController.OnApplicationDidBecomeActive begin");
            instance.ApplicationDidBecomeActive.Invoke();
            Log("IOSMyAppController.OnApplicationDidBecomeActive end");
        }

        private static void IOSSetApplicationWillTerminateCallback(ApplicationWillTerminateCallback cb)
        {
        }

        [MonoPInvokeCallback(typeof(ApplicationWillTerminateCallback))]
        private static void OnApplicationWillTerminate()
        {
            Log("IOSMyAppController.OnApplicationWillTerminate begin");
            instance.ApplicationWillTerminate.Invoke();
            Log("IOSMyAppController.OnApplicationWillTerminate end");
        }

        private static IntPtr IOSGetLaunchLocalNotificationUserInfo()
        {
            return IntPtr.Zero;
        }

        private static void IOSSetApplicationOpenURLCallback(ApplicationOpenUrlCallback cb)
        {
        }

        [MonoPInvokeCallback(typeof(ApplicationOpenUrlCallback))]
        private static bool OnApplicationOpenURLCallback(IntPtr sourceApplication)
        {
            // Throws when the native call arrives on any thread other than the one that
            // constructed the controller.
            if (Thread.CurrentThread.ManagedThreadId != instance.mainThreadId)
            {
                throw new Exception("OnApplicationOpenURLCallback current thread is not main");
            }

            var sourceApplicationStr = sourceApplication != IntPtr.Zero
                ? StringUtils.GetStringFromNativeUtf8(sourceApplication)
                : null;
            // A match with a fixed bundle identifier raises ApplicationOpenedFromDA and reports
            // the URL as handled. Any other source, including null, returns false.
            if ("com.torralio.deadahead".Equals(sourceApplicationStr))
            {
                instance.ApplicationOpenedFromDA.Invoke();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Must be called to receive UserNotificationSettingsChanged and
        /// ApplicationDidReceiveLocalNotification, because the constructor does not register these
        /// two callbacks.
        /// </summary>
        public void SubscribeToLocalNotifications()
        {
            IOSSetUserNotificationSettingsCallback(OnUserNotificationSettingsChanged);
            IOSSetApplicationDidReceiveLocalNotificationCallback(OnApplicationDidReceiveLocalNotification);
        }

        public string GetLaunchLocalNotificationUserInfo()
        {
            return StringUtils.GetStringFromNativeUtf8(IOSGetLaunchLocalNotificationUserInfo());
        }

        private static IntPtr IOSGetSourceApplication()
        {
            return IntPtr.Zero;
        }

        public string GetOpenUrlSourceApplication()
        {
            return StringUtils.GetStringFromNativeUtf8(IOSGetSourceApplication());
        }

        private static int IOSGetSafeAreaInset(int sideIndex)
        {
            return 0;
        }

        /// <summary>
        /// The enum's numeric value is the side index passed to native code; for example, Bottom
        /// becomes 3. Renumbering Edge therefore changes which side is queried.
        /// </summary>
        public int GetSafeAreaInset(Edge edge)
        {
            return IOSGetSafeAreaInset((int)edge);
        }

        public enum Edge
        {
            Left = 0,
            Top = 1,
            Right = 2,
            Bottom = 3,
        }

        private static void Log(string message)
        {
            IOSLogger.Log(message);
        }
    }
}
