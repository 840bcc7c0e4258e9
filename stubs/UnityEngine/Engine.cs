// Stand-in for Unity's player loop and runtime: Engine (host-facing), coroutines, Time, Input, Screen, Application, SystemInfo, Debug, SceneManager.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Inv { public MonoBehaviour b; public string name; public double due; }
        const int AWAKE = 0, ONENABLE = 1, START = 2, UPDATE = 3, ONDISABLE = 4, PAUSE = 5, QUIT = 6;
        /// <summary>
        /// Only these seven messages are ever sent, so LateUpdate, FixedUpdate and OnDestroy are
        /// never called here, unlike Unity, which calls them during the frame and on destruction.
        /// </summary>
        static readonly string[] s_Names = { "Awake", "OnEnable", "Start", "Update", "OnDisable", "OnApplicationPause", "OnApplicationQuit" };
        const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static List<GameObject> s_Objects = new List<GameObject>();
        internal static List<Component> s_Components = new List<Component>();
        internal static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>(), s_Deferred = new List<MonoBehaviour>();
        internal static List<Inv> s_Invokes = new List<Inv>();
        static List<Coroutine> s_Coroutines = new List<Coroutine>();
        static List<Object> s_Pending = new List<Object>();
        static Dictionary<int, Action> s_Scenes = new Dictionary<int, Action>();
        static ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<Type, MethodInfo[]> s_Msgs = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<(Type, string), MethodInfo> s_ByName = new Dictionary<(Type, string), MethodInfo>();
        internal static bool s_Defer;
        internal static double s_Time;
        internal static int s_Frame, s_PendingScene = -1;

        public static void RegisterScene(int buildIndex, Action build) => s_Scenes[buildIndex] = build;

        // Unloads every scene object not kept, builds the scene with Awake put off, then wakes its active behaviours in creation order.
        public static void LoadScene(int buildIndex)
        {
            var build = s_Scenes[buildIndex];
            s_PendingScene = -1;
            foreach (var g in s_Objects.ToArray())
                if (!g.m_Destroyed && g.m_Transform.m_Parent == null && !g.m_Asset && !g.m_Keep) DestroyNow(g);
            Compact();
            s_Defer = true;
            try { build(); } finally { s_Defer = false; }
            var list = s_Deferred.ToArray();
            s_Deferred.Clear();
            foreach (var mb in list)
                if (!mb.m_Destroyed && !mb.m_GameObject.m_Asset && mb.m_GameObject.activeInHierarchy) Wake(mb);
        }

        public static void Frame()
        {
            s_Frame++;
            s_Time += 1.0 / 60.0;
            Input.Step();
            for (int n = s_Posted.Count; n > 0 && s_Posted.TryDequeue(out var a); n--)
                try { a(); } catch (Exception e) { LogException(e); }
            var bs = s_Behaviours.ToArray();
            foreach (var mb in bs)
                if (!mb.m_Started && Runnable(mb))
                {
                    mb.m_Started = true;
                    if (Call(mb, START) is IEnumerator e) StartCo(mb, e);
                }
            foreach (var mb in bs) if (mb.m_Started && Runnable(mb)) Call(mb, UPDATE);
            var due = s_Invokes.FindAll(i => i.due <= s_Time + 1e-6);
            s_Invokes.RemoveAll(due.Contains);
            due.Sort((p, q) => p.due.CompareTo(q.due));
            foreach (var i in due)
                if (!i.b.m_Destroyed && !CallByName(i.b, i.name, null)) Debug.LogError("Trying to Invoke method: " + i.b.GetType().Name + "." + i.name + " couldn't be called.");
            foreach (var co in s_Coroutines.ToArray())
                if (co.done || co.frame == s_Frame) continue;
                else if (co.b.m_Destroyed || !co.b.m_GameObject.activeInHierarchy) co.done = true;
                else if (s_Time + 1e-6 >= co.wakeAt && (co.waitFor == null || co.waitFor.done)) Step(co);
            while (s_Pending.Count > 0)
            {
                var list = s_Pending.ToArray();
                s_Pending.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            Compact();
            if (s_PendingScene >= 0) LoadScene(s_PendingScene);
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
        public static void Seconds(float s) => Frames((int)Math.Ceiling(s * 60.0 - 1e-3));
        public static void Post(Action a) => s_Posted.Enqueue(a);
        public static void Pause(bool paused) { foreach (var mb in s_Behaviours.ToArray()) if (Live(mb)) Call(mb, PAUSE, paused); }
        public static void Quit() { foreach (var mb in s_Behaviours.ToArray()) if (Live(mb)) Call(mb, QUIT); }

        public static void Asset(GameObject go)
        {
            go.m_Asset = true;
            foreach (var c in go.m_Transform.m_Children) Asset(c.m_GameObject);
        }

        public static void Reset()
        {
            s_Objects.ForEach(g => g.m_Destroyed = true);
            s_Components.ForEach(c => c.m_Destroyed = true);
            s_Objects.Clear(); s_Components.Clear(); s_Behaviours.Clear(); s_Deferred.Clear();
            s_Invokes.Clear(); s_Coroutines.Clear(); s_Pending.Clear(); s_Scenes.Clear();
            s_Posted = new ConcurrentQueue<Action>();
            s_Defer = false; s_Time = 0; s_Frame = 0; s_PendingScene = -1;
            Input.Clear();
            EventSystem.current = null;
            PlayerPrefs.ResetMemory();
            Shader.ResetGlobals();
            iOS.NotificationServices.ResetDevice();
            GameAnalyticsSDK.GameAnalytics.Reset();
            global::IronSource.Agent = new global::IronSource();
        }

        static bool Live(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_Awake && !mb.m_GameObject.m_Asset;
        static bool Runnable(MonoBehaviour mb) => Live(mb) && mb.m_Enabled && !mb.m_Dying && !mb.m_GameObject.m_Dying && mb.m_GameObject.activeInHierarchy;

        // Unity messages, looked up once per type (private ones and base classes' too).
        static object Call(MonoBehaviour mb, int msg, object arg = null)
        {
            var t = mb.GetType();
            if (!s_Msgs.TryGetValue(t, out var ms))
            {
                s_Msgs[t] = ms = new MethodInfo[s_Names.Length];
                for (int i = 0; i < ms.Length; i++)
                    for (var bt = t; ms[i] == null && bt != typeof(MonoBehaviour); bt = bt.BaseType)
                        ms[i] = bt.GetMethod(s_Names[i], ALL, null, i == PAUSE ? new[] { typeof(bool) } : Type.EmptyTypes, null);
            }
            return Call(mb, ms[msg], msg == PAUSE ? new[] { arg } : null);
        }

        static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m?.Invoke(mb, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
            return null;
        }

        internal static bool CallByName(MonoBehaviour mb, string name, object value)
        {
            var key = (mb.GetType(), name);
            if (!s_ByName.TryGetValue(key, out var m))
                for (var t = key.Item1; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    s_ByName[key] = m = Array.Find(t.GetMethods(ALL), c => c.Name == name && c.GetParameters().Length <= 1);
            if (m != null) Call(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            return m != null;
        }

        static void LogException(Exception e) => Debug.LogError(e.GetType().Name + ": " + e.Message + " | " + (e.StackTrace ?? "").Trim().Split('\n')[0].Trim());

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_Awake) { mb.m_Awake = true; Call(mb, AWAKE); }
            if (mb.m_Enabled && !mb.m_OnEnabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) { mb.m_OnEnabled = true; Call(mb, ONENABLE); }
        }

        internal static void Sleep(MonoBehaviour mb)
        {
            if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Call(mb, ONDISABLE); }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (s_Defer || go.m_Asset) return;
            var list = new List<MonoBehaviour>();
            Gather(go, list);
            foreach (var mb in list)
                if (mb.m_Destroyed) continue;
                else if (!nowActive) { Sleep(mb); StopCos(mb); }
                else if (mb.m_GameObject.activeInHierarchy) Wake(mb);
        }

        static void Gather(GameObject g, List<MonoBehaviour> list)
        {
            foreach (var c in g.m_Components) if (c is MonoBehaviour mb) list.Add(mb);
            foreach (var t in g.m_Transform.m_Children) if (t.m_GameObject.m_Active) Gather(t.m_GameObject, list);
        }

        internal static void MarkDestroy(Object o)
        {
            s_Pending.Add(o);
            if (o is Component c) c.m_Dying = true;
            else if (o is GameObject g) MarkDying(g);
        }

        static void MarkDying(GameObject g)
        {
            g.m_Dying = true;
            foreach (var t in g.m_Transform.m_Children) MarkDying(t.m_GameObject);
        }

        static void DestroyNow(Object o)
        {
            if (o.m_Destroyed || o is Transform) return;
            if (o is GameObject g) { g.m_Transform.m_Parent?.m_Children.Remove(g.m_Transform); Kill(g); return; }
            if (o is MonoBehaviour mb) Sleep(mb);
            (o as Component)?.m_GameObject.m_Components.Remove((Component)o);
            o.m_Destroyed = true;
        }

        static void Kill(GameObject g)
        {
            foreach (var c in g.m_Components.ToArray()) if (c is MonoBehaviour mb && !mb.m_Destroyed) Sleep(mb);
            g.m_Components.ForEach(c => c.m_Destroyed = true);
            g.m_Destroyed = true;
            foreach (var t in g.m_Transform.m_Children.ToArray()) Kill(t.m_GameObject);
        }

        static void Compact()
        {
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Components.RemoveAll(c => c.m_Destroyed);
            s_Behaviours.RemoveAll(c => c.m_Destroyed);
            s_Invokes.RemoveAll(i => i.b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.done || c.b.m_Destroyed);
        }

        internal static Coroutine StartCo(MonoBehaviour mb, IEnumerator routine)
        {
            if (!mb.m_GameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because '" + mb.name + "' is inactive!"); return null; }
            var co = new Coroutine { b = mb };
            co.stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCos(MonoBehaviour mb) => s_Coroutines.ForEach(c => c.done |= c.b == (object)mb);

        // Runs to the next yield: null or WaitForEndOfFrame wait a frame, WaitForSeconds game time, a Coroutine its end; an IEnumerator runs nested.
        static void Step(Coroutine co)
        {
            co.frame = s_Frame; co.wakeAt = 0; co.waitFor = null;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); break; }
                if (!more) { co.stack.Pop(); continue; }
                if (top.Current is IEnumerator inner) { co.stack.Push(inner); continue; }
                if (top.Current is WaitForSeconds w) co.wakeAt = s_Time + w.m_Seconds;
                // A WaitForEndOfFrame resumes on the next Frame here, unlike Unity, which resumes
                // it at the end of the same frame.
                co.waitFor = top.Current as Coroutine;
                return;
            }
            co.done = true;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour b;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double wakeAt;
        internal Coroutine waitFor;
        internal bool done;
        internal int frame;
        internal Coroutine() { }
    }

    public static class Time
    {
        /// <summary>
        /// Game time advances by exactly 1/60 second per Engine.Frame call, and deltaTime is fixed
        /// at that step, unlike Unity, where both follow the real time between frames.
        /// </summary>
        public static float time => (float)Engine.s_Time;
        public static float deltaTime => 1f / 60f;
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }

    public static class Input
    {
        static Vector3 s_NextPos, s_Pos;
        static bool s_NextHeld, s_Held, s_Down, s_Up;
        static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition => s_Pos;
        /// <summary>
        /// Only button 0 is ever reported, so any other button reads as not pressed, unlike Unity,
        /// which also tracks the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_Held;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_Down;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_Up;
        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
        public static void SetPointer(Vector3 screenPosition, bool held) { s_NextPos = screenPosition; s_NextHeld = held; }
        public static void SetKey(KeyCode key, bool held) { if (held) s_Keys.Add(key); else s_Keys.Remove(key); }

        internal static void Step()
        {
            s_Down = s_NextHeld && !s_Held;
            s_Up = !s_NextHeld && s_Held;
            s_Held = s_NextHeld;
            s_Pos = s_NextPos;
        }

        internal static void Clear()
        {
            s_NextPos = s_Pos = Vector3.zero;
            s_NextHeld = s_Held = s_Down = s_Up = false;
            s_Keys.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        /// <summary>
        /// Always the whole screen, unlike Unity, which reports the area left clear of notches and
        /// rounded corners on the device.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>
        /// Fixed at false even when platform is set to an editor value, unlike Unity, where it is
        /// true when running inside the editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// Stored but never read, since Frame always steps 1/60 second, unlike Unity, which uses it
        /// to pace the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "standin-data");
        /// <summary>
        /// Does nothing, unlike Unity, where a player shuts down.
        /// </summary>
        public static void Quit() { }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Taken from the DEVICE_MODEL environment variable or a fixed text, unlike Unity, which
        /// reports the real device model.
        /// </summary>
        public static string deviceModel => Environment.GetEnvironmentVariable("DEVICE_MODEL") ?? "Stand-in Phone";
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.s_PendingScene = sceneBuildIndex;
        /// <summary>
        /// Ignores the name and queues build index 0, unlike Unity, which loads the scene with that
        /// name.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.s_PendingScene = 0;
    }
}
