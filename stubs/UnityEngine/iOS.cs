// Stand-in for Unity's iOS local notifications: a device that grants every request and prints what is scheduled.
using System;
using System.Collections.Generic;

namespace UnityEngine.iOS;

[Flags]
public enum NotificationType { None = 0, Badge = 1, Sound = 2, Alert = 4 }

public class LocalNotification
{
    public DateTime fireDate { get; set; }
    public string alertBody { get; set; }
}

public static class NotificationServices
{
    static List<LocalNotification> s_Scheduled = new List<LocalNotification>();

    public static NotificationType enabledNotificationTypes { get; private set; }

    public static void RegisterForNotifications(NotificationType notificationTypes, bool registerForRemote = false)
    {
        enabledNotificationTypes = notificationTypes;
        Debug.Log("iOS: notifications granted: " + notificationTypes);
    }

    public static void ScheduleLocalNotification(LocalNotification notification)
    {
        s_Scheduled.Add(notification);
        Debug.Log("iOS: notification scheduled for " + notification.fireDate.ToString("yyyy-MM-dd HH:mm:ss") + ": " + notification.alertBody);
    }

    // A scheduled notification whose time has passed counts as delivered until cleared.
    public static LocalNotification[] scheduledLocalNotifications => s_Scheduled.FindAll(n => n.fireDate > DateTime.Now).ToArray();
    public static void ClearLocalNotifications() => s_Scheduled.RemoveAll(n => n.fireDate <= DateTime.Now);
    public static void CancelAllLocalNotifications() => s_Scheduled.RemoveAll(n => n.fireDate > DateTime.Now);

    internal static void ResetDevice()
    {
        s_Scheduled.Clear();
        enabledNotificationTypes = NotificationType.None;
    }
}
