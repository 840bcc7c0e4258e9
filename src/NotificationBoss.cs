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
                ClearAndCancelAllNotifications();
                
                GameAnalytics.SetCustomDimension01("notification_disabled");
            }
        }

        yield return null;
    }
    
    public static void RequestPermission()
    {
    }

    public static void ScheduleNotification()
    {
    }

    public static bool IsAllowedToNotify()
    {
        return false;
    }

    public static void ClearAndCancelAllNotifications()
    {
    }
}
