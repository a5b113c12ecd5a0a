// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications): scheduled notifications are recorded and logged, never shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Message
    }

    public static class NotificationManager
    {
        private static readonly List<NotificationParams> m_scheduled = new List<NotificationParams>();
        private static int m_nextId;

        /// <summary>
        /// The notifications scheduled and not cancelled, in scheduling order.
        /// </summary>
        public static List<NotificationParams> Scheduled
        {
            get { return new List<NotificationParams>(m_scheduled); }
        }

        /// <summary>
        /// The notification is only recorded and logged; the real plugin hands it to Android to
        /// show after the delay.
        /// </summary>
        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            NotificationParams notification = new NotificationParams
            {
                Id = ++m_nextId,
                Delay = delay,
                Title = title,
                Message = message,
                Ticker = message,
                SmallIcon = smallIcon,
                SmallIconColor = smallIconColor,
                LargeIcon = "app_icon"
            };
            m_scheduled.Add(notification);
            Debug.Log("NotificationManager: id=" + notification.Id + " in " + delay + ": " + title + " / " + message);
            return notification.Id;
        }

        public static void CancelAll()
        {
            m_scheduled.Clear();
            Debug.Log("NotificationManager: all notifications cancelled");
        }
    }
}
