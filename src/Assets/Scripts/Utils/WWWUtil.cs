using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class WWWUtil
    {
        /// <summary>
        /// Waits until the download is done or <paramref name="timeout"/> seconds of real time have passed, whichever
        /// comes first; the caller tells which by the download's isDone.
        /// </summary>
        public static IEnumerator WaitForWww(WWW www, float timeout)
        {
            var giveUpAt = Time.realtimeSinceStartup + timeout;
            while (!www.isDone && Time.realtimeSinceStartup < giveUpAt)
            {
                yield return null;
            }
        }
    }
}
