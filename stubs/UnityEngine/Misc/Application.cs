// Stand-in for the engine's Application, written from this project's callers: plain values of a player
// running on this machine, and the log callback fed by Debug.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>A folder beside the running program, made on first use.</summary>
        public static string persistentDataPath => Directory.CreateDirectory(Path.Combine(System.AppContext.BaseDirectory, "PersistentData")).FullName;

        /// <summary>No browser here: the address is only written to the log.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        /// <summary>Ends the program: the host's player loop stops once PlayerLoop.QuitRequested is set.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            PlayerLoop.QuitRequested = true;
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        English = 10
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }
}
