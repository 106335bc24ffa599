/*
 * Wraps each meta-server call. It builds a request stamped with the session token saved at login,
 * hands it to MetaServerCommunicator, and relays the response to the caller's callback. Login has
 * to succeed first, because until then `_sessionToken` is still null and every request carries
 * that. Some successful responses also raise static events for other listeners, and the upgrade
 * and chest-reprocess handlers update PlayerMetaStateClientManager before the callback runs. All
 * state is static and shared across the process: the login response, token, platform, new-session
 * flag and the matchmaking-in-progress flag.
 */
using System;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Social.Data.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;

namespace Assets.Scripts.Networking.Meta
{
	public static class MetaServerWrapper
	{
		/// <summary>
		/// Assigned on each successful login. The public setter lets other code replace it.
		/// </summary>
		public static LoginResponse LoginResponse { get; set; }
		/// <summary>
		/// Set when a matchmaking request starts. It is cleared only inside the response handler,
		/// after the caller's callback has run.
		/// </summary>
		public static bool IsConnectingToGameServer { get; private set; }

		/// <summary>
		/// NameSet, LoggedIn, UnlockChest, OpenedChest and OpenedChestWithGems fire only when both
		/// the transport status and the response body report IsOk. GotFriends checks only the
		/// transport status, and PurchasedInnerPackage checks neither.
		/// </summary>
		public static event Action<string> NameSet;
		public static event Action<LoginResponse> LoggedIn;
		public static event Action<OpenChestResponse> OpenedChest;
		public static event Action<OpenedArmyChestWithGemsData, OpenChestResponse> OpenedChestWithGems;
		public static event Action<InternalStorePackageData, BuyInnerPackageResponse> PurchasedInnerPackage;
		public static event Action<int> UnlockChest;
		public static event Action<GetFriendsDataResponse> GotFriends;
		/// <summary>
		/// Sent with every login and cleared on the first successful one. So only logins before the
		/// first success report a new session.
		/// </summary>
		private static bool _isNewSession = true;
		/// <summary>
		/// Captured from the login response and passed into the constructor of every later request.
		/// </summary>
		private static string _sessionToken;
		/// <summary>
		/// Copied from the login request so that transaction requests report the same platform.
		/// Before any login it holds the enum's default value.
		/// </summary>
		private static PlatformType _platform;

		public static void Login(string pushToken, Action<Response<LoginResponse>> loginCallback)
		{
			var udid = SystemInfo.deviceUniqueIdentifier;
			// Timezone keeps only the whole-hour component of the UTC offset. For example,
			// UTC+5:30 sends 5 and UTC−3:30 sends −3.
			var loginRequest = new LoginRequest
			{
				IdType = IdType.UDID,
				ExternalId = udid,
				Platform = PlatformType.Android,
				GameVersion = StaticConfigurationManager.SharedConfiguration.GameVersion,
				Timezone = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours,
				DeviceToken = pushToken,
				IsNewSession = _isNewSession
			};

			// Stored before the request is sent, so it is kept even if the login fails.
			_platform = loginRequest.Platform;

			MetaServerCommunicator.Login(loginRequest,
				response =>
				{
					// Requires both the transport result and the server's own status to be OK
					// before any state changes.
					if (response.IsOk && response.ResponseData.IsOk)
					{
						// An empty token is only logged. It is still stored below, and login
						// continues as a success.
						if (string.IsNullOrEmpty(response.ResponseData.SessionToken))
						{
							Debug.LogError("Received NULL session token from server");
						}
						// The token and response are stored before LoggedIn fires, so handlers can
						// already issue requests with the new token.
						_isNewSession = false;
						LoginResponse = response.ResponseData;

						_sessionToken = response.ResponseData.SessionToken;

						LoggedIn.SafeInvoke(LoginResponse);
					}
					// The caller's callback runs for failures too, and on success it runs after
					// LoggedIn.
					loginCallback.SafeInvoke(response);
				}
			);
		}

		public static void SetName(string selectedName, Action<Response<BaseResponse>> setNameCallback)
		{
			var setNameRequest = new SetNameRequest(_sessionToken)
			{
				Name = selectedName
			};

			MetaServerCommunicator.SetName(setNameRequest,
				response =>
				{
					// Unlike Login, the caller's callback runs before the NameSet event.
					setNameCallback.SafeInvoke(response);
					if (response.IsOk && response.ResponseData.IsOk)
					{
						NameSet.SafeInvoke(selectedName);
					}
				}
			);
		}

