/*
 * Gives the whole program one static gateway to the meta server. The static constructor reads
 * ClientConfiguration, builds the URL from the endpoint and its version, creates a single
 * GameServerCommunicator that InternalMetaServerWrapper also uses, and re-raises that
 * communicator's send, response and error notifications as this class's public events. Each public
 * method pairs a request type with a fixed endpoint name and passes the request and callback
 * straight through. Login is the only method that checks its input. The constructor runs before
 * any member is first touched, so the configuration has to be readable by then.
 */
using System;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.ServerComms.EventArguments;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;

public static class MetaServerCommunicator
{
    /// <summary>
    /// Internal so that server-side wrappers in the same assembly can send requests through the
    /// same instance and the same event forwarding.
    /// </summary>
    internal static readonly GameServerCommunicator GameServerCommunicator;

    /// <summary>
    /// Subscribers receive the same ServerResponse object that the communicator produced; these
    /// three events are the only outward view of its traffic.
    /// </summary>
    public static event Action<ServerResponse> Error;
    public static event Action<ServerResponse> ReceivedResponse;
    public static event Action<ServerRequestEventArgs> SendRequest;

    /// <summary>
    /// Runs once, on first access to any static member. If reading the configuration throws, the
    /// runtime raises TypeInitializationException, and every later use of this class fails for the
    /// rest of the app domain.
    /// </summary>
    static MetaServerCommunicator()
    {
        ConfigurationManager configurationManager =
            new ConfigurationManager(ConfigurationSettings.Instance.Data);

        ClientConfiguration clientConfiguration =
            configurationManager.GetConfiguration<ClientConfiguration>();

        // Nothing is inserted between the endpoint and the version, so the separator comes from
        // the endpoint's own ending. An endpoint "meta/" with version 3 gives "meta/v3", while
        // "meta" with version 3 gives "metav3".
        string metaServerUrl =
            string.Format("{0}v{1}", clientConfiguration.MetaServerEndpoint, clientConfiguration.EndpointVersion);

        GameServerCommunicator = new GameServerCommunicator(metaServerUrl, null);
        // Subscribed once and never removed, so forwarding lasts as long as the process does. The
        // handlers are static and hold no instance alive.
        GameServerCommunicator.OnSendRequest += OnSendRequest;
        GameServerCommunicator.OnReceivedResponse += OnReceivedResponse;
        GameServerCommunicator.OnError += OnError;
    }

    /// <summary>
    /// Goes through the SafeInvoke extension rather than Error(...). An extension method receives
    /// the delegate as an argument, so the call can be made even when nobody has subscribed and
    /// Error is null.
    /// </summary>
    private static void OnError(ServerResponse serverResponse)
    {
        Error.SafeInvoke(serverResponse, true);
    }

    private static void OnReceivedResponse(ServerResponse serverResponse)
    {
        ReceivedResponse.SafeInvoke(serverResponse, true);
    }

    private static void OnSendRequest(ServerRequestEventArgs serverRequestEventArgs)
    {
        SendRequest.SafeInvoke(serverRequestEventArgs, true);
    }

    /// <summary>
    /// A null request returns silently and the callback is never invoked, so a caller waiting on it
    /// gets no reply. No other method here makes this check.
    /// </summary>
    public static void Login(LoginRequest request, Action<Response<LoginResponse>> callback)
    {
        if (request == null)
        {
            return;
        }

        GameServerCommunicator.SendRequest("login", request, callback);
    }

    /// <summary>
    /// The matchmaking result comes back as MatchmakingResponse, not a type named after the method.
    /// </summary>
    public static void GetGameServerToConnect(GetGameServerToConnectRequest request, Action<Response<MatchmakingResponse>> callback)
    {
        GameServerCommunicator.SendRequest("matchmake", request, callback);
    }

    public static void SetName(SetNameRequest request, Action<Response<BaseResponse>> callback)
    {
        GameServerCommunicator.SendRequest("set_name", request, callback);
    }

    public static void UpgradeItem(UpgradeItemRequest request, Action<Response<UpgradeItemResponse>> callback)
    {
        GameServerCommunicator.SendRequest("upgrade_item", request, callback);
    }

    public static void UnlockArmyChest(ArmyChestRequest request, Action<Response<UnlockArmyChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("open_chest", request, callback);
    }

    /// <summary>
    /// Shares its request and response types with OpenChest. The two differ only in the endpoint,
    /// "force_claim_chest" versus "claim_chest", so the server decides which claim rules apply.
    /// </summary>
    public static void OpenArmyChestWithGems(ArmyChestRequest request, Action<Response<OpenChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("force_claim_chest", request, callback);
    }

    public static void OpenChest(ArmyChestRequest request, Action<Response<OpenChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("claim_chest", request, callback);
    }

