/*
 * Runs the game headless: the constructor starts from Engine.Reset, applies the options, sends
 * log, device and audio lines to one output buffer, registers the scenes, loads the start scene
 * and runs a frame. Execute passes a typed line to Run, which picks a handler by its first word.
 * The input handlers set Input.Touches, queue GUI events and advance Engine.Frame one step at a
 * time, so each touch phase gets its own frame. Output collects between calls and is handed back,
 * with the command's answer last, by the next Execute. QuitRequested, set by the engine, the quit
 * command or an escape, stops multi-frame runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Device;
using UnityEngine;

/// <summary>Does Unity's part for the game: builds the scenes, runs frames at a fixed step and turns typed
/// commands into touches, keys and answers. The tests drive the same class.</summary>
public class GameHost
{
    public readonly HostOptions Options;
    public readonly Phone Phone;
    /// <summary>
    /// Set by the engine's quit event or the quit command; Frames stops early once it is true, and
    /// Program's loop ends on it.
    /// </summary>
    public bool QuitRequested { get; private set; }
    /// <summary>What the last command answered, beside the log lines it caused.</summary>
    public string LastResult { get; private set; }
    /// <summary>
    /// Log, device and audio lines plus each non-empty answer, kept until Execute returns and
    /// clears them.
    /// </summary>
    readonly List<string> output = new List<string>();

    public GameHost(HostOptions options)
    {
        Options = options;
        // Reset comes before everything else, so screen size, data path and event hooks apply to a
        // fresh engine.
        Engine.Reset();
        Screen.width = options.Width;
        Screen.height = options.Height;
        Application.persistentDataPath = options.DataFolder;
        Directory.CreateDirectory(options.DataFolder);
        Debug.Logged += line => output.Add(line);
        Engine.QuitRequested += () => QuitRequested = true;
        WebCamTexture.ImagePath = options.CameraFile;
        // The servers the game names are all under .example; they answer on this machine (--servers HOST:PORT,
        // the servers stand-in), and without it a request to them is refused at once.
        WWW.HostMap["example"] = options.Servers ?? "127.0.0.1:9";
        Phone = new Phone(new DeviceSettings
        {
            Online = options.Online, DataFolder = Path.Combine(options.DataFolder, "device"),
            MicrophoneFile = options.MicrophoneFile, CameraFile = options.CameraFile
        });
        Phone.Said += line => output.Add("[device] " + line);
        // Audio lines also go straight to the console, not only into the buffer.
        AudioSource.Played += (source, clip) => { string line = "[audio] " + source.name + " plays " + clip.name; Console.WriteLine(line); output.Add(line); };
        Scenes.Register();
        // The frame after loading lets the scene start, and what it prints waits in the buffer for
        // the first Execute.
        Application.LoadLevel(options.Scene);
        Engine.Frame();
    }

    /// <summary>Runs one typed command and returns what was printed since the last one returned (the first
    /// command also gets what the start printed) and its answer.</summary>
    public string Execute(string line)
    {
        string result = LastResult = Run(line.Trim());
        // The answer follows the log lines it caused; an empty answer adds nothing.
        if (!string.IsNullOrEmpty(result)) output.Add(result);
        string printed = string.Join("\n", output);
        output.Clear();
        return printed;
    }

    string Run(string line)
    {
        // Empty entries are dropped, so "tap  10 20" still gives three words.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        // Reads word i as a float in the invariant culture; a missing word or a non-number throws
        // out of Execute.
        Func<int, float> f = i => float.Parse(w[i], CultureInfo.InvariantCulture);
        switch (w[0])
        {
            case "tap": Tap(f(1), f(2)); return "";
            case "drag": Drag(f(1), f(2), f(3), f(4)); return "";
            case "pinch": TwoFingers(f(1), f(2), f(3), f(4), 0); return "";
            // The fingers stay 200 px apart and only turn by the given degrees.
            case "rotate": TwoFingers(f(1), f(2), 200, 200, f(3)); return "";
            // Takes the raw rest of the line after "type ", inner spaces kept; a bare "type" sends
            // empty text.
            case "type": return Type(line.Length > 5 ? line.Substring(5) : "");
            case "key":
                // Escape is the only key; the frame after pressing it shows whether the game quit.
                if (w.Length < 2 || w[1] != "escape") return "unknown key";
                Input.PressKey(KeyCode.Escape);
                Engine.Frame();
                return QuitRequested ? "the game quit" : "";
            case "tilt": Input.acceleration = new Vector3(f(1), f(2), f(3)); return Frames(1);
            case "wait": Wait(f(1)); return "";
            // Phone.Answer reports whether a dialog took the answer; two frames then let the game
            // react.
            case "yes": case "no": return Phone.Answer(w[0] == "yes") ? Frames(2) : "no dialog is open";
            case "screen": return DescribeScreen();
            // The rest of the line is the name, so names with spaces work, as in "show Main
            // Camera".
            case "show": return Show(line.Substring(4).Trim());
            case "drawn": return string.Join("\n", Graphics.TakeRecorded());
            case "quit": QuitRequested = true; return "";
            default: return "unknown command: " + w[0] + " (tap, drag, pinch, rotate, type, key escape, tilt, wait, yes, no, screen, show, drawn, quit)";
        }
    }

    string Frames(int n)
    {
        // Returns "" so a command can answer with the frames it ran.
        for (int i = 0; i < n && !QuitRequested; i++) Engine.Frame();
        return "";
    }

    /// <summary>
    /// Rounds up to whole fixed steps and runs at least one: a wait of 2.5 steps runs 3 frames, and
    /// a wait of 0 runs 1.
    /// </summary>
    public void Wait(float seconds) { Frames(Math.Max(1, (int)Math.Ceiling(seconds / Time.FixedStep))); }

    /// <summary>
    /// GUI y runs down from the top and touch y up from the bottom: with height 768, y = 100
    /// becomes 668.
    /// </summary>
    static Vector2 ToScreen(float x, float y) { return new Vector2(x, Screen.height - y); }

    /// <summary>
    /// Replaces all touches with one per point, fingerId by index. The GUI pointer takes the first
    /// point, and only Began and Ended queue a MouseDown or MouseUp. Each call runs one frame.
    /// </summary>
    void Touch(TouchPhase phase, params Vector2[] guiPoints)
    {
        Input.Touches.Clear();
        for (int i = 0; i < guiPoints.Length; i++)
            Input.Touches.Add(new Touch { fingerId = i, phase = phase, position = ToScreen(guiPoints[i].x, guiPoints[i].y), tapCount = 1 });
        Engine.GuiMousePosition = guiPoints[0];
        if (phase == TouchPhase.Began || phase == TouchPhase.Ended)
            Engine.PendingEvents.Enqueue(new Event { type = phase == TouchPhase.Began ? EventType.MouseDown : EventType.MouseUp, mousePosition = guiPoints[0] });
        Engine.Frame();
    }
    void Release()
    {
        Input.Touches.Clear();
        // Puts the GUI pointer off the screen after the fingers lift.
        Engine.GuiMousePosition = new Vector2(-1000, -1000);
        Engine.Frame();
    }

    public void Tap(float x, float y)
    {
        Vector2 p = new Vector2(x, y);
        // A tap takes three frames: down, up, release.
        Touch(TouchPhase.Began, p);
        Touch(TouchPhase.Ended, p);
        Release();
    }

    public void Drag(float x1, float y1, float x2, float y2)
    {
        const int steps = 10;
        Touch(TouchPhase.Began, new Vector2(x1, y1));
        // Ten moved steps end on the end point, so a drag is 13 frames with the release.
        for (int i = 1; i <= steps; i++)
            Touch(TouchPhase.Moved, Vector2.Lerp(new Vector2(x1, y1), new Vector2(x2, y2), (float)i / steps));
        Touch(TouchPhase.Ended, new Vector2(x2, y2));
        Release();
    }

    /// <summary>Two fingers about (x, y): their distance goes from one value to another while they turn by degrees.</summary>
    void TwoFingers(float x, float y, float from, float to, float degrees)
    {
        const int steps = 10;
        Func<int, Vector2[]> at = i =>
        {
            // At step i, t = i/10, d is half the finger distance and a is the angle so far. The
            // angle is negated because these points are in GUI space; after ToScreen a positive
            // angle turns the pair counterclockwise. A pinch from 100 to 300 starts with the
            // fingers 100 px apart on a level line and ends 300 px apart.
            float t = (float)i / steps, d = Mathf.Lerp(from, to, t) / 2, a = -degrees * t * Mathf.Deg2Rad;
            Vector2 o = new Vector2(Mathf.Cos(a) * d, Mathf.Sin(a) * d);
            return new[] { new Vector2(x, y) - o, new Vector2(x, y) + o };
        };
        Touch(TouchPhase.Began, at(0));
        for (int i = 1; i <= steps; i++) Touch(TouchPhase.Moved, at(i));
        Touch(TouchPhase.Ended, at(steps));
        Release();
    }

    string Type(string text)
    {
        TouchScreenKeyboard k = TouchScreenKeyboard.Current;
        // Typing needs an open, active keyboard.
        if (k == null || !k.active) return "no keyboard is open";
        // One key a frame after the text it opened with, as a user types, so the game sees each one before Done.
        foreach (char c in text) { k.text += c; Engine.Frame(); }
        // Submitting the whole text, then two frames, lets the game act on the finished entry.
        k.Submit(k.text);
        Frames(2);
        return "";
    }

    /// <summary>Each call the last frame drew: kind, rect (GUI pixels, origin top-left), text, texture.</summary>
    public string DescribeScreen() { return string.Join("\n", GUI.LastFrame.Select(d => d.ToString())); }
    /// <summary>
    /// The same list DescribeScreen prints, for tests to inspect.
    /// </summary>
    public List<GUIDraw> Drawn { get { return GUI.LastFrame; } }

    public static GameObject FindAny(string name)
    {
        // Scans every engine object for an exact name when GameObject.Find returns null.
        return GameObject.Find(name) ?? Engine.AllObjects().FirstOrDefault(g => g.name == name);
    }

    public string Show(string name)
    {
        GameObject g = FindAny(name);
        if (g == null) return "no object named " + name;
        var sb = new StringBuilder();
        Transform t = g.transform;
        sb.AppendFormat("{0}: {1}, position {2}, rotation {3}, scale {4}", g.name, g.activeInHierarchy ? "active" : "inactive", t.position, t.eulerAngles, t.localScale);
        sb.Append("\ncomponents: " + string.Join(", ", g.GetComponents<Component>().Select(c => c.GetType().Name)));
        if (t.childCount > 0) sb.Append("\nchildren: " + string.Join(", ", t.Cast<Transform>().Select(c => c.name)));
        Renderer r = g.GetComponent<Renderer>();
        // One entry per material, "-" where a material has no texture.
        if (r != null) sb.Append("\ntextures: " + string.Join(", ", r.sharedMaterials.Select(m => m.mainTexture == null ? "-" : m.mainTexture.name)));
        // Added only when the first material has a texture.
        if (r != null && r.sharedMaterial != null && r.sharedMaterial.mainTexture != null) sb.Append("\nmain texture: " + DescribeMainTexture(r.sharedMaterial));
        Animation a = g.GetComponent<Animation>();
        if (a != null)
            sb.Append("\nplaying: " + string.Join(", ", a.Cast<AnimationState>().Where(s => s.enabled && s.weight > 0).Select(s => string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00} w={2:0.0000}", s.name, s.time, s.weight))));
        return sb.ToString();
    }

    /// <summary>The first material's texture (its name, or its kind when it has none), its size, scale and offset.</summary>
    static string DescribeMainTexture(Material m)
    {
        Texture tex = m.mainTexture;
        Vector2 s = m.mainTextureScale, o = m.mainTextureOffset;
        // A texture with an empty name is shown by its type name.
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}x{2} scale ({3:0.00}, {4:0.00}) offset ({5:0.00}, {6:0.00})",
            tex.name == "" ? tex.GetType().Name : tex.name, tex.width, tex.height, s.x, s.y, o.x, o.y);
    }
}

/// <summary>The host's settings, from the command line.</summary>
public class HostOptions
{
    public int Width = 1024, Height = 768;
    /// <summary>
    /// Defaults to a "story-host" folder under the user's local application data.
    /// </summary>
    public string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "story-host");
    public bool Online;
    public string Scene = "HomeScreen";
    public string MicrophoneFile, CameraFile;
    /// <summary>Where the game's .example servers answer (HOST:PORT), or null: refused.</summary>
    public string Servers;

    /// <summary>
    /// Options with a value read the next argument, so one given last throws
    /// IndexOutOfRangeException. A repeated option overwrites the earlier one, and paths are made
    /// absolute at parse time.
    /// </summary>
    public static HostOptions Parse(string[] args)
    {
        var o = new HostOptions();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--width": o.Width = int.Parse(args[++i]); break;
                case "--height": o.Height = int.Parse(args[++i]); break;
                case "--data": o.DataFolder = Path.GetFullPath(args[++i]); break;
                case "--online": o.Online = true; break;
                case "--scene": o.Scene = args[++i]; break;
                case "--microphone": o.MicrophoneFile = Path.GetFullPath(args[++i]); break;
                case "--camera": o.CameraFile = Path.GetFullPath(args[++i]); break;
                case "--servers": o.Servers = args[++i]; break;
                // Any unknown argument stops the start, with the usage in the message.
                default: throw new ArgumentException("unknown option " + args[i] + " (--width N --height N --data DIR --online --scene NAME --microphone WAV --camera IMAGE --servers HOST:PORT)");
            }
        }
        return o;
    }
}
