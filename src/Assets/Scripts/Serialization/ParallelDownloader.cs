using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Serialization
{
    public static class ParallelDownloader
    {
        // Classes
        public class DownloadData<TType>
        {
            // Variables
            public TType Identifier;
            public string Url;
        }

        // Methods

        /// <summary>
        /// Will download the given list of download items in parallel, up to the max specified
        /// </summary>
        /// <typeparam name="TType">The return type of the successful download</typeparam>
        /// <param name="urls">List of URLs to download</param>
        /// <param name="dataLoadedCallback">Called whenever a download succeeds</param>
        /// <param name="maxParallelDownloads">Maximum number of parallel downloads</param>
        /// <param name="maxRetries">The maximum repeat attempts for a failed download</param>
        /// <param name="maxDownloadTime">Maximum time (seconds) to wait for a load to complete</param>
        public static IEnumerator DownloadTextsInParallel<TType>(List<DownloadData<TType>> urls,
            System.Action<TType, string> dataLoadedCallback, int maxParallelDownloads = 10, int maxRetries = 3, float maxDownloadTime = 10f)
        {
            var activeDownloads = new List<int>();

            for (var abilityIndex = 0; abilityIndex < urls.Count;)
            {
                var url = urls[abilityIndex];
                // Tracking uses the item's hash code, so distinct items that share a hash would be
                // removed together.
                activeDownloads.Add(url.GetHashCode());

                // A download starts before the capacity check, and the loop blocks afterwards
                // until a slot frees up.
                TextDownloader.GetData(url.Url, maxRetries, maxDownloadTime)
                    .Then(rawJson =>
                    {
                        // Invoke callback if load succeeds, remove download from active list in either case
                        dataLoadedCallback.SafeInvoke(url.Identifier, rawJson);
                        // Removal happens in either branch so the wait loops always make progress.
                        activeDownloads.Remove(url.GetHashCode());
                    })
                    .Catch(exception =>
                    {
                        Debug.LogErrorFormat(exception.ToString());

                        // Remove download from list to ensure that we move on to next item
                        activeDownloads.Remove(url.GetHashCode());
                    });

                // Wait until we have capacity to add another download
                while (activeDownloads.Count >= maxParallelDownloads)
                {
                    yield return null;
                }

                abilityIndex++;
            }

            // Returns only after every started download has succeeded or failed.
            while (activeDownloads.Count > 0)
            {
                yield return null;
            }
        }
    }
}