		public static void GetGlobalLeaderboards(Action<Response<GetGlobalLeaderboardsResponse>> callback)
		{
			var meaningfulRequest = new BaseUserRequest(_sessionToken);

			MetaServerCommunicator.GetGlobalLeaderboards(meaningfulRequest, callback);
		}

		public static void UnlockArmyChest(int index, Action<Response<UnlockArmyChestResponse>> unlockChestCallback)
		{
			var unlockChestRequest = new ArmyChestRequest(_sessionToken)
			{
				Index = index
			};

			MetaServerCommunicator.UnlockArmyChest(unlockChestRequest, 
				response =>
				{
					unlockChestCallback.SafeInvoke(response);
					if (response.IsOk && response.ResponseData.IsOk)
					{
						// The event carries the index the caller passed in, not anything from the
						// server response.
						UnlockChest.SafeInvoke(index);
					}
				}
			);
		}

        public static void OpenArmyChest(int index, Action<Response<OpenChestResponse>> openChestCallback)
		{
			// Uses the same ArmyChestRequest shape as unlocking; only the communicator endpoint
			// differs.
			var unlockChestRequest = new ArmyChestRequest(_sessionToken)
			{
				Index = index
			};

			MetaServerCommunicator.OpenChest(unlockChestRequest,
				response =>
				{
					openChestCallback.SafeInvoke(response);
					if (response.IsOk && response.ResponseData.IsOk)
					{
						OpenedChest.SafeInvoke(response.ResponseData);
					}
				}
			);
		}

        public static void OpenArmyChestWithGems(OpenedArmyChestWithGemsData openedArmyChestWithGemsData, Action<Response<OpenChestResponse>> openChestCallback)
        {
            // Only the index goes to the server.
            var unlockChestRequest = new ArmyChestRequest(_sessionToken)
            {
                Index = openedArmyChestWithGemsData.Index
            };

            MetaServerCommunicator.OpenArmyChestWithGems(unlockChestRequest,
                response =>
                {
                    openChestCallback.SafeInvoke(response);
                    if (response.IsOk && response.ResponseData.IsOk)
                    {
                        // The caller's original data object is forwarded alongside the server
                        // response.
                        OpenedChestWithGems.SafeInvoke(openedArmyChestWithGemsData, response.ResponseData);
                    }
                }
            );
        }

        public static void OpenFreeChest(Action<Response<OpenFreeChestResponse>> openChestCallback)
        {
            MetaServerCommunicator.OpenFreeChest(new BaseUserRequest(_sessionToken),
                response =>
                {
                    openChestCallback.SafeInvoke(response);
                    if (response.IsOk && response.ResponseData.IsOk)
                    {
                        // Free, crown and monster chest responses all raise OpenedChest. This
                        // compiles only because each converts to OpenChestResponse, and
                        // subscribers receive them through that type.
                        OpenedChest.SafeInvoke(response.ResponseData);
                    }
                }
            );
        }

        public static void OpenCrownChest(Action<Response<OpenCrownChestResponse>> openChestCallback)
        {
            // The crown chest is opened through the communicator's mutation-chest endpoint.
            MetaServerCommunicator.OpenMutationChest(new BaseUserRequest(_sessionToken),
                response =>
                {
                    openChestCallback.SafeInvoke(response);
                    if (response.IsOk && response.ResponseData.IsOk)
                    {
                        OpenedChest.SafeInvoke(response.ResponseData);
                    }
                }
            );
        }

		public static void GetChestDetails(int chestType, Action<Response<GetChestDetailsResponse>> detailsResponse)
		{
            var chestDetailsRequest = new GetChestDetailsRequest(_sessionToken)
            {
                ChestType = chestType
            };
			// The callback is passed straight through, so no event or state update follows.
			MetaServerCommunicator.GetChestDetails(chestDetailsRequest, detailsResponse);
		}

        public static void OpenMonsterChest(Action<Response<OpenMonsterChestResponse>> openChestCallback)
        {
            MetaServerCommunicator.OpenMonsterChest(new BaseUserRequest(_sessionToken),
                response =>
                {
                    openChestCallback.SafeInvoke(response);
                    if (response.IsOk && response.ResponseData.IsOk)
                    {
                        OpenedChest.SafeInvoke(response.ResponseData);
                    }
                }
            );
        }

