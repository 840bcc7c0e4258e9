/*
 * Manages one daily reminder through iOS local notifications. Init creates a single persistent
 * GameObject with this component. Its Awake starts a coroutine: when notifications are allowed, it
 * replaces pending ones with a reminder a day out; otherwise it asks permission and checks again
 * after 10 seconds. The outcome is reported as a GameAnalytics custom dimension.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.iOS;
using UnityEngine.SceneManagement;
using GameAnalyticsSDK;

public class NotificationBoss : MonoBehaviour
{
    private static GameObject m_NotificationBoss = null;
    private static bool m_IsInitialized = false;

    private static bool m_IsDebug = false;
    
    private static List<string> m_TextOptions = new List<string>()
    {
        "Are you cheating on me with another game? 😉",
        "Your paper won't fold itself... 😉",
    };
    
    public static void Init()
    {
        // Repeated calls do nothing, so Init creates at most one Notification Boss object.
        if (m_IsInitialized) return;
        
        if (m_NotificationBoss == null)
        {
            m_NotificationBoss = new GameObject();
            m_NotificationBoss.name = "Notification Boss";
            DontDestroyOnLoad(m_NotificationBoss);
            m_NotificationBoss.AddComponent<NotificationBoss>();
        }

        m_IsInitialized = true;
    }

    void Awake ()
    {
        StartCoroutine(AwakeRoutine());
    }

    IEnumerator AwakeRoutine ()
    {
        if (IsAllowedToNotify())
        {
            GameAnalytics.SetCustomDimension01("notification_enabled");
            
            // Clearing before scheduling means each launch leaves one pending reminder from this
            // code rather than stacking them.
            ClearAndCancelAllNotifications();
            ScheduleNotification();
        }
        else
        {
            RequestPermission();

            yield return new WaitForSeconds(10);
            
            if (IsAllowedToNotify())
            {
                GameAnalytics.SetCustomDimension01("notification_enabled");
                
                ClearAndCancelAllNotifications();
                ScheduleNotification();
            }
            else
            {
                // If notifications are still not allowed after the wait, pending ones are cleared
                // and the disabled state is reported.
                ClearAndCancelAllNotifications();
                
                GameAnalytics.SetCustomDimension01("notification_disabled");
            }
        }

        yield return null;
    }
    
    public static void RequestPermission()
    {
        NotificationServices.RegisterForNotifications(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound);
    }

    public static void ScheduleNotification()
    {
        LocalNotification notification = new LocalNotification();
        notification.fireDate = System.DateTime.Now.AddDays(1);
        // The integer Random.Range excludes its upper bound, so each message has an equal chance
        // of being picked.
        notification.alertBody = m_TextOptions[Random.Range(0, m_TextOptions.Count)];
        NotificationServices.ScheduleLocalNotification(notification);
    }

    public static bool IsAllowedToNotify()
    {
        // Any enabled type, whether alert, badge or sound, counts as allowed.
        return NotificationServices.enabledNotificationTypes != NotificationType.None;
    }

    public static void ClearAndCancelAllNotifications()
    {
        NotificationServices.ClearLocalNotifications();
        NotificationServices.CancelAllLocalNotifications();
    }
}
