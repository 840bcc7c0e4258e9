// Stand-in for Unity's iOS local notifications: a device that asks the player once (NOTIFICATIONS=denied refuses), keeps the answer
// in a file in the game's data folder, and prints what is scheduled.
using System;
using System.Collections.Generic;
using System.IO;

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

    static string PermissionFile => Path.Combine(Application.persistentDataPath, "notifications.txt");

    public static NotificationType enabledNotificationTypes =>
        File.Exists(PermissionFile) ? Enum.Parse<NotificationType>(File.ReadAllText(PermissionFile)) : NotificationType.None;

    // Like a phone, the player is asked once; later requests keep the first answer.
    public static void RegisterForNotifications(NotificationType notificationTypes, bool registerForRemote = false)
    {
        if (File.Exists(PermissionFile)) return;
        bool refused = Environment.GetEnvironmentVariable("NOTIFICATIONS") == "denied";
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(PermissionFile, (refused ? NotificationType.None : notificationTypes).ToString());
        Debug.Log(refused ? "iOS: notifications refused" : "iOS: notifications granted: " + notificationTypes);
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

    internal static void ResetDevice() => s_Scheduled.Clear();
}
