/*
 * Singleton holding application-level operations: badge number, local notifications, URLs and
 * application state. The single instance is created eagerly by the static initializer, and the
 * private constructor blocks other instances. As written, the commands do nothing and the queries
 * return defaults.
 */
namespace Plugins
{
    public class IOSUIApplication
    {
        private static IOSUIApplication instance = new IOSUIApplication();

        private IOSUIApplication()
        {
        }

        public static IOSUIApplication Instance
        {
            get
            {
                return instance;
            }
        }

        public void SetApplicationIconBadgeNumber(int applicationIconBadgeNumber)
        {
        }

        public void CancelAllLocalNotifications()
        {
        }

        public void ScheduleLocalNotification(string userInfoJson, string alertBody, float afterSeconds, int applicationIconBadgeNumber = 0)
        {
        }

        public void PrintLocalNotifications()
        {
        }

        public bool IsApplicationStateInactive()
        {
            return false;
        }

        public bool CanOpenUrl(string url)
        {
            return false;
        }

        public void OpenUrl(string url)
        {
        }

        public void CancelLocalNotification(string userInfoKey, string userInfoValue)
        {
        }

        public string GetActiveLocalNotificationsUserInfoValues(string userInfoKey)
        {
            // Returns the text of an empty JSON array, meaning no active notification values were
            // found.
            return "[]";
        }
    }
}
