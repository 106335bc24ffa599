using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2
{
    /// <summary>
    /// A client command is sent to the server. When received by the server, the command is executed server-side and a result is returned to the client
    /// </summary>
    public abstract class CobraCommand<TInput, TResult> : BaseNetworkCommand
        where TInput : CobraNetworkSerializedObject, new()
        where TResult : CobraNetworkSerializedObject, new()
    {
        public TInput Input { get; set; }
        public TResult State { get; set; }

        public abstract GameNetworkMessageType Id { get; } 

        /// <summary>
        /// Input and state are created up front, so a new command never holds null parts; this
        /// relies on the new() constraints.
        /// </summary>
        protected CobraCommand()
        {
            Input = new TInput();
            State = new TResult();
        }
    }
}
