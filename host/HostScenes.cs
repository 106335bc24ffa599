// The host's part of the engine: what each scene of the build holds, and the game's assets. Each scene (or
// group of scenes) is built in its own file by a part of this class.
namespace Host
{
    public static partial class HostScenes
    {
        /// <summary>Registers every scene loader and asset; the program and the tests call it once.</summary>
        public static void RegisterAll()
        {
            RegisterAssets();
            RegisterClientScenes();
            RegisterGameScene();
            RegisterTutorialScene();
            RegisterSegmentSpawnerScene();
        }

        static partial void RegisterAssets();
        static partial void RegisterClientScenes();
        static partial void RegisterGameScene();
        static partial void RegisterTutorialScene();
        static partial void RegisterSegmentSpawnerScene();
    }
}
