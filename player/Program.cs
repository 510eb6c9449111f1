// The host: does Unity's part and no more. Builds the startup scene, runs the frame loop of the engine
// stand-in, and takes typed commands (standard input or --commands FILE) in place of mouse, keyboard and inspector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Reads typed commands one line at a time and turns each into engine steps, simulated input, or
/// reflection on scene components. Every input command advances frames afterwards, so the scripts
/// see the input before the next command runs.
/// </summary>
public static class Program
{
    /// <summary>
    /// One simulated frame is 1/30 s. "wait" converts seconds to frames with this value, and
    /// real-time frames sleep for it (about 33 ms).
    /// </summary>
    const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        string server = null, user = "", pass = "", commands = null;
        // The loop below only looks at flags that have a following word, so --walk is checked
        // separately and works anywhere on the line.
        StartScene.Walk = args.Contains("--walk");
        // Stopping one word before the end means a value flag given as the last word is ignored
        // rather than reading past the array.
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--server") server = args[++i];
            else if (args[i] == "--user") user = args[++i];
            else if (args[i] == "--password") pass = args[++i];
            else if (args[i] == "--commands") commands = args[++i];
            else if (args[i] == "--builder") StartScene.Builder = args[++i];
        }
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_RESOURCES")))   // the project's Resources folder, as Unity serves it
            Environment.SetEnvironmentVariable("UNITY_RESOURCES", System.IO.Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "Assets", "Resources"));
        // The scene is built before the first command is read, so commands can resolve scene
        // objects from the start.
        Start(server, user, pass);
        TextReader input = commands != null ? new StreamReader(commands) : Console.In;
        string line;
        while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // A false return (the quit command) ends the loop. A failing command only prints a
            // message, and later lines still run.
            try { if (!Run(line)) break; }
            catch (Exception e) { Exception x = e.InnerException ?? e; Console.WriteLine("command failed: " + x.Message + " " + (x.StackTrace ?? "").Split('\n')[0].Trim()); }
        }
        Environment.Exit(0);   // Unity ends the process, whatever threads the scripts started
        return 0;
    }

    // Starts the program: the server details go where a launcher scene leaves them (InterScene), which
    // ARDIServer.Start reads; then the startup scene is built.
    public static void Start(string server, string user = "", string pass = "")
    {
        // Any scene load the scripts request rebuilds this startup scene, whatever name they ask
        // for.
        EngineHost.SceneLoader = name => StartScene.Build();
        if (server != null)
        {
            InterScene IS = InterScene.Get();
            // The last colon separates the port: "host:8080" gives URL "host" and port 8080.
            // Without a colon, or with one only at index 0, the whole string is the URL and the
            // port is 80.
            int colon = server.LastIndexOf(':');
            IS.ServerURL = colon > 0 ? server.Substring(0, colon) : server;
            IS.Port = colon > 0 ? int.Parse(server.Substring(colon + 1)) : 80;
            IS.Username = user;
            IS.Password = pass;
        }
        StartScene.Build();
    }

    public static void Frames(int n, bool realTime = false)
    {
        for (int i = 0; i < n && !EngineHost.QuitRequested; i++)
        {
            EngineHost.Step(FrameTime);
            // Real-time frames sleep a full frame length; otherwise only 2 ms pass between steps.
            Thread.Sleep(realTime ? (int)(FrameTime * 1000) : 2);
        }
    }

    public static bool Run(string line)
    {
        string[] w = Split(line);
        switch (w[0])
        {
            case "frames": Frames(int.Parse(w[1])); break;
            // The time is rounded up to whole frames: 0.5 s gives 15 frames and 1.01 s gives
            // ceil(30.3) = 31.
            case "wait": Frames((int)Math.Ceiling(float.Parse(w[1]) / FrameTime), true); break;
            case "key":   // key NAME [FRAMES]: held for that many frames
                // With a frame count the key stays down across those frames. Without one it is
                // tapped.
                if (w.Length > 2) { InputHost.KeyDown(w[1]); Frames(int.Parse(w[2])); InputHost.KeyUp(w[1]); } else InputHost.TapKey(w[1]);
                Frames(2); break;
            case "click":   // the pointer gets there first (a frame), as a hand on the mouse does: no drag on the press
                InputHost.SetMouseGUIPosition(float.Parse(w[1]), float.Parse(w[2])); Frames(1);
                InputHost.ClickGUI(float.Parse(w[1]), float.Parse(w[2]));
                Frames(2); break;
            case "drag":   // drag X1 Y1 X2 Y2 [BUTTON]: pressed at the first point, moved to the second in ten frames, released
                {
                    float x1 = float.Parse(w[1]), y1 = float.Parse(w[2]), x2 = float.Parse(w[3]), y2 = float.Parse(w[4]);
                    int button = w.Length > 5 ? int.Parse(w[5]) : 0;
                    InputHost.SetMouseGUIPosition(x1, y1); Frames(1);
                    InputHost.MouseDown(button); Frames(1);
                    // The pointer moves in ten equal steps. For a drag from (0,0) to (100,50),
                    // step 3 puts it at (30,15).
                    for (int i = 1; i <= 10; i++) { InputHost.SetMouseGUIPosition(x1 + (x2 - x1) * i / 10f, y1 + (y2 - y1) * i / 10f); Frames(1); }
                    InputHost.MouseUp(button); Frames(2); break;
                }
            case "wheel": InputHost.Scroll(float.Parse(w[1])); Frames(2); break;   // wheel N: N notches, > 0 away from the user
            case "ui":
                {
                    GameObject go = Resolve(w[1]);
                    // Sends a click straight to the named object's pointer-click handlers (such as
                    // InspectorClick), with no screen position or raycast.
                    ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                    Frames(1); break;
                }
            case "type":
                // Everything after the target word is rejoined with single spaces as the typed
                // text.
                if (w[1] == "gui") { InputHost.TypeText(string.Join(" ", w.Skip(2))); Frames(2); }   // the focused IMGUI text field
                else { Resolve(w[1]).GetComponent<InputField>().HostType(string.Join(" ", w.Skip(2)), true); Frames(1); }
                break;
            case "call": Console.WriteLine("= " + Call(Component(w[1], w[2]), w[3], w.Skip(4).ToArray())); Frames(1); break;
            case "add":   // as the inspector adds it: Unity's defaults in its serialized fields
                EngineHost.Deserializing = true;
                // The try/finally clears the flag even when AddComponent throws, so later
                // components are not created as if deserialized.
                try { Resolve(w[1]).AddComponent(StartScene.Find(w[2])); } finally { EngineHost.Deserializing = false; }
                break;
            case "set":
                {
                    // Only the first dot separates the component from the member, as in
                    // "Camera.fieldOfView". The value is the rest of the line.
                    int dot = w[2].IndexOf('.');
                    SetMember(Component(w[1], w[2].Substring(0, dot)), w[2].Substring(dot + 1), string.Join(" ", w.Skip(3)));
                    break;
                }
            case "show": Show(Resolve(w[1])); break;
            case "tree": foreach (GameObject g in Roots()) Tree(g.transform, ""); break;
            case "screen": Screen(); break;
            case "vr": Vr(w); Frames(2); break;
            // Returning false stops Main's read loop, and the process then exits.
            case "quit": return false;
            default: Console.WriteLine("unknown command: " + w[0]); break;
        }
        return true;
    }

    // The VR devices: `vr on` (headset present: SteamVR objects), `vr connect I left|right`, `vr button I NAME down|up`
    // (Grip, ApplicationMenu, Axis0 = touchpad press...), `vr axis I NAME X Y` (Axis0 touchpad, Axis1 trigger), `vr pose I X Y Z`,
    // `vr area W L` (the calibrated play area, metres).
    static void Vr(string[] w)
    {
        // The device index comes from the third word when it parses as an unsigned integer, else
        // 0. For "area" that word is the width, and i goes unused.
        uint i = w.Length > 2 && uint.TryParse(w[2], out uint n) ? n : 0;
        // Button names are matched without regard to case after the "k_EButton_" prefix: "grip"
        // gives k_EButton_Grip.
        Valve.VR.EVRButtonId B(string n) => (Valve.VR.EVRButtonId)Enum.Parse(typeof(Valve.VR.EVRButtonId), "k_EButton_" + n, true);
        switch (w[1])
        {
            // The headset flag, XR and the SteamVR rig objects are all set before controllers
            // connect.
            case "on": SteamVR.HostSetHmdPresent(true); UnityEngine.XR.XRSettings.enabled = true; StartScene.BuildVRRig(); break;
            case "connect": SteamVR_Controller.HostConnect(i, w[3] == "left" ? Valve.VR.ETrackedControllerRole.LeftHand : Valve.VR.ETrackedControllerRole.RightHand); break;
            case "button": SteamVR_Controller.HostSetButton(i, B(w[3]), w[4] == "down"); break;
            case "axis": SteamVR_Controller.HostSetAxis(i, B(w[3]), new Vector2(float.Parse(w[4]), float.Parse(w[5]))); break;
            case "pose": SteamVR_Controller.HostSetPose(i, new Vector3(float.Parse(w[3]), float.Parse(w[4]), float.Parse(w[5])), Quaternion.identity); break;
            case "area": SteamVR_PlayArea.HostSetCalibratedArea(float.Parse(w[2]), float.Parse(w[3])); break;
            default: Console.WriteLine("unknown vr command: " + w[1]); break;
        }
    }

    static string[] Split(string line)
    {
        // words; "quoted words" stay together
        List<string> r = new List<string>();
        int i = 0;
        while (i < line.Length)
        {
            if (line[i] == ' ') { i++; continue; }
            // A quote runs to the next quote or, if none follows, to the end of the line. For
            // example, set "A B/C" T.f x becomes the words set, A B/C, T.f, x.
            if (line[i] == '"') { int e = line.IndexOf('"', i + 1); if (e < 0) e = line.Length; r.Add(line.Substring(i + 1, e - i - 1)); i = e + 1; }
            else { int e = line.IndexOf(' ', i); if (e < 0) e = line.Length; r.Add(line.Substring(i, e - i)); i = e; }
        }
        return r.ToArray();
    }

    static IEnumerable<GameObject> Roots()
    {
        // Inactive roots are included, which is why Resolve can reach hidden objects.
        return GameObject.AllSceneObjects().Where(g => g != null && g.transform.parent == null);
    }

    // "A/B/C": a root named A (active or not), then its descendants by name.
    public static GameObject Resolve(string path)
    {
        string[] parts = path.Trim('/').Split('/');
        // Several roots may share a name. Each is tried in turn, and the first whose whole path
        // exists wins.
        foreach (GameObject r in Roots().Where(g => g.name == parts[0]))
        {
            Transform t = r.transform;
            for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
            if (t != null) return t.gameObject;
        }
        throw new Exception("no object " + path);
    }

    static Component Component(string path, string type)
    {
        // An unknown type name and a missing component give different messages.
        Component c = Resolve(path).GetComponent(StartScene.Find(type) ?? throw new Exception("no type " + type));
        if (c == null) throw new Exception(path + " has no " + type);
        return c;
    }

    static object Convert(string s, Type t)
    {
        if (t == typeof(string)) return s;
        if (s == "null" && !t.IsValueType) return null;
        if (t.IsEnum) return Enum.Parse(t, s, true);
        // Commas inside parentheses do not split: "(1,2),(3,4)" as a Vector2 list gives two items.
        // An empty string gives an empty collection.
        if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))   // a list: a,b,c (commas inside brackets stay)
        {
            Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
            // The regex skips a comma when a ')' follows before any '('.
            object[] items = s == "" ? new object[0] : Regex.Split(s, @",(?![^(]*\))").Select(x => Convert(x.Trim(), e)).ToArray();
            Array a = Array.CreateInstance(e, items.Length);
            Array.Copy(items, a, items.Length);
            // A List is built from the typed array through its collection constructor.
            return t.IsArray ? a : Activator.CreateInstance(t, new object[] { a });
        }
        if (t == typeof(Vector3) || t == typeof(Vector2))
        {
            float[] f = s.Trim('(', ')').Split(',').Select(x => float.Parse(x)).ToArray();
            // A Vector3 given two numbers gets z = 0.
            return t == typeof(Vector3) ? (object)new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0) : new Vector2(f[0], f[1]);
        }
        // A GameObject is resolved by path; any other engine object is taken as that type's
        // component on the object at the path.
        if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return t == typeof(GameObject) ? Resolve(s) : (object)Resolve(s).GetComponent(t);
        if (t == typeof(LayerMask)) return (LayerMask)int.Parse(s);   // a layer mask as its bits
        return System.Convert.ChangeType(s, t, System.Globalization.CultureInfo.InvariantCulture);
    }

    static object Call(Component c, string name, string[] args)
    {
        // The first method with this name that can take the given number of words is used; the
        // parameters left over must be optional.
        MethodInfo m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(x => x.Name == name && x.GetParameters().Length >= args.Length && x.GetParameters().Skip(args.Length).All(p => p.IsOptional))
            ?? throw new Exception(c.GetType().Name + " has no method " + name + " taking " + args.Length + " arguments");
        ParameterInfo[] ps = m.GetParameters();
        // Each word is converted to its parameter's type. Parameters without a word take their
        // declared default.
        object[] a = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        object r = m.Invoke(m.IsStatic ? null : c, a);
        // A returned IEnumerator is started as a coroutine on the component, so it runs over the
        // frames that follow.
        if (r is IEnumerator e && c is MonoBehaviour mb) { mb.StartCoroutine(e); return "coroutine started"; }
        return r;
    }

    static void SetMember(Component c, string name, string value)
    {
        const BindingFlags F = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        FieldInfo f = c.GetType().GetField(name, F);
        // A field wins over a property of the same name. Private and static members are found too.
        if (f != null) { f.SetValue(c, Convert(value, f.FieldType)); return; }
        PropertyInfo p = c.GetType().GetProperty(name, F) ?? throw new Exception(c.GetType().Name + " has no member " + name);
        p.SetValue(c, Convert(value, p.PropertyType));
    }

    static string Text(object v)
    {
        // A destroyed engine object compares equal to null while the reference is not null, so
        // both cases print "null".
        if (v == null || (v is UnityEngine.Object o && o == null)) return "null";
        if (v is UnityEngine.Object uo) return uo.name + " (" + uo.GetType().Name + ")";
        // Strings over 80 characters are cut and end with "...".
        if (v is string s) return "\"" + (s.Length > 80 ? s.Substring(0, 80) + "..." : s) + "\"";
        // Collections print only their type name and count.
        if (v is ICollection col) return v.GetType().Name + "[" + col.Count + "]";
        return v.ToString();
    }

    public static void Show(GameObject g)
    {
        Transform t = g.transform;
        Console.WriteLine(g.name + (g.activeInHierarchy ? "" : " (inactive)") + " pos " + t.position + " rot " + t.eulerAngles + " scale " + t.localScale);
        if (Camera.main != null)
        {
            Vector3 sp = Camera.main.WorldToScreenPoint(t.position);
            // Only points in front of the camera (z > 0) are printed. Y is flipped to count from
            // the top: with a screen 600 high, sp.y = 100 prints 500.
            if (sp.z > 0) Console.WriteLine("  on screen at " + sp.x.ToString("0") + " " + (UnityEngine.Screen.height - sp.y).ToString("0"));
        }
        foreach (Component c in g.GetComponents<Component>())
        {
            if (c == null) continue;
            // Colliders are checked separately because the code treats them apart from Behaviour.
            Console.WriteLine("  " + c.GetType().Name + ((c is Behaviour b && !b.enabled) || (c is Collider cl && !cl.enabled) ? " (disabled)" : ""));
            if (c is Transform) continue;
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                Console.WriteLine("    " + f.Name + " = " + Text(f.GetValue(c)));
            if (c is Renderer r && r.sharedMaterial != null) Console.WriteLine("    material colour = " + r.sharedMaterial.color);
            if (c is Text tx) Console.WriteLine("    text = " + Text(tx.text));
            if (c is TextMesh tm) Console.WriteLine("    text = " + Text(tm.text));
            if (c is RawImage ri && ri.texture != null) Console.WriteLine("    texture size = " + ri.texture.width + " x " + ri.texture.height);
        }
    }

    static void Tree(Transform t, string indent)
    {
        string comps = string.Join(",", t.GetComponents<Component>().Where(c => c != null && !(c is Transform)).Select(c => c.GetType().Name));
        // Uses the object's own active flag, so a child under an inactive parent still shows as
        // active here, unlike Show.
        Console.WriteLine(indent + t.name + (t.gameObject.activeSelf ? "" : " (inactive)") + (comps == "" ? "" : " [" + comps + "]"));
        foreach (Transform c in t) Tree(c, indent + "  ");
    }

    static void Screen()
    {
        // icon buttons have no text: their style, texture and tooltip name them
        foreach (GUIRecord r in InputHost.LastFrameGUI)
            Console.WriteLine("  " + r + (r.style != null && r.style != r.kind.ToLower() ? " style " + r.style : "")
                + (string.IsNullOrEmpty(r.image) ? "" : " image " + r.image) + (string.IsNullOrEmpty(r.tooltip) ? "" : " tooltip \"" + r.tooltip + "\""));
        // Adds the uGUI texts that are active and non-empty, each with its full path from the
        // root.
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
            if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)) Console.WriteLine("  text \"" + t.text + "\" at " + Path(t.transform));
    }

    /// <summary>
    /// Builds the path from the root down, in the same form Resolve accepts.
    /// </summary>
    static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }
}
