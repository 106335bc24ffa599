// Stand-in for the maker's download helper (MideRel.Utils.WWWUtil), written from this project's
// callers: a coroutine step that ends when the download is done or the time is up.
using System.Collections;
using UnityEngine;

namespace MideRel.Utils
{
    public static class WWWUtil
    {
        /// <summary>Yield it in a coroutine; afterwards www.isDone is false if the time ran out.</summary>
        public static IEnumerator WaitForWww(this WWW www, float timeoutSeconds)
        {
            var endTime = Time.realtimeSinceStartup + timeoutSeconds;
            while (!www.isDone && Time.realtimeSinceStartup < endTime)
            {
                yield return null;
            }
        }
    }
}
