// Stand-in for Unity's PlayerPrefs: typed keys in memory, loaded from and saved to a JSON file the host names.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine;

public static class PlayerPrefs
{
    static Dictionary<string, object> s_Values = new Dictionary<string, object>();
    static string s_Path;

    /// <summary>
    /// Unity has no Open; here it empties memory, then loads the named JSON file if it exists.
    /// </summary>
    public static void Open(string path)
    {
        s_Values.Clear();
        s_Path = path;
        if (!File.Exists(path)) return;
        using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
            foreach (var p in doc.RootElement.EnumerateObject())
            {
                var v = p.Value.GetProperty("value");
                var t = p.Value.GetProperty("type").GetString();
                s_Values[p.Name] = t == "int" ? (object)v.GetInt32() : t == "float" ? v.GetSingle() : (object)v.GetString();
            }
    }

    /// <summary>
    /// Unity also writes prefs when the application quits; this stub writes only here, and only
    /// after Open.
    /// </summary>
    public static void Save()
    {
        if (s_Path == null) return;
        var root = new JsonObject();
        foreach (var kv in s_Values)
            root[kv.Key] = kv.Value is int i ? new JsonObject { ["type"] = "int", ["value"] = i }
                : kv.Value is float f ? new JsonObject { ["type"] = "float", ["value"] = f }
                : new JsonObject { ["type"] = "string", ["value"] = (string)kv.Value };
        File.WriteAllText(s_Path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    internal static void ResetMemory() { s_Values.Clear(); s_Path = null; }

    // A key holds one type: asking for another gives the default.
    static T Get<T>(string key, T defaultValue) => s_Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
    public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
    public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
    public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
    public static void SetInt(string key, int value) => s_Values[key] = value;
    public static void SetFloat(string key, float value) => s_Values[key] = value;
    public static void SetString(string key, string value) => s_Values[key] = value;
    public static bool HasKey(string key) => s_Values.ContainsKey(key);
    public static void DeleteAll() => s_Values.Clear();
}
