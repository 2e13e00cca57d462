/*
 * Reads one text command at a time, finds its target among the objects a player could see, acts on
 * that target the way a player's input would, and then advances the runtime so the effect settles
 * before the result is reported. Find walks VisibleObjects depth-first. That walk drops any
 * subtree whose root fails Visible, and Find then keeps only paths whose last name matches and
 * which pass InOrder. Show and Print use the same Visible test to write an indented tree with each
 * object's text, sprite, color, toggle, slider and button state. Parse errors and missing
 * arguments come back as an error line instead of escaping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The player's commands: each acts on what a person would see, then runs one frame.
/// </summary>
public class Commands
{
    /// <summary>Runs one command line and returns what it prints.</summary>
    public string Execute(string line)
    {
        // Splitting into at most two parts keeps everything after the first space as one argument,
        // so "slide Volume 0.5" yields the command slide and the argument "Volume 0.5".
        string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return "";
        // arg is null when nothing follows the command. Show treats null as "print every root",
        // click reports no visible object, and wait, slide and key throw into the catch below.
        string arg = parts.Length > 1 ? parts[1].Trim() : null;
        try
        {
            switch (parts[0])
            {
                case "wait":
                    // Invariant culture makes '.' the decimal separator whatever the machine's
                    // locale is.
                    Runtime.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                    return "";
                case "show":
                    return Show(arg);
                case "click":
                    return Act(arg, Click);
                case "slide":
                    // The value is whatever follows the last space, so the name may contain
                    // spaces: "Music Volume 0.75" targets "Music Volume" with 0.75. "Volume" alone
                    // fails float.Parse, while "0.5" alone parses but then hits Substring(0, -1),
                    // and both land in the catch.
                    int space = arg.LastIndexOf(' ');
                    float value = float.Parse(arg.Substring(space + 1), CultureInfo.InvariantCulture);
                    return Act(arg.Substring(0, space), go => Slide(go, value));
                case "hover":
                    // firstOnly is false, so every enter or exit handler on the target and on each
                    // of its ancestors is called, each time with new, empty event data.
                    return Act(arg, go => Deliver<IPointerEnterHandler>(go, false, h => h.OnPointerEnter(new PointerEventData())));
                case "leave":
                    return Act(arg, go => Deliver<IPointerExitHandler>(go, false, h => h.OnPointerExit(new PointerEventData())));
                case "drag":
                    return Act(arg, Drag);
                case "key":
                    // The key name is matched against KeyCode ignoring case, so "space" and
                    // "Space" both work, and then a single frame is run.
                    Input.Press(Enum.Parse<KeyCode>(arg, true));
                    Runtime.Frame();
                    return "";
                default:
                    return $"unknown command '{parts[0]}'\n";
            }
        }
        catch (Exception e) when (e is FormatException or ArgumentException or NullReferenceException or InvalidOperationException)
        {
            // Only these exception kinds turn into an error line; any other exception thrown by a
            // handler propagates to the caller.
            return $"error: {e.Message}\n";
        }
    }

    /// <summary>
    /// The target is resolved first, so a missing object costs no frame; otherwise the action runs,
    /// then one frame, and the action's own message is returned.
    /// </summary>
    static string Act(string name, Func<GameObject, string> action)
    {
        var found = Find(name);
        if (found == null)
            return $"no visible object '{name}'\n";
        string result = action(found);
        Runtime.Frame();
        return result;
    }

    static string Click(GameObject go)
    {
        // A Button takes priority over a Toggle on the same object, and a non-interactable button
        // refuses the click with a message.
        if (go.TryGetComponent(out Button button))
        {
            if (!button.interactable)
                return $"{go.name} is not interactable\n";
            button.onClick.Invoke();
            return "";
        }
        if (go.TryGetComponent(out Toggle toggle))
        {
            toggle.isOn = !toggle.isOn;
            return "";
        }
        return $"{go.name} is not clickable\n";
    }

    static string Slide(GameObject go, float value)
    {
        if (!go.TryGetComponent(out Slider slider))
            return $"{go.name} is not a slider\n";
        slider.value = value;
        return "";
    }

    /// <summary>As Unity's event system: the first object up from the target that handles it.</summary>
    static string Drag(GameObject go)
    {
        // One event data instance is shared by the begin, drag and end calls. Each phase goes to
        // the nearest level that handles it, which can differ between phases, but only the begin
        // phase's receiver is reported.
        var data = new PointerEventData();
        string handled = Deliver<IBeginDragHandler>(go, true, h => h.OnBeginDrag(data));
        Deliver<IDragHandler>(go, true, h => h.OnDrag(data));
        Deliver<IEndDragHandler>(go, true, h => h.OnEndDrag(data));
        return handled;
    }

    /// <summary>
    /// Walks from go up through its parents and calls every component of type T at each level. With
    /// firstOnly it stops after the first level that had any handler and names that level;
    /// otherwise it visits all ancestors and returns an empty string.
    /// </summary>
    static string Deliver<T>(GameObject go, bool firstOnly, Action<T> call)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            var handlers = t.gameObject.GetComponents<T>();
            foreach (var h in handlers)
                call(h);
            if (handlers.Length > 0 && firstOnly)
                return $"handled by {t.name}\n";
        }
        return "";
    }

    /// <summary>
    /// Visible means active and on screen: a chat parked off to the side and a fully transparent
    /// group are not seen.
    /// </summary>
    static bool Visible(GameObject go) =>
        go.activeInHierarchy && go.transform.localPosition.x < 700 &&
        !(go.TryGetComponent(out CanvasGroup group) && group.alpha == 0);

    static IEnumerable<(GameObject go, List<string> path)> VisibleObjects()
    {
        // Roots are pushed in reverse and children from last to first, so pops come out in
        // hierarchy order: a pre-order walk in the same order Print writes. Each entry gets its
        // own copy of the name path, and an invisible object is skipped together with its whole
        // subtree.
        var stack = new Stack<(GameObject, List<string>)>();
        foreach (var root in Runtime.Roots.Reverse())
            stack.Push((root, new List<string> { root.name }));
        while (stack.Count > 0)
        {
            var (go, path) = stack.Pop();
            if (!Visible(go))
                continue;
            yield return (go, path);
            for (int i = go.transform.childCount - 1; i >= 0; i--)
            {
                var child = go.transform.GetChild(i).gameObject;
                stack.Push((child, new List<string>(path) { child.name }));
            }
        }
    }

    /// <summary>A name, or a /-path of names ending in it; NAME#k picks the k-th match.</summary>
    static GameObject Find(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        // k defaults to 1, and "Contact#3" picks the third match in walk order. Because hash must
        // be above 0, a name starting with '#' is taken literally, and a non-number after '#'
        // leaves the name as it is. A k of 0 or below skips nothing and gives the first match.
        int k = 1;
        int hash = name.LastIndexOf('#');
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth))
        {
            k = nth;
            name = name.Substring(0, hash);
        }
        // The last segment must equal the object's own name, and all segments must appear in order
        // along its path; "Messenger/Name" matches
        // Canvas/Messenger/Contacts/ContactList/Contact/Name.
        string[] wanted = name.Split('/');
        return VisibleObjects()
            .Where(o => o.path[^1] == wanted[^1] && InOrder(o.path, wanted))
            .Select(o => o.go)
            .Skip(k - 1)
            .FirstOrDefault();
    }

    /// <summary>The wanted names stand in the path in this order, not necessarily side by side.</summary>
    static bool InOrder(List<string> path, string[] wanted)
    {
        // This is a greedy subsequence match. With path [Canvas, Home, Icons, GalleryIcon], wanted
        // [Home, GalleryIcon] brings at to 2 and matches, while [Icons, Home] stops at 1 and
        // fails.
        int at = 0;
        foreach (string name in path)
            if (at < wanted.Length && name == wanted[at])
                at++;
        return at == wanted.Length;
    }

    static string Show(string name)
    {
        var sb = new StringBuilder();
        // With no argument every root is passed to Print, which applies Visible to each one
        // itself.
        if (name == null)
        {
            foreach (var root in Runtime.Roots)
                Print(root, 0, sb);
        }
        else
        {
            var found = Find(name);
            if (found == null)
                return $"no visible object '{name}'\n";
            Print(found, 0, sb);
        }
        return sb.ToString();
    }

    static void Print(GameObject go, int depth, StringBuilder sb)
    {
        if (!Visible(go))
            return;
        // Indent is two spaces per depth level, and text is trimmed and folded onto one line.
        sb.Append(' ', depth * 2).Append(go.name);
        if (go.TryGetComponent(out TMP_Text text) && text.enabled && text.text.Trim().Length > 0)
            sb.Append(" \"").Append(text.text.Trim().Replace("\n", " ")).Append('"');
        if (go.TryGetComponent(out Image image) && image.enabled && image.sprite != null)
            sb.Append(" [").Append(image.sprite.name).Append(']');
        // image is null when no Image was found, so the color is written only for an enabled Image
        // whose color is not white, whether or not it has a sprite.
        if (image != null && image.enabled && image.color != Color.white)
            sb.Append(' ').Append(image.color);
        if (go.TryGetComponent(out Toggle toggle))
            sb.Append(toggle.isOn ? " (on)" : " (off)");
        if (go.TryGetComponent(out Slider slider))
            sb.Append(" = ").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture));
        if (go.TryGetComponent(out Button button) && !button.interactable)
            sb.Append(" (not interactable)");
        sb.Append('\n');
        // Children recurse one level deeper, and an invisible child hides its whole subtree.
        foreach (Transform child in go.transform)
            Print(child.gameObject, depth + 1, sb);
    }
}
