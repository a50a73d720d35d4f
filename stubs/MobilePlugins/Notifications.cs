// Stand-in for the local notification plug-in (a device feature): notifications are recorded as
// scheduled, not delivered.
using System;
using System.Collections.Generic;

namespace Assets.SimpleAndroidNotifications
{
    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Message;
        public bool Sound;
        public bool Vibrate;
        public bool Light;
        public string LargeIcon;
        public string SmallIcon;
        public UnityEngine.Color SmallIconColor;
    }

    public static class NotificationManager
    {
        internal static List<NotificationParams> scheduled = new List<NotificationParams>();

        public static int SendCustom(NotificationParams notificationParams)
        {
            scheduled.Add(notificationParams);
            return notificationParams.Id;
        }

        public static void Cancel(int id) { scheduled.RemoveAll(n => n.Id == id); }
    }
}
