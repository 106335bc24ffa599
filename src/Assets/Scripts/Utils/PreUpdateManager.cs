using System;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Announces each frame's update to listeners that have to run before the others of the frame.
    /// </summary>
    public class PreUpdateManager : MonoBehaviour
    {
        public event Action OnPreUpdate;

        private void Update()
        {
            if (OnPreUpdate != null)
            {
                OnPreUpdate();
            }
        }
    }
}
