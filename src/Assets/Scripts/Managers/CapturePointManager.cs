/*
 * Keeps one global list of capture points. Registering adds a point and subscribes to its Captured
 * event, which removes the point and unsubscribes again. The whole list is emptied when the active
 * scene changes away from build index 2.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
    public static class CapturePointManager
    {
        public static readonly List<CapturePoint> CapturePoints;

        static CapturePointManager()
        {
            CapturePoints = new List<CapturePoint>();
            // Subscribed once, in the static constructor, which runs when the class is first used.
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        private static void OnActiveSceneChanged(Scene previousScene, Scene scene)
        {
            // previousScene is the scene being left, so the list is cleared on leaving build index 2, not
            // on entering it.
            if (previousScene.buildIndex == 2)
                CapturePoints.Clear();
        }

        public static void RegisterCapturePoint(CapturePoint capturePoint)
        {
            if (capturePoint == null)
                return;

            CapturePoints.Add(capturePoint);

            capturePoint.Captured += RemoveCapturePoint;
        }

        public static void RemoveCapturePoint(CapturePoint capturePoint)
        {
            CapturePoints.Remove(capturePoint);
            capturePoint.Captured -= RemoveCapturePoint;
        }
    }
}
