// Stand-in for the game's meta server, written from the game's calls: an HTTP listener on this machine that
// answers POST /v<n>/<endpoint> with JSON computed from the request and its in-memory state, the realtime
// channels' polls (GET /realtime/<channel>?after=<n>), the content download
// (GET /resources/abilities-stats/<version>/CobraStats.zip, zipped from the content folder beside it) and the
// other files its replies point at (GET /resources/<path>, from the resources folder beside it).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
    public sealed class MetaServerApp : IDisposable
    {
        public const string SettingsFileName = "settings.json";
        private const string ContentFolder = "content";
        private const string ResourcesFolder = "resources";
        private const string ResourcesPath = "/resources/";
        private const string ContentPath = "/resources/abilities-stats/";
        private const string ContentFileName = "CobraStats.zip";
        private static readonly TimeSpan PollWait = TimeSpan.FromSeconds(20);

        private readonly HttpListener _listener = new HttpListener();
        private readonly Endpoints _endpoints;
        private readonly string _baseDirectory;

        private MetaServerApp(string url, string baseDirectory)
        {
            Url = url.EndsWith("/") ? url : url + "/";
            _baseDirectory = baseDirectory;
            State = new MetaState(MetaData.Load(Path.Combine(baseDirectory, MetaData.FileName)));
            State.ResourcesUrl = Url + ResourcesPath.TrimStart('/');
            _endpoints = new Endpoints(State);
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        public MetaState State { get; }

        /// <summary>Whether each request is written to the console.</summary>
        public bool LogRequests { get; set; }

        /// <summary>
        /// Listens at the address given, or at the client's meta server endpoint in the game's settings file
        /// (settings.json beside this assembly); returns once listening.
        /// </summary>
        public static MetaServerApp Start(string url = null)
        {
            var baseDirectory = Path.Combine(AppContext.BaseDirectory, "MetaServerData");
            var app = new MetaServerApp(url ?? DefaultUrl(), baseDirectory);
            app._listener.Start();
            Task.Run(app.Listen);
            return app;
        }

        /// <summary>ClientConfiguration.MetaServerEndpoint of the game's settings.</summary>
        public static string DefaultUrl()
        {
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, SettingsFileName)));
            return (string)settings["Configurations"]["ClientConfiguration"]["MetaServerEndpoint"];
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            // No connection outlives its request, so none is left over for a caller when this stand-in stops.
            context.Response.KeepAlive = false;
            var path = context.Request.Url.AbsolutePath;
            try
            {
                if (path.StartsWith("/realtime/"))
                {
                    await Poll(context, Uri.UnescapeDataString(path.Substring("/realtime/".Length))).ConfigureAwait(false);
                }
                else if (path.StartsWith(ContentPath))
                {
                    ServeContent(context, path.Substring(ContentPath.Length));
                }
                else if (path.StartsWith(ResourcesPath) && context.Request.HttpMethod == "GET")
                {
                    ServeResource(context, Uri.UnescapeDataString(path.Substring(ResourcesPath.Length)));
                }
                else
                {
                    HandleEndpoint(context, path);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("{0} failed: {1}", path, exception);
                Reply(context, 500, Endpoints.Refuse(StatusCode.GeneralError, exception.Message));
            }
        }

        private void HandleEndpoint(HttpListenerContext context, string path)
        {
            var name = path.TrimEnd('/').Split('/').Last();
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            Func<JObject, JObject> endpoint;
            if (context.Request.HttpMethod != "POST" || !_endpoints.All.TryGetValue(name, out endpoint))
            {
                Reply(context, 404, Endpoints.Refuse(StatusCode.GeneralError, "no endpoint " + path));
                return;
            }
            JObject reply;
            lock (State)
            {
                reply = endpoint(request);
            }
            if (LogRequests)
            {
                Console.WriteLine("{0} {1} -> {2}", path, body, reply.ToString(Formatting.None));
            }
            Reply(context, 200, reply);
        }

        private async Task Poll(HttpListenerContext context, string channel)
        {
            int after;
            if (!int.TryParse(context.Request.QueryString["after"], out after))
            {
                after = -1;
            }
            lock (State)
            {
                Player player;
                if (State.PlayersById.TryGetValue(channel, out player))
                {
                    player.LastPoll = State.Now();
                }
            }
            var (next, messages) = await State.Realtime.Poll(channel, after, PollWait).ConfigureAwait(false);
            lock (State)
            {
                Player player;
                if (State.PlayersById.TryGetValue(channel, out player))
                {
                    player.LastPoll = State.Now();
                }
            }
            Reply(context, 200, new JObject { ["Next"] = next, ["Messages"] = new JArray(messages) });
        }

        /// <summary>The zip of every JSON file of the content folder, at its root, for the version the data file names.</summary>
        private void ServeContent(HttpListenerContext context, string rest)
        {
            var parts = rest.Split('/');
            if (parts.Length != 2 || parts[1] != ContentFileName || parts[0] != State.Data.ContentVersion)
            {
                Reply(context, 404, Endpoints.Refuse(StatusCode.GeneralError, "no content " + rest));
                return;
            }
            byte[] zip;
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var file in Directory.GetFiles(Path.Combine(_baseDirectory, ContentFolder), "*.json").OrderBy(file => file))
                    {
                        archive.CreateEntryFromFile(file, Path.GetFileName(file));
                    }
                }
                zip = stream.ToArray();
            }
            context.Response.ContentType = "application/zip";
            context.Response.ContentLength64 = zip.Length;
            context.Response.OutputStream.Write(zip, 0, zip.Length);
            context.Response.Close();
        }

        /// <summary>A file of the resources folder (the promotions' images).</summary>
        private void ServeResource(HttpListenerContext context, string rest)
        {
            var folder = Path.GetFullPath(Path.Combine(_baseDirectory, ResourcesFolder)) + Path.DirectorySeparatorChar;
            var file = Path.GetFullPath(Path.Combine(folder, rest));
            if (!file.StartsWith(folder) || !File.Exists(file))
            {
                Reply(context, 404, Endpoints.Refuse(StatusCode.GeneralError, "no resource " + rest));
                return;
            }
            var bytes = File.ReadAllBytes(file);
            context.Response.ContentType = file.EndsWith(".png") ? "image/png" : "application/octet-stream";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static void Reply(HttpListenerContext context, int statusCode, JObject reply)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                context.Response.StatusCode = statusCode;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the caller went away (or the listener closed)
            }
        }
    }
}
