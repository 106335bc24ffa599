// The program that does the engine's part: it registers what each scene holds and the game's assets, loads
// scene 0 (the preloader) and runs the player loop paced to real time, reading the player's input from the
// console between frames (HostCommands) until `quit`, the end of the input or the game's own quit. The game reads its own flags (-t server|host|local|remote, -g port)
// from the process's command line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        /// <summary>The frame rate the engine runs a mobile game at when the game sets none.</summary>
        private const int DefaultFrameRate = 30;

        /// <summary>The longest frame the engine steps at once after a stall (its maximum delta time).</summary>
        private const float MaximumDeltaTime = 1f / 3f;

        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double _lastFrameAt;

        /// <summary>One frame at the game's frame rate (Application.targetFrameRate, else the engine's default).</summary>
        public static float FrameSeconds => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : DefaultFrameRate);

        /// <summary>
        /// Registers every scene loader and asset and loads scene 0 (the preloader), or with --segment-spawner the
        /// level-design tool's scene; runs no frame.
        /// </summary>
        public static void Boot(string[] args)
        {
            HostScenes.RegisterAll();
            SceneManager.LoadScene(Array.IndexOf(args, "--segment-spawner") >= 0 ? HostScenes.SegmentSpawnerScene : (int)SceneIndexEnum.PreloaderScene);
            _lastFrameAt = Clock.Elapsed.TotalSeconds;
        }

        public static void Main(string[] args)
        {
            Boot(args);
            var input = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) input.Add(line);
                input.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            while (!PlayerLoop.QuitRequested)
            {
                RunFrame();
                while (!PlayerLoop.QuitRequested && input.TryTake(out string line))
                {
                    string output = HostCommands.Execute(line);
                    if (output.Length > 0) Console.WriteLine(output);
                }
                if (input.IsCompleted) break;
            }
            PlayerLoop.SendApplicationQuit();
        }

        /// <summary>Runs the player loop for <paramref name="seconds"/> of game time, frame by frame, paced to real time.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end && !PlayerLoop.QuitRequested) RunFrame();
        }

        /// <summary>Waits until one frame has passed since the last, then runs a frame of the real time elapsed.</summary>
        private static void RunFrame()
        {
            double due = _lastFrameAt + FrameSeconds;
            double now = Clock.Elapsed.TotalSeconds;
            if (now < due)
            {
                Thread.Sleep(TimeSpan.FromSeconds(due - now));
                now = Clock.Elapsed.TotalSeconds;
            }
            float deltaTime = Mathf.Min((float)(now - _lastFrameAt), MaximumDeltaTime);
            _lastFrameAt = now;
            PlayerLoop.RunFrame(deltaTime);
        }
    }
}