		public static void UpdateEquippedItemsForUnitType(UnitType unitType)
		{
			// Reads the client-side equipment for the unit. A null result means nothing is sent to
			// the server.
			var unitItems = PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(unitType);
			if(unitItems == null)
			{
				return;
			}
			// Each ability becomes an Equipment whose slot is its array position. For example,
			// abilities [A, B] become ("A", 0) and ("B", 1).
			var equippedItems = new Equipment[unitItems.Abilities.Length];
			for (var i = 0; i < unitItems.Abilities.Length; i++)
			{
				equippedItems[i] = new Equipment(unitItems.Abilities[i].ToString(), i);
			}

			var setEquippedItemsRequest = new SetEquippedItemsRequest(_sessionToken)
			{
				UnitType = unitType,
				Equipments = equippedItems
			};

			// A null callback is passed, so the server's answer is never seen here.
			MetaServerCommunicator.SetEquippedItems(setEquippedItemsRequest, null);
		}

		public static void UpgradeItem(AbilityType itemId, Action<Response<UpgradeItemResponse>> callback)
		{
			var upgradeItemRequest = new UpgradeItemRequest(_sessionToken)
			{
				ItemId = itemId.ToString()
			};

			MetaServerCommunicator.UpgradeItem(upgradeItemRequest, 
				response =>
				{
					// Client state is updated before the callback, so the callback already sees
					// the upgraded player data.
					HandleUpgradeItemResponse(response);
					callback.SafeInvoke(response);
				}
			);
		}

		private static void HandleUpgradeItemResponse(Response<UpgradeItemResponse> response)
		{
			// A failed transport or a non-OK body leaves client state untouched.
			if(response.IsOk == false || response.ResponseData.IsOk == false)
			{
				return;
			}
			var data = response.ResponseData;

			var playerMetaStateClientManager = PlayerMetaStateClientManager.ClientInstance;
            // Player data is replaced first, then the upgrade message is applied on top of it.
            playerMetaStateClientManager.UpdatePlayerData(data.PlayerData);
			playerMetaStateClientManager.UpdateByUpgradeMessage(data);
		}
		
		public static void GetGameServerToConnect(bool ignoreGamelift, Action<Response<MatchmakingResponse>> callback)
		{
			// Raised before the request leaves, so it reads true for the whole round trip.
			IsConnectingToGameServer = true;
			var request = new GetGameServerToConnectRequest(_sessionToken)
			{
				IgnoreGl = ignoreGamelift,
				Version = StaticConfigurationManager.SharedConfiguration.GameVersion.ToString()
			};

			MetaServerCommunicator.GetGameServerToConnect(request,
				response =>
				{
					callback.SafeInvoke(response);
					// Cleared after the callback, so code running inside the callback still sees
					// true.
					IsConnectingToGameServer = false;
				}
			);
		}

		public static void StartTransaction(string internalCode, Action<Response<StartTransactionResponse>> callback)
		{
			// Platform comes from the last login attempt, not from the current device.
			var request = new StartTransactionRequest(_sessionToken)
			{
				InternalCode = internalCode,
				Platform = _platform
			};

			MetaServerCommunicator.StartTransaction(request, callback);
		}

		public static void ProcessTransaction(MideRel.Billing.ProductObject.TransactionProduct product, Action<Response<ProcessTransactionResponse>> callback)
		{
			// The transaction id is taken from the product's ExtraInfo, together with the receipt
			// and its signature.
			var request = new ProcessTransactionRequest(_sessionToken)
			{
				TransactionId = product.ExtraInfo,
				ReceiptData = product.ReceiptData,
				ReceiptSignature = product.ReceiptSignature,
				Platform = _platform
			};

			MetaServerCommunicator.ProcessTranscation(request, callback);
		}

		public static void CancelTransaction(MideRel.Billing.ProductObject.TransactionProduct product, Action<Response<BaseResponse>> callback)
		{
			// Cancels by the same ExtraInfo-derived transaction id that ProcessTransaction sends.
			var request = new CancelTransactionRequest(_sessionToken)
			{
				TransactionId = product.ExtraInfo
			};
			MetaServerCommunicator.CancelTransaction(request, callback);
		}

		public static void BuyInnerPackage(InternalStorePackageData internalStorePackageData, Action<Response<BuyInnerPackageResponse>> callback)
		{
			var request = new BuyInnerPackageRequest(_sessionToken)
			{
				PackageId = internalStorePackageData.Id
			};

			MetaServerCommunicator.BuyInnerPackage(request, 
				response =>
				{
					callback.SafeInvoke(response);
					// No IsOk check gates this event; subscribers get response.ResponseData
					// whatever its status.
					PurchasedInnerPackage.SafeInvoke(internalStorePackageData, response.ResponseData);
				}
			);
		}

