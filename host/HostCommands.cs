// The device: the player's input typed on the console, and the screen read back as text. Each command acts on
// the active object of the given name (or path ending, e.g. TopBar/Store) the way a finger on the screen would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// A persistent listener as the scene files stored one: a target component and the name of its method (no
    /// argument). Unlike a listener added by code it is kept by Instantiate, its target re-pointed into the clone.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Component Target;
        public string Method;

        public PersistentCall(Component target, string method)
        {
            Target = target;
            Method = method;
        }

        public void Invoke()
        {
            if (Target == null || string.IsNullOrEmpty(Method)) return;
            System.Reflection.MethodInfo method = Target.GetType().GetMethod(Method, Type.EmptyTypes);
            if (method == null) throw new MissingMethodException(Target.GetType().Name, Method);
            method.Invoke(Target, null);
        }
    }

    /// <summary>The persistent onClick (Button) or onValueChanged (Toggle) target of the control on this object.</summary>
    public class ClickTarget : MonoBehaviour
    {
        public PersistentCall Call;

        private void Awake()
        {
            var button = GetComponent<Button>();
            if (button != null) button.onClick.AddListener(Call.Invoke);
            var toggle = GetComponent<Toggle>();
            if (toggle != null) toggle.onValueChanged.AddListener(_ => Call.Invoke());
        }
    }

    /// <summary>
    /// Pointer down, up and click on an object, wired as the scene files' event triggers were (ability buttons held
    /// down, full-screen taps): `press`, `release` and `click` run them.
    /// </summary>
    public class PointerEvents : MonoBehaviour
    {
        public PersistentCall Down;
        public PersistentCall Up;
        public PersistentCall Click;
    }

    public static class HostCommands
    {
        private const string Usage = "commands: click NAME, type NAME TEXT, choose NAME OPTION, press NAME, release NAME, stick NAME X Y, key NAME, wait SECONDS, screen, quit";

        /// <summary>Runs one console command and returns what it prints (empty when it has nothing to say).</summary>
        public static string Execute(string line)
        {
            try
            {
                return Run(line);
            }
            catch (Exception e)
            {
                // As the engine's event system does, an exception of the game's handler is logged and the program goes on.
                Debug.LogException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return "";
            }
        }

        private static string Run(string line)
        {
            string[] words = (line ?? "").Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "click": return Click(rest);
                case "type": return Type(rest);
                case "choose": return Choose(rest);
                case "press": return Pointer(rest, true);
                case "release": return Pointer(rest, false);
                case "stick": return Stick(rest);
                case "key":
                    // A key down for one frame: the device's back key is Escape (the game asks to return to the lobby).
                    if (!Enum.TryParse(rest, true, out KeyCode key)) return "key NAME: a key, e.g. Escape";
                    Input.KeysDown.Add(key);
                    Program.RunFor(0.01f);
                    Input.KeysDown.Remove(key);
                    return "";
                case "wait":
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0f)
                        return "wait SECONDS: a number of seconds";
                    Program.RunFor(seconds);
                    return "";
                case "screen": return Screen();
                case "quit":
                    PlayerLoop.QuitRequested = true;
                    return "";
                default: return "unknown command '" + words[0] + "'; " + Usage;
            }
        }

        private static string Click(string name)
        {
            if (!Find(name, out GameObject target, out string error)) return error;
            if (Blocked(target)) return name + " is not interactable";
            var button = target.GetComponent<Button>();
            var toggle = target.GetComponent<Toggle>();
            var pointer = target.GetComponent<PointerEvents>();
            if (button == null && toggle == null && pointer == null) return name + " takes no click";
            if ((button != null && (!button.interactable || !button.enabled)) || (toggle != null && (!toggle.interactable || !toggle.enabled))) return name + " is not interactable";
            if (button != null) button.onClick.Invoke();
            if (toggle != null) toggle.isOn = !toggle.isOn;
            if (pointer != null) pointer.Click?.Invoke();
            return "";
        }

        private static string Type(string rest)
        {
            string[] parts = rest.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "type NAME TEXT";
            if (!Find(parts[0], out GameObject target, out string error)) return error;
            var field = target.GetComponent<InputField>();
            if (field == null) return parts[0] + " is no input field";
            if (Blocked(target) || !field.interactable || field.readOnly) return parts[0] + " is not interactable";
            field.text = parts.Length > 1 ? parts[1] : "";
            field.onEndEdit.Invoke(field.text);
            return "";
        }

        private static string Choose(string rest)
        {
            string[] parts = rest.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) return "choose NAME OPTION";
            if (!Find(parts[0], out GameObject target, out string error)) return error;
            var dropdown = target.GetComponent<Dropdown>();
            if (dropdown == null) return parts[0] + " is no dropdown";
            if (Blocked(target) || !dropdown.interactable) return parts[0] + " is not interactable";
            int index = dropdown.options.FindIndex(option => option.text == parts[1]);
            if (index < 0) return parts[0] + " has no option '" + parts[1] + "'";
            dropdown.value = index;
            return "";
        }

        private static string Pointer(string name, bool down)
        {
            if (!Find(name, out GameObject target, out string error)) return error;
            // Its own, or its shown part's (an ability button's container).
            var pointer = target.GetComponentInChildren<PointerEvents>();
            if (pointer == null) return name + " takes no press";
            if (down && Blocked(target)) return name + " is not interactable";
            (down ? pointer.Down : pointer.Up)?.Invoke();
            return "";
        }

        private static string Stick(string rest)
        {
            string[] parts = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                return "stick NAME X Y (each -1..1; 0 0 lets go)";
            if (!Find(parts[0], out GameObject target, out string error)) return error;
            var stick = target.GetComponent<UltimateJoystick>();
            if (stick == null) return parts[0] + " is no stick";
            if (x == 0f && y == 0f) stick.ResetJoystick();
            else stick.SetPosition(new Vector2(x, y));
            return "";
        }

        /// <summary>Each active object under an active canvas that shows a text or takes input, indented by depth.</summary>
        private static string Screen()
        {
            var output = new StringBuilder();
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                if (canvas.transform.parent != null && canvas.transform.parent.GetComponentInParent<Canvas>() != null) continue;
                if (Hidden(canvas.transform)) continue;
                var lines = new List<string>();
                foreach (Transform child in canvas.transform) lines.AddRange(Describe(child));
                if (lines.Count == 0) continue;
                output.Append('[').Append(canvas.gameObject.scene.name).Append("] ").Append(canvas.name).Append('\n');
                foreach (string line in lines) output.Append("  ").Append(line).Append('\n');
            }
            return output.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// The lines of an active object and its subtree: its own (name, text, what input it takes), its control's
        /// label on the same line, and a header for a container that groups several shown parts (a list row).
        /// </summary>
        private static List<string> Describe(Transform node)
        {
            var lines = new List<string>();
            if (!node.gameObject.activeSelf) return lines;
            var canvas = node.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return lines;
            var group = node.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f) return lines;

            string line = Line(node.gameObject);
            bool takesInput = node.GetComponent<Selectable>() != null;
            var parts = new List<List<string>>();
            foreach (Transform child in node)
            {
                // A control's own label reads on the control's line.
                if (takesInput && line != null && child.gameObject.activeSelf && child.childCount == 0 && child.GetComponent<Selectable>() == null
                    && Line(child.gameObject) is string label && label.StartsWith(child.name + " \""))
                    line += label.Substring(child.name.Length);
                else
                {
                    List<string> part = Describe(child);
                    if (part.Count > 0) parts.Add(part);
                }
            }
            if (line == null && parts.Count > 1 && node.GetComponent<Canvas>() == null) line = node.name + ":";
            if (line != null) lines.Add(line);
            foreach (string childLine in parts.SelectMany(p => p)) lines.Add(line != null ? "  " + childLine : childLine);
            return lines;
        }

        private static string Line(GameObject go)
        {
            var parts = new List<string>();
            string text = go.GetComponent<Text>() is Text t && t.enabled ? t.text
                : go.GetComponent<TMP_Text>() is TMP_Text tmp && tmp.enabled ? tmp.text : null;
            if (!string.IsNullOrEmpty(text)) parts.Add("\"" + text.Replace("\n", "\\n") + "\"");
            var button = go.GetComponent<Button>();
            if (button != null && button.enabled) parts.Add(button.interactable ? "[click]" : "[click: disabled]");
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null && toggle.enabled) parts.Add(toggle.isOn ? "[toggle: on]" : "[toggle: off]");
            var field = go.GetComponent<InputField>();
            if (field != null && field.enabled) parts.Add("[type: \"" + field.text + "\"]");
            var dropdown = go.GetComponent<Dropdown>();
            if (dropdown != null && dropdown.enabled && dropdown.options.Count > 0)
                parts.Add("\"" + dropdown.options[dropdown.value].text + "\" [choose: " + string.Join(", ", dropdown.options.Select(option => option.text)) + "]");
            var pointer = go.GetComponent<PointerEvents>();
            if (pointer != null && pointer.enabled) parts.Add("[press]");
            var stick = go.GetComponent<UltimateJoystick>();
            if (stick != null && stick.enabled) parts.Add("[stick " + stick.GetPosition().x.ToString("0.##", CultureInfo.InvariantCulture)
                + " " + stick.GetPosition().y.ToString("0.##", CultureInfo.InvariantCulture) + "]");
            return parts.Count == 0 ? null : go.name + " " + string.Join(" ", parts);
        }

        /// <summary>True when a canvas group above hides the object or lets no pointer through.</summary>
        private static bool Blocked(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && (!group.interactable || !group.blocksRaycasts || group.alpha <= 0f)) return true;
            }
            return false;
        }

        private static bool Hidden(Transform node)
        {
            for (Transform t = node; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.alpha <= 0f) return true;
            }
            return false;
        }

        /// <summary>
        /// The active object of that name (a copy's "(Clone)" left out), or whose path ends with it (Parent/Child), or the
        /// control whose label reads it; NAME#2 takes the second of several, in screen order. One taking input wins.
        /// </summary>
        private static bool Find(string name, out GameObject found, out string error)
        {
            found = null;
            error = null;
            if (string.IsNullOrEmpty(name))
            {
                error = "a NAME is needed; `screen` lists them";
                return false;
            }
            int index = 1;
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) && n > 0)
            {
                index = n;
                name = name.Substring(0, hash);
            }
            List<GameObject> active = ScreenOrder();
            List<GameObject> matches = active.Where(g => PathEndsWith(g.transform, name)).ToList();
            if (matches.Count == 0) matches = active.Where(g => TakesInput(g) && LabelOf(g) == name).ToList();
            List<GameObject> inputs = matches.Where(TakesInput).ToList();
            List<GameObject> candidates = inputs.Count > 0 ? inputs : matches;
            if (candidates.Count >= index) found = candidates[index - 1];
            else error = candidates.Count == 0 ? "no active object named '" + name + "'" : "only " + candidates.Count + " active objects named '" + name + "'";
            return found != null;
        }

        private static bool TakesInput(GameObject g) => g.GetComponent<Selectable>() != null || g.GetComponent<PointerEvents>() != null || g.GetComponent<UltimateJoystick>() != null;

        /// <summary>The text a control shows on itself or on a label child.</summary>
        private static string LabelOf(GameObject g)
        {
            foreach (Transform t in new[] { g.transform }.Concat(g.transform.Cast<Transform>()))
            {
                string text = t.GetComponent<Text>()?.text ?? t.GetComponent<TMP_Text>()?.text;
                if (!string.IsNullOrEmpty(text)) return text;
            }
            return null;
        }

        /// <summary>Every active object, canvases' trees first in the order `screen` prints them, then the rest.</summary>
        private static List<GameObject> ScreenOrder()
        {
            var order = new List<GameObject>();
            void Walk(Transform node)
            {
                if (!node.gameObject.activeInHierarchy) return;
                order.Add(node.gameObject);
                foreach (Transform child in node) Walk(child);
            }
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
                if (canvas.transform.parent == null) Walk(canvas.transform);
            var seen = new HashSet<GameObject>(order);
            order.AddRange(UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => !seen.Contains(g)));
            return order;
        }

        private static bool PathEndsWith(Transform node, string path)
        {
            string[] names = path.Split('/');
            for (int i = names.Length - 1; i >= 0; i--, node = node.parent)
                if (node == null || (node.name != names[i] && node.name != names[i] + "(Clone)")) return false;
            return true;
        }
    }
}
