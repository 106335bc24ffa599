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
    /// Pointer down, up and click on an object, wired as the scene files' event triggers were (ability buttons
    /// held down, full-screen taps): `press`, `release` and `click` invoke them.
    /// </summary>
    public class PointerEvents : MonoBehaviour
    {
        public UnityEvent Down = new UnityEvent();
        public UnityEvent Up = new UnityEvent();
        public UnityEvent Click = new UnityEvent();
    }

    public static class HostCommands
    {
        private const string Usage = "commands: click NAME, type NAME TEXT, press NAME, release NAME, stick NAME X Y, wait SECONDS, screen, quit";

        /// <summary>Set by `quit`: the program's loop ends.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Runs one console command and returns what it prints (empty when it has nothing to say).</summary>
        public static string Execute(string line)
        {
            string[] words = (line ?? "").Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "click": return Click(rest);
                case "type": return Type(rest);
                case "press": return Pointer(rest, true);
                case "release": return Pointer(rest, false);
                case "stick": return Stick(rest);
                case "wait":
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0f)
                        return "wait SECONDS: a number of seconds";
                    Program.RunFor(seconds);
                    return "";
                case "screen": return Screen();
                case "quit":
                    QuitRequested = true;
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
            if (pointer != null) pointer.Click.Invoke();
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

        private static string Pointer(string name, bool down)
        {
            if (!Find(name, out GameObject target, out string error)) return error;
            var pointer = target.GetComponent<PointerEvents>();
            if (pointer == null) return name + " takes no press";
            if (down && Blocked(target)) return name + " is not interactable";
            (down ? pointer.Down : pointer.Up).Invoke();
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
                output.Append('[').Append(canvas.gameObject.scene.name).Append("] ").Append(canvas.name).Append('\n');
                foreach (Transform child in canvas.transform) Describe(child, 1, output);
            }
            return output.ToString().TrimEnd('\n');
        }

        private static void Describe(Transform node, int depth, StringBuilder output)
        {
            if (!node.gameObject.activeSelf) return;
            var canvas = node.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;
            var group = node.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f) return;

            string line = Line(node.gameObject);
            bool takesInput = node.GetComponent<Selectable>() != null;
            var children = new List<Transform>();
            foreach (Transform child in node)
            {
                // A control's own label reads on the control's line.
                if (takesInput && line != null && child.gameObject.activeSelf && child.childCount == 0 && child.GetComponent<Selectable>() == null
                    && Line(child.gameObject) is string label && label.StartsWith(child.name + " \""))
                    line += label.Substring(child.name.Length);
                else children.Add(child);
            }
            if (line != null) output.Append(' ', depth * 2).Append(line).Append('\n');
            foreach (Transform child in children) Describe(child, line != null ? depth + 1 : depth, output);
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

        /// <summary>The active object of that name, or whose path ends with it (Parent/Child); the one taking input wins.</summary>
        private static bool Find(string name, out GameObject found, out string error)
        {
            found = null;
            error = null;
            if (string.IsNullOrEmpty(name))
            {
                error = "a NAME is needed; `screen` lists them";
                return false;
            }
            GameObject[] matches = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => PathEndsWith(g.transform, name)).ToArray();
            found = matches.FirstOrDefault(g => g.GetComponent<Selectable>() != null || g.GetComponent<PointerEvents>() != null
                || g.GetComponent<UltimateJoystick>() != null) ?? matches.FirstOrDefault();
            if (found == null) error = "no active object named '" + name + "'";
            return found != null;
        }

        private static bool PathEndsWith(Transform node, string path)
        {
            string[] names = path.Split('/');
            for (int i = names.Length - 1; i >= 0; i--, node = node.parent)
                if (node == null || node.name != names[i]) return false;
            return true;
        }
    }
}