		public static void BuySpecialOfferPackage(InternalStorePackageData internalStorePackageData, Action<Response<BuyInnerPackageResponse>> callback)
		{
			var request = new BuyInnerPackageRequest(_sessionToken)
			{
				PackageId = internalStorePackageData.Id
			};

			// Same request type and same PurchasedInnerPackage event as BuyInnerPackage; only the
			// endpoint differs.
			MetaServerCommunicator.BuySpecialOfferPackage(request, 
				response =>
				{
					callback.SafeInvoke(response);
					PurchasedInnerPackage.SafeInvoke(internalStorePackageData, response.ResponseData);
				}
			);
		}

		public static void ReprocessSpecialOffersStore(Action<Response<ReprocessSpecialOffersStoreResponse>> callback)
		{
			var request = new BaseUserRequest(_sessionToken);
			MetaServerCommunicator.ReprocessSpecialOfferStore(request, callback);
		}

		public static void ReprocessChests(Action<Response<ReprocessChestsResponse>> callback)
		{
			var request = new BaseUserRequest(_sessionToken);
			MetaServerCommunicator.ReprocessChests(request, 
				response =>
				{
					// Chest state is refreshed before the callback runs.
					HandleReprocessChestsResponse(response);
					callback.SafeInvoke(response);
				}
			);
		}

		public static void UpdateTutorialPhase(int? lobbyTutorialPhase, int? gameTutorialPhase, Action<Response<UpdateTutorialPhaseResponse>> callback)
		{
			// Either phase may be null; both are placed in the request as given.
			var updateTutorialPhaseRequest = new UpdateTutorialPhaseRequest(_sessionToken)
			{
				GamePhase = gameTutorialPhase,
				LobbyPhase = lobbyTutorialPhase
			};

			MetaServerCommunicator.UpdateTutorialPhase(updateTutorialPhaseRequest, callback);
		}

		private static void HandleReprocessChestsResponse(Response<ReprocessChestsResponse> response)
		{
			// Failure on either level skips the chest update.
			if(response.IsOk == false || response.ResponseData.IsOk == false)
			{
				return;
			}
			var data = response.ResponseData;
			// Free, monster and crown chests plus the chest list are handed over together in one
			// static update.
			PlayerMetaStateClientManager.UpdateChests(data.FreeChest, data.MonsterChest, data.CrownChest, data.Chests);
		}

		public static void JoinFriendSession(string friendId, Action<Response<JoinFriendResponse>> callback)
		{
			// The ignore-GameLift flag is the inverse of the shared GameLiftEnabled setting,
			// whereas the matchmaking and squad calls take it from the caller.
			var request = new JoinFriendRequest(_sessionToken, friendId, !StaticConfigurationManager.SharedConfiguration.GameLiftEnabled, StaticConfigurationManager.SharedConfiguration.GameVersion.ToString());
			MetaServerCommunicator.JoinFriendSession(request, callback);
		}

		public static void InviteFriendToSquad(string friendId, Action<Response<InviteFriendToSquadResponse>> callback)
		{
			var request = new BaseFriendInteractionRequest(_sessionToken, friendId);
			MetaServerCommunicator.InviteFriendToSquad(request, callback);
		}

		public static void RespondToFriendRequest(string friendId, FriendRequestActionType response, Action<Response<RespondFriendRequestResponse>> callback)
		{
			var request = new RespondFriendRequestRequest(_sessionToken, friendId, response);
			MetaServerCommunicator.RespondToFriendRequest(request, callback);
		}

		public static void HandleSquadRequest(string friendId, RealtimeSquadDataType response, bool ignoreGamelift, Action<Response<JoinFriendResponse>> callback)
		{
			// Carries the caller's choice of response type and GameLift flag, plus the game
			// version string.
			var request = new HandleSquadInviteRequest(_sessionToken, friendId, response, ignoreGamelift, StaticConfigurationManager.SharedConfiguration.GameVersion.ToString());
			MetaServerCommunicator.HandleSquadRequest(request, callback);
		}

		public static void GetFriends(Action<Response<GetFriendsDataResponse>> callback)
		{
			var request = new BaseUserRequest(_sessionToken);
			MetaServerCommunicator.GetFriends(request, response =>
			{
				// Only the transport status is checked here. GotFriends fires even when the body
				// reports an error, and it fires before the caller's callback.
				if(response.IsOk)
				{
					GotFriends.SafeInvoke(response.ResponseData);
				}
				callback.SafeInvoke(response);
			});
		}
	}
}