    /// <summary>
    /// OpenFreeChest and OpenMonsterChest take only a BaseUserRequest, so the server picks the
    /// chest from the user alone.
    /// </summary>
    public static void OpenFreeChest(BaseUserRequest request, Action<Response<OpenFreeChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("claim_free_chest", request, callback);
    }

    /// <summary>
    /// The method name and the endpoint differ: this posts to "claim_crown_chest" and expects
    /// OpenCrownChestResponse.
    /// </summary>
    public static void OpenMutationChest(BaseUserRequest request, Action<Response<OpenCrownChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("claim_crown_chest", request, callback);
    }

    public static void GetChestDetails(GetChestDetailsRequest request,
        Action<Response<GetChestDetailsResponse>> callback)
    {
        GameServerCommunicator.SendRequest("get_chest_details", request, callback);
    }

    public static void GetGlobalLeaderboards(BaseUserRequest request,
        Action<Response<GetGlobalLeaderboardsResponse>> callback)
    {
        GameServerCommunicator.SendRequest("get_global_leaderboard", request, callback);
    }

    public static void OpenMonsterChest(BaseUserRequest request, Action<Response<OpenMonsterChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("claim_monster_chest", request, callback);
    }

    public static void SetEquippedItems(SetEquippedItemsRequest request, Action<Response<BaseResponse>> callback)
    {
        GameServerCommunicator.SendRequest("set_equipped_items", request, callback);
    }

    /// <summary>
    /// Start, process and cancel are separate calls with their own request types. Keeping them in
    /// order, and passing whatever the start response identifies, is left to the caller.
    /// </summary>
    public static void StartTransaction(StartTransactionRequest request,
        Action<Response<StartTransactionResponse>> callback)
    {
        GameServerCommunicator.SendRequest("start_transaction", request, callback);
    }

    public static void ProcessTranscation(ProcessTransactionRequest request,
        Action<Response<ProcessTransactionResponse>> callback)
    {
        GameServerCommunicator.SendRequest("process_transaction", request, callback);
    }

    public static void CancelTransaction(CancelTransactionRequest request, Action<Response<BaseResponse>> callback)
    {
        GameServerCommunicator.SendRequest("cancel_transaction", request, callback);
    }

    public static void BuyInnerPackage(BuyInnerPackageRequest request,
        Action<Response<BuyInnerPackageResponse>> callback)
    {
        GameServerCommunicator.SendRequest("buy_inner_package", request, callback);
    }

    /// <summary>
    /// Uses the same request and response types as BuyInnerPackage, and only the endpoint name
    /// tells the two purchases apart.
    /// </summary>
    public static void BuySpecialOfferPackage(BuyInnerPackageRequest request,
        Action<Response<BuyInnerPackageResponse>> callback)
    {
        GameServerCommunicator.SendRequest("buy_special_offer_package", request, callback);
    }

    public static void ReprocessSpecialOfferStore(BaseUserRequest request,
        Action<Response<ReprocessSpecialOffersStoreResponse>> callback)
    {
        GameServerCommunicator.SendRequest("reprocess_special_offer_packages", request, callback);
    }

    public static void ReprocessChests(BaseUserRequest request, Action<Response<ReprocessChestsResponse>> callback)
    {
        GameServerCommunicator.SendRequest("reprocess_chests", request, callback);
    }

    /// <summary>
    /// JoinFriendSession and HandleSquadRequest both answer with JoinFriendResponse, so a squad
    /// reply is read like a join result.
    /// </summary>
    public static void JoinFriendSession(JoinFriendRequest request,
        Action<Response<JoinFriendResponse>> callback)
    {
        GameServerCommunicator.SendRequest("join_to_friend", request, callback);
    }

    public static void InviteFriendToSquad(BaseFriendInteractionRequest request,
        Action<Response<InviteFriendToSquadResponse>> callback)
    {
        GameServerCommunicator.SendRequest("squad_invite", request, callback);
    }

    /// <summary>
    /// Replies to a friend request on the "friend_request_message" endpoint, with the answer
    /// carried in the request object.
    /// </summary>
    public static void RespondToFriendRequest(RespondFriendRequestRequest request,
        Action<Response<RespondFriendRequestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("friend_request_message", request, callback);
    }

    public static void GetFriends(BaseUserRequest request, Action<Response<GetFriendsDataResponse>> callback)
    {
        GameServerCommunicator.SendRequest("get_friends", request, callback);
    }

    public static void HandleSquadRequest(HandleSquadInviteRequest request, Action<Response<JoinFriendResponse>> callback)
    {
        GameServerCommunicator.SendRequest("squad_message", request, callback);
    }

    /// <summary>
    /// The tutorial phase update follows the same pass-through pattern, with the new phase carried
    /// in the request.
    /// </summary>
    public static void UpdateTutorialPhase(UpdateTutorialPhaseRequest request,
        Action<Response<UpdateTutorialPhaseResponse>> callback)
    {
        GameServerCommunicator.SendRequest("update_tutorial_phase", request, callback);
    }
}
