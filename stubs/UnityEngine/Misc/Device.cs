// Stand-in for the engine's device values (Screen, SystemInfo, Input), written from this project's callers.
// There is no screen or input device here: they hold plain values the host or a test may set.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string deviceModel => "Stand-in";
        /// <summary>This install's id: made once and kept under persistentDataPath (another install, another device).</summary>
        public static string deviceUniqueIdentifier { get; set; } = DeviceId();

        private static string DeviceId()
        {
            string path = System.IO.Path.Combine(Application.persistentDataPath, "DeviceId");
            if (!System.IO.File.Exists(path)) System.IO.File.WriteAllText(path, System.Guid.NewGuid().ToString("N"));
            return System.IO.File.ReadAllText(path);
        }
    }

    /// <summary>Input state for the current frame; the host (or a test) sets it, nothing reads a device.</summary>
    public static class Input
    {
        public static readonly HashSet<int> MouseButtonsHeld = new HashSet<int>();
        public static readonly HashSet<int> MouseButtonsDown = new HashSet<int>();
        public static readonly HashSet<int> MouseButtonsUp = new HashSet<int>();
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static readonly List<Touch> Touches = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static int touchCount => Touches.Count;

        public static Touch GetTouch(int index) => Touches[index];
        public static bool GetMouseButton(int button) => MouseButtonsHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => MouseButtonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => MouseButtonsUp.Contains(button);
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
        public static float GetAxisRaw(string axisName) => Axes.TryGetValue(axisName, out float v) ? v : 0f;
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended
    }

    public enum KeyCode
    {
        Escape = 27,
        Z = 122
    }
}
