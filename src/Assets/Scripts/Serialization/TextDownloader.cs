using MideRel.Utils;
using RSG;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Serialization
{
    public class TextDownloader
    {
        // Fields
        const string S3NotFoundError = @"<Error><Code>NoSuchKey</Code>";

        public static IPromise<string> GetData(string url, int maxRetries = 3, float maxDownloadTime = 10f)
        {
            return new Promise<string>(
                (resolve, reject) =>
                {
                    JBMonoHelper.HelperGameObject.StartCoroutine(DownloadData(url, maxRetries, maxDownloadTime, resolve, reject));
                });
        }

        /// <summary>
        /// Downloads all the data from the given URL and resolves with the raw string data
        /// </summary>
        /// <param name="url"></param>
        /// <param name="maxRetries">The maximum repeat attempts for a failed download</param>
        /// <param name="maxDownloadTime">Maximum time (seconds) to wait for a load to complete</param>
        /// <param name="resolve"></param>
        /// <param name="reject"></param>
        /// <returns></returns>
        static IEnumerator DownloadData(string url, int maxRetries, float maxDownloadTime, Action<string> resolve, Action<Exception> reject)
        {
            // At least one attempt and one second are always allowed, even for zero or negative
            // arguments.
            maxRetries = Mathf.Max(1, maxRetries);
            maxDownloadTime = Mathf.Max(1, maxDownloadTime);

            for (var retryIndex = 0; retryIndex < maxRetries; retryIndex++)
            {
                using (var dataLoader = new WWW(url))
                {
                    var timeout = Time.time + maxDownloadTime;

                    while (!dataLoader.isDone)
                    {
                        if (!string.IsNullOrEmpty(dataLoader.error))
                        {
                            // An error on the last attempt rejects with the reported message.
                            if (retryIndex >= maxRetries - 1)
                            {
                                reject(new Exception(dataLoader.error));
                                yield break;
                            }

                            break;
                        }

                        // The timeout is measured in scaled game time, so pausing or slowing time
                        // stretches it.
                        if (timeout <= Time.time)
                        {
                            break;
                        }

                        yield return null;
                    }

                    // An empty body is treated as a failed attempt and retried, so an empty file
                    // cannot be downloaded.
                    if (!dataLoader.isDone || string.IsNullOrEmpty(dataLoader.text))
                    {
                        continue;
                    }

                    // UNLIKELY: S3 doesn't return a status code for the request, but it does return an XML error
                    if (dataLoader.text.Contains(S3NotFoundError))
                    {
                        reject(new Exception(string.Format("404 not found: {0}", url)));
                        yield break;
                    }

                    resolve(dataLoader.text);
                }

                // Reached only after a resolve; the earlier continue skips this on a failed
                // attempt.
                yield break;
            }

            // Reached when every attempt timed out, returned an empty body, or errored before the
            // last attempt.
            reject(new Exception(string.Format("Failed to download {0} after {1} attempts.", url, maxRetries)));
        }
    }
}
