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

        /// <summary>
        /// The device's push token once registered for remote pushes (made up here), else null.
        /// </summary>
        public static string DeviceToken { get; private set; }

        public static IList<LocalNotification> ScheduledLocalNotifications
        {
            get { return _scheduledLocalNotifications.AsReadOnly(); }
        }

        public static void Init(string integrationKey)
        {
        }

        public static void RegisterForRemotePushes()
        {
            DeviceToken = DeviceToken ?? Guid.NewGuid().ToString("N");
        }

        public static void UnregisterForRemotePushes()
        {
            DeviceToken = null;
        }

        public static void RegisterDevice(string deviceToken, string userKey)
        {
        }

        public static void SetApplicationInBackground(bool inBackground)
        {
        }

        public static void ScheduleLocalNotification(string message, DateTime fireDate)
        {
            _scheduledLocalNotifications.Add(new LocalNotification(message, fireDate));
        }
    }
}
