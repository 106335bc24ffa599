// The game's Resources folder: each file shipped under src/Resources/ (copied beside the program by Host.csproj)
// is a TextAsset that Resources.Load finds under its path without extension, as in the engine's Resources folder.
using System.IO;
using UnityEngine;

namespace Host
{
    public static partial class HostScenes
    {
        static partial void RegisterAssets()
        {
            string root = Path.Combine(System.AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(root)) return;
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(root, file).Replace(Path.DirectorySeparatorChar, '/');
                string path = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
                Resources.Register(path, new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) });
            }
        }
    }
}
