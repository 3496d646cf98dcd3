// The start: registers the scene builders, loads the first scene and runs frames while it reads
// typed commands (see README.md).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Loads the scene named by the first argument, or Intro when there is none, then runs one
    /// command per input line until input ends or the engine reports a quit; the builders are
    /// registered first because loading looks the scene up by name among them.
    /// </summary>
    public static int Main(string[] args)
    {
        Scenes.RegisterAll();
        Engine.LoadSceneNow(args.Length > 0 ? args[0] : "Intro");
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // A failing command, such as one missing a word (index out of range) or holding a word
            // that does not parse, is printed with the [player] prefix and the loop goes on to the
            // next line.
            try { Command(line); }
            catch (Exception e) { Console.WriteLine("[player] " + e.Message); }
        }
        return 0;
    }

    /// <summary>
    /// Invariant culture, so "0.5" reads as one half whatever the machine's locale.
    /// </summary>
    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Case-insensitive, so "space" and "Space" both give KeyCode.Space; an unknown name throws and
    /// Main prints the error.
    /// </summary>
    static KeyCode Key(string s) { return (KeyCode)Enum.Parse(typeof(KeyCode), s, true); }

    /// <summary>Runs one typed command: wait, tap, down, up, axis, mouse, show or call.</summary>
    public static void Command(string line)
    {
        // Everything from '#' on is a comment, so a line holding only a comment splits into no
        // words and does nothing.
        int hash = line.IndexOf('#');
        if (hash >= 0) line = line.Substring(0, hash);
        var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "wait": Engine.Run(Number(words[1])); break;
            // The key is down for exactly one frame and released after it.
            case "tap":
                Engine.SetKey(Key(words[1]), true);
                Engine.Frame();
                Engine.SetKey(Key(words[1]), false);
                break;
            case "down": Engine.SetKey(Key(words[1]), true); break;
            case "up": Engine.SetKey(Key(words[1]), false); break;
            case "axis": Engine.SetAxis(words[1], Number(words[2])); break;
            case "mouse": Engine.SetMouse(new Vector3(Number(words[1]), Number(words[2]), 0)); break;
            // With no filter the empty string is used, which every path contains, so every object
            // is listed; the words after show are rejoined with single spaces.
            case "show": Console.Write(ShowScreen(words.Length > 1 ? string.Join(" ", words.Skip(1)) : "")); break;
            case "call": Call(words[1], words[2], words.Skip(3).ToArray()); break;
            default: Console.WriteLine("[player] unknown command: " + words[0]); break;
        }
    }

    static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

    /// <summary>The text screen: the scene, each active object whose path holds the filter with what
    /// it draws, and the selected UI object.</summary>
    public static string ShowScreen(string filter)
    {
        var sb = new StringBuilder();
        sb.AppendLine("[screen] " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        foreach (var root in Engine.RootObjects)
            foreach (var t in root.GetComponentsInChildren<Transform>())
            {
                string path = Path(t);
                // A plain substring test, so a filter of "Menu" keeps "MainMenu" and everything
                // below it.
                if (!path.Contains(filter)) continue;
                var p = t.position;
                // Position to at most two decimals with a point, e.g. (1.5, -2).
                sb.Append(path).Append(string.Format(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##})", p.x, p.y));
                foreach (var c in t.GetComponents<Component>()) sb.Append(Draws(c));
                sb.AppendLine();
            }
        var es = UnityEngine.EventSystems.EventSystem.current;
        if (es != null && es.currentSelectedGameObject != null) sb.AppendLine("selected: " + Path(es.currentSelectedGameObject.transform));
        return sb.ToString();
    }

    static string Alpha(UnityEngine.UI.Graphic g)
    {
        // The shown alpha multiplies the colour's alpha by the canvas renderer's, e.g. 0.8 and 0.5
        // give "0.4".
        return (g.color.a * g.canvasRenderer.GetAlpha()).ToString("0.##", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The first matching case gives the component's single fragment; any other component type adds
    /// nothing.
    /// </summary>
    static string Draws(Component c)
    {
        switch (c)
        {
            case UnityEngine.UI.Text text: return " text=\"" + text.text + "\" alpha=" + Alpha(text);
            case UnityEngine.UI.Image img:
                return " image=" + (img.sprite != null ? img.sprite.name : "none") + " fill=" + img.fillAmount.ToString("0.##", CultureInfo.InvariantCulture) + " alpha=" + Alpha(img);
            case UnityEngine.UI.RawImage raw: return " raw=" + (raw.texture != null ? raw.texture.width + "x" + raw.texture.height : "none");
            case SpriteRenderer sr:
                return " sprite=" + (sr.sprite != null ? sr.sprite.name : "none") + " alpha=" + sr.color.a.ToString("0.##", CultureInfo.InvariantCulture) + Material(sr.sharedMaterial);
            case MeshRenderer mr: return Material(mr.sharedMaterial);
            case UnityEngine.UI.Slider s: return " slider=" + s.value.ToString("0.##", CultureInfo.InvariantCulture);
            case UnityEngine.UI.Toggle tg: return " toggle=" + tg.isOn;
            // A scroll rect without content skips this case and falls to the default, adding
            // nothing.
            case UnityEngine.UI.ScrollRect sv when sv.content != null: return " view pivot=" + sv.content.pivot + " zoom=" + sv.content.localScale.x.ToString("0.##", CultureInfo.InvariantCulture);
            case UnityEngine.UI.Dropdown dd:
                // The caption is the chosen option's text, or empty with no options; while
                // expanded the highlighted option is appended.
                return " dropdown=" + (dd.options.Count > 0 ? dd.options[dd.value].text : "") + (dd.expanded ? " open at " + dd.options[dd.highlighted].text : "");
            default: return "";
        }
    }

    static string Material(Material m)
    {
        // A null material, or one with no values, adds nothing; otherwise each value appears as
        // key=value.
        if (m == null || m.values.Count == 0) return "";
        return " material{" + string.Join(", ", m.values.Select(kv => kv.Key + "=" + kv.Value)) + "}";
    }

    /// <summary>Runs a method that no code or button calls, as Unity's editor would.</summary>
    static void Call(string objectName, string method, string[] args)
    {
        // Walks the roots in order and stops at the first object and component with an instance
        // method, public or not, of this name and exactly as many parameters as given words; only
        // that method runs.
        foreach (var root in Engine.RootObjects)
            foreach (var t in root.GetComponentsInChildren<Transform>())
            {
                // An object matches by its own name or by the end of its path, so "Menu/Exit"
                // picks out one of several objects named Exit.
                if (t.name != objectName && !Path(t).EndsWith(objectName)) continue;
                foreach (var c in t.GetComponents<MonoBehaviour>())
                {
                    var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                    if (m == null) continue;
                    var ps = m.GetParameters();
                    // Each word is converted to its parameter's type with invariant culture, e.g.
                    // "2.5" for a float; a word that cannot convert throws and Main reports it.
                    var values = args.Select((a, i) => Convert.ChangeType(a, ps[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
                    var result = m.Invoke(c, values);
                    // A method returning an IEnumerator is a coroutine, so the returned routine is
                    // started on that component rather than discarded.
                    if (result is System.Collections.IEnumerator routine) c.StartCoroutine(routine);
                    return;
                }
            }
        Console.WriteLine("[player] no " + objectName + "." + method);
    }
}
