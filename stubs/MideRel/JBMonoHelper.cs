// Stand-in for the maker's coroutine host (MideRel.Utils.JBMonoHelper), written from this project's
// callers: one hidden object that outlives scene loads, runs coroutines for plain classes and relays
// the frame, pause and quit messages.
using System;
using UnityEngine;

namespace MideRel.Utils
{
    public class JBMonoHelper : MonoBehaviour
    {
        private static JBMonoHelper _helperGameObject;

        public static JBMonoHelper HelperGameObject
        {
            get
            {
                if (_helperGameObject == null)
                {
                    var gameObject = new GameObject("JBMonoHelper");
                    DontDestroyOnLoad(gameObject);
                    _helperGameObject = gameObject.AddComponent<JBMonoHelper>();
                }
                return _helperGameObject;
            }
        }

        public event Action OnUpdateFrame;
        public event Action<bool> ApplicationPause;
        public event Action ApplicationQuit;

        private void Update()
        {
            OnUpdateFrame?.Invoke();
        }

        private void OnApplicationPause(bool isPaused)
        {
            ApplicationPause?.Invoke(isPaused);
        }

        private void OnApplicationQuit()
        {
            ApplicationQuit?.Invoke();
        }
    }
}
