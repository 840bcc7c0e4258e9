/*
 * Declares serializable shapes for a single event, a batch of events under one player id, and a
 * submit result. It also holds static state for the install id, data file path, nonce counter,
 * event queue and event lookup. Disable sets a static flag. Every other public entry point, from
 * Initialize to the level and application events, has an empty body, so call order has no effect.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using Object = System.Object;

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
    private static Int32      m_EventNextNonce;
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
    {}

    /// <summary>
    /// Returns the static path as stored, which is null until something assigns m_DataFilePath.
    /// </summary>
    private static string DataFilePath()
    {
        return m_DataFilePath;
    }
		
    private static void CreateEvent(string type, string levelGuid = null, string levelName = null, int levelPercentage = 0)
    {}

    public static void TrySendingEvents()
    {}
    
    public static void LevelStartEvent(LevelData level)
    {}

    public static void LevelCompleteEvent(LevelData level, int percentage)
    {}

    public static void LevelFailedEvent(LevelData level)
    {}

    public static void LevelSkipSuggestedEvent(LevelData level)
    {}

    public static void LevelSkippedEvent(LevelData level)
    {}

    public static void LevelRestartEvent(LevelData level)
    {}

    public static void ApplicationPauseEvent()
    {}

    public static void ApplicationResumeEvent()
    {}

    public static void ApplicationStartEvent()
    {}

    public static void ApplicationQuitEvent()
    {}
}
