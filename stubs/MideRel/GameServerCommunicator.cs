// Stand-in for the maker's meta-server client (MideRel.ServerComms.GameServerComms), written from this
// project's callers: each request goes as JSON over HTTP to <url>/<endpoint>, and the JSON reply comes
// back to the caller as a Response<T> on the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MideRel.ServerComms.EventArguments;
using MideRel.Utils;
using Newtonsoft.Json;

namespace MideRel.ServerComms.GameServerComms
{
    public class GameServerCommunicator
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly string _url;
        private readonly IDictionary<string, string> _headers;

        /// <param name="headers">Sent with every request; may be null.</param>
        public GameServerCommunicator(string url, IDictionary<string, string> headers = null)
        {
            _url = url;
            _headers = headers;
        }

        public event Action<ServerRequestEventArgs> OnSendRequest;
        public event Action<ServerResponse> OnReceivedResponse;
        public event Action<ServerResponse> OnError;

        /// <summary>
        /// Posts the request and calls back with the reply on the player loop; the callback may be null.
        /// </summary>
        /// <param name="headers">Sent with this request only; may be null.</param>
        /// <param name="pathParameters">Appended to the address as further path segments; may be null.</param>
        public void SendRequest<TRequest, TResponse>(string endpoint, TRequest request, Action<Response<TResponse>> callback,
            IDictionary<string, string> headers = null, string[] pathParameters = null)
        {
            var url = _url.TrimEnd('/') + "/" + endpoint;
            foreach (var parameter in pathParameters ?? new string[0])
            {
                url += "/" + Uri.EscapeDataString(parameter);
            }
            var body = JsonConvert.SerializeObject(request);
            var message = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
            foreach (var pairs in new[] { _headers, headers })
            {
                foreach (var header in pairs ?? new Dictionary<string, string>())
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            var reply = Send(message);
            OnSendRequest?.Invoke(new ServerRequestEventArgs(url, body));
            JBMonoHelper.HelperGameObject.StartCoroutine(Deliver(reply, callback));
        }

        private static async Task<ServerResponse> Send(HttpRequestMessage message)
        {
            try
            {
                using (message)
                using (var reply = await Client.SendAsync(message).ConfigureAwait(false))
                {
                    var text = await reply.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return reply.IsSuccessStatusCode
                        ? new ServerResponse((long)reply.StatusCode, ResponseStatusType.Ok, text, string.Empty, 1)
                        : new ServerResponse((long)reply.StatusCode, ResponseStatusType.HttpError, text, reply.ReasonPhrase, 1);
                }
            }
            catch (Exception exception)
            {
                return new ServerResponse(0, ResponseStatusType.NetworkError, string.Empty, exception.Message, 1);
            }
        }

        /// <summary>Waits frame by frame for the reply, then reads its JSON (an error reply's body too, when it parses).</summary>
        private IEnumerator Deliver<TResponse>(Task<ServerResponse> reply, Action<Response<TResponse>> callback)
        {
            while (!reply.IsCompleted)
            {
                yield return null;
            }
            var serverResponse = reply.Result;
            var data = default(TResponse);
            if (!string.IsNullOrEmpty(serverResponse.ResponseText))
            {
                try
                {
                    data = JsonConvert.DeserializeObject<TResponse>(serverResponse.ResponseText);
                }
                catch (JsonException exception)
                {
                    if (serverResponse.ResponseStatus == ResponseStatusType.Ok)
                    {
                        serverResponse = new ServerResponse(serverResponse.ResponseCode, ResponseStatusType.ParseError,
                            serverResponse.ResponseText, exception.Message, serverResponse.Attempts);
                    }
                }
            }
            var raised = serverResponse.ResponseStatus == ResponseStatusType.Ok ? OnReceivedResponse : OnError;
            raised?.Invoke(serverResponse);
            callback?.Invoke(new Response<TResponse>(serverResponse, data));
        }
    }
}
