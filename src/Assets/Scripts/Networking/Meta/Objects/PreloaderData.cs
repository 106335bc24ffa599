using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using MideRel.ServerComms.GameServerComms;
using RSG;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// What the preloader asks the meta server before logging in: whether the game is under
    /// maintenance.
    /// </summary>
    public class PreloaderData : BaseResponse
    {
        public bool IsMaintaneceMode { get; set; }

        /// <summary>
        /// Resolves with the meta server's answer. A failed request resolves with no maintenance,
        /// so the login that follows reports the failure to the player.
        /// </summary>
        public static IPromise<PreloaderData> LoadData()
        {
            var promise = new Promise<PreloaderData>();
            MetaServerCommunicator.GameServerCommunicator.SendRequest("get_preloader_data", new BaseUserRequest(null),
                (Response<PreloaderData> response) =>
                    promise.Resolve(response.IsOk && response.ResponseData.IsOk ? response.ResponseData : new PreloaderData()));
            return promise;
        }
    }
}
