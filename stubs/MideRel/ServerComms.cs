// Stand-in for the maker's server-communication types (MideRel.ServerComms), written from this
// project's callers: the reply of one meta-server request and the event data around it.
namespace MideRel.ServerComms.GameServerComms
{
    public enum ResponseStatusType
    {
        Ok,
        NetworkError,
        HttpError,
        ParseError
    }

    /// <summary>How the transport went: the HTTP code, the status, the raw reply and the error, if any.</summary>
    public class ServerResponse
    {
        public ServerResponse(long responseCode, ResponseStatusType responseStatus, string responseText, string errorMessage, int attempts)
        {
            ResponseCode = responseCode;
            ResponseStatus = responseStatus;
            ResponseText = responseText;
            ErrorMessage = errorMessage;
            Attempts = attempts;
        }

        public long ResponseCode { get; private set; }

        public ResponseStatusType ResponseStatus { get; private set; }

        public string ResponseText { get; private set; }

        public string ErrorMessage { get; private set; }

        public int Attempts { get; private set; }
    }

    /// <summary>A reply: the transport's outcome and the data the server sent back.</summary>
    public class Response<T>
    {
        public Response(ServerResponse serverResponse, T responseData)
        {
            ServerResponse = serverResponse;
            ResponseData = responseData;
        }

        public bool IsOk
        {
            get { return ServerResponse != null && ServerResponse.ResponseStatus == ResponseStatusType.Ok; }
        }

        public ServerResponse ServerResponse { get; private set; }

        public T ResponseData { get; private set; }
    }
}

namespace MideRel.ServerComms.EventArguments
{
    public class ServerRequestEventArgs
    {
        public ServerRequestEventArgs(string url, string body)
        {
            Url = url;
            Body = body;
        }

        public string Url { get; private set; }

        public string Body { get; private set; }
    }
}
