// The host's engine side: starts the scene, turns typed commands into frames, touches and button clicks, and prints the screen.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class GameHost
{
    static bool s_Paused;

    public static string Start(string prefsPath)
    {
        Engine.Reset();
        s_Paused = false;
        prefsPath = Path.GetFullPath(prefsPath);
        PlayerPrefs.Open(prefsPath);
        Application.persistentDataPath = Path.GetDirectoryName(prefsPath);
        GameData.Load();
        SceneBuilder.MakeAssets();
        Engine.RegisterScene(0, SceneBuilder.Build);
        Engine.LoadScene(0);
        Engine.Seconds(1);
        return Show();
    }

    public static string Execute(string line)
    {
        var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return Show();
        if (s_Paused && a[0] != "resume" && a[0] != "show" && a[0] != "quit") return "error: the game is paused (resume first)";
        try
        {
            switch (a[0])
            {
                case "tap":
                    var p = Point(a, 1);
                    Gesture(t => World(p), 0);
                    break;
                case "drag":
                    Vector3 from = Point(a, 1), to = Point(a, 3);
                    Gesture(t => World(Vector3.Lerp(from, to, t)), 12);
                    break;
                case "swipe":
                    var dx = Number(a, 1);
                    Gesture(t => new Vector3(Screen.width / 2f + dx * t, Screen.height / 2f, 0), 12);
                    break;
                case "click":
                    var name = line.Trim().Substring(5).Trim();
                    var error = Click(name);
                    if (error != null) return "error: " + error;
                    Engine.Seconds(1);
                    break;
                case "pause":
                    Engine.Pause(s_Paused = true);
                    break;
                case "resume":
                    if (!s_Paused) return "error: the game is not paused";
                    Engine.Pause(s_Paused = false);
                    Engine.Seconds(1);
                    break;
                case "wait":
                    Engine.Seconds(Number(a, 1));
                    break;
                case "show":
                    break;
                case "quit":
                    Engine.Quit();
                    PlayerPrefs.Save();
                    return "bye";
                default:
                    return "error: unknown command '" + a[0] + "' (tap X Y, drag X1 Y1 X2 Y2, click NAME, swipe DX, wait SECONDS, pause, resume, show, quit)";
            }
        }
        catch (FormatException e)
        {
            return "error: " + e.Message;
        }
        return Show();
    }

    // The paper, then every showing Text and TextMesh as "name: text" and every showing button as "[name]" followed by the
    // Images on its showing children, in creation order.
    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (var paper in Object.FindObjectsOfType<Paper>())
        {
            var b = paper.GetBounds();
            sb.Append("paper: ").Append(paper.GetComponentInChildren<MeshRenderer>().sharedMaterial.name)
                .Append(" x ").Append(F(b.min.x)).Append("..").Append(F(b.max.x)).Append(" y ").Append(F(b.min.y)).Append("..").Append(F(b.max.y)).Append('\n');
        }
        foreach (var c in Object.FindObjectsOfType<Component>())
        {
            var text = c is Text t && Showing(t) ? t.text : c is TextMesh m ? m.text : null;
            if (c is Button b && Showing(b))
            {
                sb.Append('[').Append(c.name).Append(']');
                foreach (Transform child in c.transform)
                    if (child.gameObject.activeInHierarchy && child.GetComponent<Image>() is Image i && Showing(i)) sb.Append(' ').Append(child.name);
                sb.Append('\n');
            }
            else if (!string.IsNullOrEmpty(text))
                sb.Append(c.name).Append(": ").Append(Regex.Replace(text, "<[^>]*>", "").Replace('\n', ' ')).Append('\n');
        }
        return sb.ToString().TrimEnd('\n');
    }

    static string F(float v) => (Math.Round(v, 2) + 0.0).ToString("0.00", CultureInfo.InvariantCulture);

    // A UI element shows when it is enabled and its rect lies at least partly on the screen.
    static bool Showing(Behaviour c)
    {
        if (!c.enabled) return false;
        if (!(c.transform is RectTransform rt)) return true;
        var r = Layout(rt);
        return r.x < Screen.width && r.x + r.width > 0 && r.y < Screen.height && r.y + r.height > 0;
    }

    // The rect in screen pixels as Unity lays it out: a root (the Canvas) covers the screen; a child's anchor box is its
    // parent's rect between anchorMin and anchorMax, its size the box's plus sizeDelta, times localScale, and its pivot
    // sits at anchoredPosition from the box's point at the pivot's fraction.
    static Rect Layout(RectTransform r)
    {
        if (!(r.parent is RectTransform parent)) return new Rect(0, 0, Screen.width, Screen.height);
        var p = Layout(parent);
        Vector2 whole = new Vector2(p.width, p.height), box = Vector3.Scale(whole, r.anchorMax - r.anchorMin);
        Vector2 size = Vector3.Scale(box + r.sizeDelta, r.localScale);
        Vector2 at = new Vector2(p.x, p.y) + (Vector2)Vector3.Scale(whole, r.anchorMin) + (Vector2)Vector3.Scale(box, r.pivot) + r.anchoredPosition
            - (Vector2)Vector3.Scale(size, r.pivot);
        return new Rect(at.x, at.y, size.x, size.y);
    }

    static string Click(string name)
    {
        if (GameObject.Find("inputLocker") != null) return "input is locked";
        foreach (var b in Object.FindObjectsOfType<Button>())
            if (b.name == name && Showing(b))
            {
                if (!b.interactable) return "button '" + name + "' is not interactable";
                b.onClick.Invoke();
                return null;
            }
        return "no active button '" + name + "'";
    }

    // Presses at t = 0, moves to t = 1 over the given frames, holds, releases, then lets a few frames run.
    static void Gesture(Func<float, Vector3> screenAt, int steps)
    {
        for (int i = 0; i <= steps + 2; i++)
        {
            Input.SetPointer(screenAt(steps == 0 ? 0 : Math.Min(1f, (float)i / steps)), true);
            Engine.Frame();
        }
        Input.SetPointer(screenAt(1), false);
        Engine.Frames(10);
    }

    static Vector3 World(Vector3 p)
    {
        var s = Camera.main.WorldToScreenPoint(p);
        s.z = 0;
        return s;
    }

    static Vector3 Point(string[] a, int i) => new Vector3(Number(a, i), Number(a, i + 1), 0);

    static float Number(string[] a, int i)
    {
        float v;
        if (i >= a.Length || !float.TryParse(a[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
            throw new FormatException(i < a.Length ? "'" + a[i] + "' is not a number" : a[0] + " needs more numbers");
        return v;
    }
}
