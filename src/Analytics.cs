/*
 * Declares serializable shapes for a single event, a batch of events under one player id, and a
 * submit result. It also holds static state for the install id, data file path, nonce counter,
 * event queue and event lookup. Disable sets a static flag that stops all of it. Events are queued,
 * kept in a file and posted to the collector named by the ANALYTICS_URL environment variable;
 * the events it acknowledges are dropped.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

public class Analytics
{
    /// <summary>
    /// Serializable, so Unity's serializer can write its public fields. The batch carries the
    /// player id once alongside the list of events.
    /// </summary>
    [Serializable]
    private class EventBatch
    {
        public string playerUuid;
        public List<Event> events;
    }

    [Serializable]
    private class Event
    {
        public string playerUuid; // uuid generated per install for uniquely identifying a player
        public string eventUuid; // uuid per event for uniqueness
        public int nonce; // to make sure the signature is unique
        public long timestamp; // UTC Unix timestamp in milliseconds
        public string type;
        public string levelGuid; // nullable
        public string levelName; // nullable
        public int levelPercentage;
    }

    /// <summary>
    /// Wraps the list of result strings so it can be read as one serializable object.
    /// </summary>
    [Serializable]
    private class EventBatchSubmitResult
    {
        public List<String> result;
    }
		
    private static string m_UUID;
    private static string m_DataFilePath;
    
    private static bool       m_Initialized;
    private static bool       m_SuppressEditor;
    private static int        m_EventNextNonce;
    private static bool       m_Sending = false;
    private static bool       m_Disabled = false;
    private static bool       m_LoggingEnabled = false;
    private static List<Event> m_EventQueue;
    private static Dictionary<string, Event> m_EventDictionary;

	/// <summary>
	/// The flag is only ever set to true here and is never cleared, so it lasts for the rest of the
	/// process.
	/// </summary>
	public static void Disable()
    {
        m_Disabled = true;
    }
		
    public static void Initialize(bool suppressEditor = true, bool logging = false)
    {
        if (m_Initialized || m_Disabled) return;

        m_SuppressEditor = suppressEditor;
        m_LoggingEnabled = logging;

        if (!PlayerPrefs.HasKey("AnalyticsUUID"))
        {
            PlayerPrefs.SetString("AnalyticsUUID", Guid.NewGuid().ToString());
        }
        m_UUID = PlayerPrefs.GetString("AnalyticsUUID");
        m_DataFilePath = System.IO.Path.Combine(Application.persistentDataPath, "analytics.json");

        m_EventQueue = new List<Event>();
        if (System.IO.File.Exists(DataFilePath()))
        {
            EventBatch saved = JsonUtility.FromJson<EventBatch>(System.IO.File.ReadAllText(DataFilePath()));
            if (saved != null && saved.events != null) m_EventQueue = saved.events;
        }
        m_EventDictionary = new Dictionary<string, Event>();
        foreach (Event evt in m_EventQueue)
        {
            m_EventDictionary[evt.eventUuid] = evt;
        }
        m_EventNextNonce = PlayerPrefs.GetInt("AnalyticsNonce", 0);
        m_Initialized = true;

        TrySendingEvents();
    }

    private static void SaveEvents()
    {
        EventBatch batch = new EventBatch { playerUuid = m_UUID, events = m_EventQueue };
        System.IO.File.WriteAllText(DataFilePath(), JsonUtility.ToJson(batch));
    }

    /// <summary>
    /// Returns the static path as stored, which is null until something assigns m_DataFilePath.
    /// </summary>
    private static string DataFilePath()
    {
        return m_DataFilePath;
    }
		
    private static void CreateEvent(string type, string levelGuid = null, string levelName = null, int levelPercentage = 0)
    {
        if (m_Disabled || !m_Initialized) return;

        Event evt = new Event
        {
            playerUuid = m_UUID,
            eventUuid = Guid.NewGuid().ToString(),
            nonce = m_EventNextNonce++,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            type = type,
            levelGuid = levelGuid,
            levelName = levelName,
            levelPercentage = levelPercentage
        };
        PlayerPrefs.SetInt("AnalyticsNonce", m_EventNextNonce);

        m_EventQueue.Add(evt);
        m_EventDictionary[evt.eventUuid] = evt;
        SaveEvents();

        TrySendingEvents();
    }

    public static void TrySendingEvents()
    {
        string url = Environment.GetEnvironmentVariable("ANALYTICS_URL");
        if (m_Disabled || m_Sending || (Application.isEditor && m_SuppressEditor) || m_EventQueue == null ||
            m_EventQueue.Count == 0 || string.IsNullOrEmpty(url)) return;

        m_Sending = true;
        EventBatch batch = new EventBatch { playerUuid = m_UUID, events = new List<Event>(m_EventQueue) };
        UnityWebRequest request = new UnityWebRequest(url, "POST");
        request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(batch)));
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        request.SendWebRequest().completed += operation =>
        {
            m_Sending = false;
            if (request.isNetworkError || request.isHttpError)
            {
                if (m_LoggingEnabled) Debug.Log("Analytics: sending failed: " + request.error);
                return;
            }

            EventBatchSubmitResult submitResult = JsonUtility.FromJson<EventBatchSubmitResult>(request.downloadHandler.text);
            foreach (string eventUuid in submitResult.result)
            {
                Event sent;
                if (m_EventDictionary.TryGetValue(eventUuid, out sent))
                {
                    m_EventDictionary.Remove(eventUuid);
                    m_EventQueue.Remove(sent);
                }
            }
            SaveEvents();
            if (m_LoggingEnabled) Debug.Log("Analytics: " + submitResult.result.Count + " events sent");
        };
    }
    
    public static void LevelStartEvent(LevelData level)
    {
        CreateEvent("level_start", level.guid, level.name);
    }

    public static void LevelCompleteEvent(LevelData level, int percentage)
    {
        CreateEvent("level_complete", level.guid, level.name, percentage);
    }

    public static void LevelFailedEvent(LevelData level)
    {
        CreateEvent("level_failed", level.guid, level.name);
    }

    public static void LevelSkipSuggestedEvent(LevelData level)
    {
        CreateEvent("level_skip_suggested", level.guid, level.name);
    }

    public static void LevelSkippedEvent(LevelData level)
    {
        CreateEvent("level_skipped", level.guid, level.name);
    }

    public static void LevelRestartEvent(LevelData level)
    {
        CreateEvent("level_restart", level.guid, level.name);
    }

    public static void ApplicationPauseEvent()
    {
        CreateEvent("app_pause");
    }

    public static void ApplicationResumeEvent()
    {
        CreateEvent("app_resume");
    }

    public static void ApplicationStartEvent()
    {
        CreateEvent("app_start");
    }

    public static void ApplicationQuitEvent()
    {
        CreateEvent("app_quit");
    }
}
