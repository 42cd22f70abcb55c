// Stand-in for the push notification SDK: it accepts the set-up, the remote-push registration of
// the device and local notifications, and keeps the scheduled local notifications in a list that a
// test may read. It sends nothing and never delivers a notification.
using System;
using System.Collections.Generic;

namespace Neolane
{
    /// <summary>
    /// A local notification as scheduled: its text and when it is due.
    /// </summary>
    public class LocalNotification
    {
        public LocalNotification(string message, DateTime fireDate)
        {
            Message = message;
            FireDate = fireDate;
        }

        public string Message { get; private set; }
        public DateTime FireDate { get; private set; }
    }

    public static class NeolaneSDK
    {
        private static readonly List<LocalNotification> _scheduledLocalNotifications = new List<LocalNotification>();

        public static bool IsInitialised { get; private set; }
        public static string IntegrationKey { get; private set; }

        /// <summary>
        /// True between RegisterForRemotePushes and UnregisterForRemotePushes.
        /// </summary>
        public static bool IsRegisteredForRemotePushes { get; private set; }

        /// <summary>
        /// The device's push token once registered for remote pushes (made up here), else null.
        /// </summary>
        public static string DeviceToken { get; private set; }

        /// <summary>
        /// The user key the device token was last registered with, else null.
        /// </summary>
        public static string RegisteredUserKey { get; private set; }

        public static bool IsApplicationInBackground { get; private set; }

        /// <summary>
        /// The local notifications scheduled so far, in order.
        /// </summary>
        public static IList<LocalNotification> ScheduledLocalNotifications
        {
            get { return _scheduledLocalNotifications.AsReadOnly(); }
        }

        public static void Init(string integrationKey)
        {
            IntegrationKey = integrationKey;
            IsInitialised = true;
        }

        public static void RegisterForRemotePushes()
        {
            IsRegisteredForRemotePushes = true;
            if (DeviceToken == null)
            {
                DeviceToken = Guid.NewGuid().ToString("N");
            }
        }

        public static void UnregisterForRemotePushes()
        {
            IsRegisteredForRemotePushes = false;
            DeviceToken = null;
            RegisteredUserKey = null;
        }

        public static void RegisterDevice(string deviceToken, string userKey)
        {
            RegisteredUserKey = userKey;
        }

        public static void SetApplicationInBackground(bool inBackground)
        {
            IsApplicationInBackground = inBackground;
        }

        public static void ScheduleLocalNotification(string message, DateTime fireDate)
        {
            _scheduledLocalNotifications.Add(new LocalNotification(message, fireDate));
        }

        /// <summary>
        /// Forgets everything, for tests.
        /// </summary>
        public static void Reset()
        {
            _scheduledLocalNotifications.Clear();
            IsInitialised = false;
            IntegrationKey = null;
            IsRegisteredForRemotePushes = false;
            DeviceToken = null;
            RegisteredUserKey = null;
            IsApplicationInBackground = false;
        }
    }
}
