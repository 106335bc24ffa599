// Stand-in for the engine's WWW download, written from this project's callers: a GET of the address
// (http(s) through HttpClient, file:// from disk) that runs in the background; isDone turns true when
// it has finished, with text/bytes or an error. Yielding it in a coroutine waits until it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Task<byte[]> _download;

        public WWW(string url)
        {
            this.url = url;
            _download = url.StartsWith("file://") ? Task.Run(() => File.ReadAllBytes(new Uri(url).LocalPath)) : Client.GetByteArrayAsync(url);
        }

        public string url { get; }
        public bool isDone => _download.IsCompleted;
        public override bool keepWaiting => !isDone;
        public string error => _download.IsFaulted ? _download.Exception.GetBaseException().Message : null;
        public byte[] bytes => _download.IsCompletedSuccessfully ? _download.Result : new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);

        public void Dispose() { }
    }
}
