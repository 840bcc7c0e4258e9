// Stand-in for Unity's JsonUtility: System.Text.Json over the fields Unity serialises (public or [SerializeField], not properties).
using System;
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine;

public static class JsonUtility
{
    static JsonSerializerOptions Options(bool pretty) => new JsonSerializerOptions
    {
        WriteIndented = pretty,
        IndentSize = 4,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } }
    };

    static readonly JsonSerializerOptions s_Compact = Options(false), s_Pretty = Options(true);

    static void UnityFields(JsonTypeInfo info)
    {
        // Only object kinds are rebuilt from fields, so dictionaries keep System.Text.Json's
        // default handling and are written, unlike Unity, which skips dictionary fields.
        if (info.Kind != JsonTypeInfoKind.Object) return;
        info.Properties.Clear();
        foreach (var f in info.Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
            var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
            Type t = f.FieldType;
            p.Get = o => f.GetValue(o) ?? Empty(t);
            p.Set = (o, v) => f.SetValue(o, v);
            info.Properties.Add(p);
        }
    }

    // Unity writes a null string as "" and a null array or list as [].
    static object Empty(Type t)
    {
        if (t == typeof(string)) return "";
        if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
        return typeof(IList).IsAssignableFrom(t) ? Activator.CreateInstance(t) : null;
    }

    public static string ToJson(object obj) => ToJson(obj, false);
    public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_Pretty : s_Compact);
    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, s_Compact);
}
