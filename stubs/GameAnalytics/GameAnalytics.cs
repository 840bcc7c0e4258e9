// Stand-in for the GameAnalytics SDK: events kept in Events and printed once initialized (dropped before); remote config from the key=value file named by GA_COMMAND_CENTER.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static readonly List<string> Events = new List<string>();
        public static event Action OnCommandCenterUpdatedEvent;
        static bool s_Initialized, s_Dropped;

        /// <summary>
        /// Raises OnCommandCenterUpdatedEvent on a later post whether or not any config exists; the
        /// SDK raises it once remote configs arrive from its servers.
        /// </summary>
        public static void Initialize()
        {
            s_Initialized = true;
            Debug.Log("GA: initialized");
            Engine.Post(() => OnCommandCenterUpdatedEvent?.Invoke());
        }

        public static void NewDesignEvent(string eventName) { Add("design " + eventName); }
        public static void NewDesignEvent(string eventName, float value) { Add(FormattableString.Invariant($"design {eventName} {value}")); }

        public static void NewResourceEvent(Enum flow, string currency, float amount, string itemType, string itemId)
        {
            Add(FormattableString.Invariant($"resource {flow} {currency} {amount} {itemType} {itemId}"));
        }

        public static void NewProgressionEvent(Enum status, string p1) { Add("progression " + status + " " + p1); }
        public static void NewProgressionEvent(Enum status, string p1, string p2) { Add("progression " + status + " " + p1 + " " + p2); }
        public static void NewProgressionEvent(Enum status, string p1, string p2, int score) { Add("progression " + status + " " + p1 + " " + p2 + " " + score); }

        public static void SetCustomDimension01(string dimension) { Add("dimension01 " + dimension); }

        public static string GetCommandCenterValueAsString(string key)
        {
            string path = Environment.GetEnvironmentVariable("GA_COMMAND_CENTER");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            foreach (string line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                if (i > 0 && line.Substring(0, i).Trim() == key) return line.Substring(i + 1).Trim();
            }
            return null;
        }

        static void Add(string e)
        {
            if (!s_Initialized)
            {
                if (!s_Dropped) Debug.Log("GA: not initialized, events dropped");
                s_Dropped = true;
                return;
            }
            Events.Add(e);
            Debug.Log("GA: " + e);
        }

        internal static void Reset()
        {
            s_Initialized = s_Dropped = false;
            Events.Clear();
        }
    }
}
