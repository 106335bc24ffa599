/*
 * Runs a tutorial made of two tracks, game phases and lobby phases, each advanced one step at a
 * time. Starting a flow picks the next phase from the current one, raises the matching started
 * event and fires that phase's trigger on a freshly rebound Animator. Finishing a phase reports it
 * to the meta server, and the response callback raises the completed event and decides what runs
 * next. Phase state is static, so InitializeTutorialPhases must seed it before any flow starts.
 * When both tracks reach Completed, TutorialCompleted fires and the tutorial is switched off.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using GameServerComms = MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Tutorial {
	[RequireComponent(typeof(Animator))]
	public class TutorialFlowManager : MonoSingleton<TutorialFlowManager> {
		/// <summary>
		/// A nonzero value under this PlayerPrefs key records that TutorialStarted has already been
		/// raised on this device, so the first-time event fires once.
		/// </summary>
		const string TUTORIAL_STARTED_PREF_KEY = "TUTORIAL_STARTED";

		const string TUTORIAL_ERROR_TITLE = "Something bad happend...";
		const string TUTORIAL_MESSAGE_BODY = "Unable to complete tutorial. Please press OK to refresh the game";
		const string TUTORIAL_MESSAGE_NAME = "Tutorial completion error";


		/// <summary>
		/// Holds trigger hashes for the lobby phases that play an animation. New and Completed have
		/// no entry; StartLobbyFlow returns before the lookup on Completed.
		/// </summary>
		static readonly Dictionary<LobbyTutorialPhase, int> TutorialLobbyPhaseAnimatorHashes =
			new Dictionary<LobbyTutorialPhase, int> {
				{ LobbyTutorialPhase.UnlockTutorialChest, Animator.StringToHash("Lobby Phase 1.1") },
				{ LobbyTutorialPhase.UpgradeAbility, Animator.StringToHash("Lobby Phase 1.2") },
				{ LobbyTutorialPhase.UnlockMonsterChest, Animator.StringToHash("Lobby Phase 1.3") },
				{ LobbyTutorialPhase.WaitingForGamePhaseCompletion, Animator.StringToHash("Lobby Phase 1.4") }
			};

		/// <summary>
		/// Holds trigger hashes for the game phases. StartGameFlow returns before the lookup when
		/// the next phase is Completed, and GetNextGamePhase never yields New.
		/// </summary>
		static readonly Dictionary<GameTutorialPhase, int> TutorialGamePhaseAnimatorHashes =
			new Dictionary<GameTutorialPhase, int> {
				{ GameTutorialPhase.PlaySoldier, Animator.StringToHash("Game Phase 1") },
				{ GameTutorialPhase.PlayHelicopter, Animator.StringToHash("Game Phase 2") },
				{ GameTutorialPhase.DefendCity, Animator.StringToHash("Game Phase 3") },
				{ GameTutorialPhase.PlayMonster, Animator.StringToHash("Game Phase 4") }
			};

		/// <summary>
		/// Holds step-level trigger hashes for advancing, failing or stopping a step on the
		/// controller Animator.
		/// </summary>
		public static readonly Dictionary<TutorialTriggerType, int> TutorialStepTriggerAnimatorHashes =
			new Dictionary<TutorialTriggerType, int> {
				{ TutorialTriggerType.Advance, Animator.StringToHash("AdvanceStep") },
				{ TutorialTriggerType.Fail, Animator.StringToHash("FailStep") },
				{ TutorialTriggerType.Stop, Animator.StringToHash("StopTutorial") }
			};

		public const string TutorialPlayerName = " ";

		/// <summary>
		/// Disabled in InternalInit and enabled only when a flow starts, so no tutorial sequence
		/// plays before then. TryStopTutorialFlow disables it again.
		/// </summary>
		Animator _controllerAnimator;

		readonly TutorialDataManager _tutorialDataManager = new TutorialDataManager();

		/// <summary>
		/// Static, so the phase is shared by every instance and is read by static helpers such as
		/// GetTutorialSegment.
		/// </summary>
		public static GameTutorialPhase CurrentTutorialGamePhase { get; private set; }
		public static LobbyTutorialPhase CurrentTutorialLobbyPhase { get; private set; }

		public event Action<GameTutorialPhase> GamePhaseCompleted;
		public event Action<GameTutorialPhase> GamePhaseStarted;
		public event Action<LobbyTutorialPhase> LobbyPhaseCompleted;
		public event Action<LobbyTutorialPhase> LobbyPhaseStarted;
		public event Action TutorialStarted;
		public event Action TutorialCompleted;

		/// <summary>
		/// Static, so listeners can subscribe before the singleton exists. InternalInit raises it
		/// and InternalOnDestroy clears it.
		/// </summary>
		public static event Action Initialized;

		public TutorialDataManager TutorialDataManager { get { return _tutorialDataManager; } }

		public static bool IsTutorialActive { get; private set; }
		public static bool DebugMode { get; private set; }

		/// <summary>
		/// Example: with the tutorial active and the lobby at UpgradeAbility, this returns false.
		/// With the tutorial inactive, it returns true whatever the phases are.
		/// </summary>
		public static bool IsPlayButtonActive {
			get {
				// Hide the play button while the tutorial is active and either the ability upgrade phase is running
				// or the game tutorial has been completed
				return !(IsTutorialActive && (CurrentTutorialLobbyPhase == LobbyTutorialPhase.UpgradeAbility ||
				                              CurrentTutorialGamePhase == GameTutorialPhase.Completed));
			}
		}

		/// <summary>
		/// A track left at New makes the next Start*Flow call begin at that track's first phase.
		/// </summary>
		public static void InitializeTutorialPhases(LobbyTutorialPhase lobbyTutorialPhase,
		                                            GameTutorialPhase gameTutorialPhase) {
			CurrentTutorialGamePhase = gameTutorialPhase;
			CurrentTutorialLobbyPhase = lobbyTutorialPhase;
		}

		/// <summary>
		/// When the client configuration disables the tutorial, the call is ignored entirely,
		/// disabling included. Disabling also clears DebugMode and unloads the scene at build index
		/// 5, which enabling loads additively.
		/// </summary>
		public static void SetTutorial(bool enableTutorial, bool debugMode = false) {
			if(!StaticConfigurationManager.ClientConfiguration.TutorialEnabled) {
				return;
			}

			IsTutorialActive = enableTutorial;
			DebugMode = enableTutorial ? debugMode : false;

			if(enableTutorial) {
				SceneUtil.TryLoadSceneAdditive(5, false);
				return;
			}

			SceneManager.UnloadSceneAsync(5);
		}

		protected override void InternalInit() {
			_controllerAnimator = GetComponent<Animator>();
			_controllerAnimator.enabled = false;

			Initialized.SafeInvoke(true);
		}

		/// <summary>
		/// Drops every subscriber, the static Initialized included, so later raises reach no
		/// handler attached before destruction.
		/// </summary>
		protected override void InternalOnDestroy() {
			GamePhaseCompleted = null;
			GamePhaseStarted = null;
			LobbyPhaseCompleted = null;
			LobbyPhaseStarted = null;
			Initialized = null;
			TutorialStarted = null;
			TutorialCompleted = null;
		}

		/// <summary>
		/// Restores the top bar timer and the armory buttons before the error checks, so they come
		/// back even when the request failed.
		/// </summary>
		void OnGamePhaseCompleted(GameServerComms.Response<UpdateTutorialPhaseResponse> response) {
			MonoSingleton<MetaTopBarUIManager>.instance.SetTimerTextVisibility(true);
			MonoSingleton<ArmoryUiManager>.instance.SetAbilityDisplayButtonsVisibility(true);
			MonoSingleton<ArmoryUiManager>.instance.SetSelectButtonInteractability(true);

			if(!response.IsOk) {
				Debug.LogErrorFormat("HTTP error: {0} {1}", response.ServerResponse.ResponseStatus,
				                     response.ServerResponse.ErrorMessage);

				PromptTutorialErrorPopup();
				return;
			}

			if(!response.ResponseData.IsOk) {
				Debug.LogErrorFormat("Server error: {0} {1}", response.ResponseData.StatusCode,
				                     response.ResponseData.Error);

				PromptTutorialErrorPopup();
				return;
			}

			GamePhaseCompleted.SafeInvoke(CurrentTutorialGamePhase);

			// PlaySoldier and PlayHelicopter return to the preloader scene. DefendCity waits for
			// the tutorial sequence. New does nothing.
			switch(CurrentTutorialGamePhase) {
				case GameTutorialPhase.PlaySoldier:
				case GameTutorialPhase.PlayHelicopter:
					Scenes.ReturnToPeloaderScene();
					break;
				case GameTutorialPhase.DefendCity:
					// Lobby tutorial popup is called from within the tutorial sequence
					break;
				case GameTutorialPhase.PlayMonster:
					// Example: PlayMonster finishes, the phase becomes Completed and is reported
					// again. The callback then lands in the Completed case and ends the tutorial
					// if the lobby track is also Completed.
					CurrentTutorialGamePhase = GameTutorialPhase.Completed;
					CompleteCurrentGamePhase();
					break;
				case GameTutorialPhase.Completed:
					if(CurrentTutorialLobbyPhase == LobbyTutorialPhase.Completed) {
						CompleteTutorial();
					}
					break;
				case GameTutorialPhase.New:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Mirrors OnGamePhaseCompleted for the lobby track, but restores no UI before the error
		/// checks.
		/// </summary>
		void OnLobbyPhaseCompleted(GameServerComms.Response<UpdateTutorialPhaseResponse> response) {
			if(!response.IsOk) {
				Debug.LogErrorFormat("HTTP error: {0} {1}", response.ServerResponse.ResponseStatus,
				                     response.ServerResponse.ErrorMessage);

				PromptTutorialErrorPopup();
				return;
			}

			if(!response.ResponseData.IsOk) {
				Debug.LogErrorFormat("Server error: {0} {1}", response.ResponseData.StatusCode,
				                     response.ResponseData.Error);

				PromptTutorialErrorPopup();
				return;
			}

			LobbyPhaseCompleted.SafeInvoke(CurrentTutorialLobbyPhase);

			switch(CurrentTutorialLobbyPhase) {
				case LobbyTutorialPhase.UnlockTutorialChest:
					// Example: UnlockTutorialChest completes and StartLobbyFlow moves to
					// UpgradeAbility.
					StartLobbyFlow();
					break;
				case LobbyTutorialPhase.UpgradeAbility:
					MonoSingleton<LobbyUI>.instance.SetPlayButton(true);

					// The next phase is UnlockMonsterChest or WaitingForGamePhaseCompletion,
					// depending on HasMonsterChest.
					StartLobbyFlow();
					break;
				case LobbyTutorialPhase.UnlockMonsterChest:
					// Follows the same pattern as the game track: mark Completed, report it, and
					// let the Completed case check the other track.
					CurrentTutorialLobbyPhase = LobbyTutorialPhase.Completed;
					CompleteCurrentLobbyPhase();
					break;
				case LobbyTutorialPhase.Completed:
					if(CurrentTutorialGamePhase == GameTutorialPhase.Completed) {
						CompleteTutorial();
					}
					break;
				case LobbyTutorialPhase.New:
				case LobbyTutorialPhase.WaitingForGamePhaseCompletion:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The popup has no close button, so confirming it, which returns to the preloader scene,
		/// is the way to dismiss it.
		/// </summary>
		void PromptTutorialErrorPopup() {
			var request = new BasicTextPopupRequest(TUTORIAL_ERROR_TITLE, TUTORIAL_MESSAGE_BODY,
			                                        PopupButtonType.Confirm, TUTORIAL_MESSAGE_NAME) {
				                                        HasCloseButton = false,
				                                        ConfirmClickedCallback = _ => { Scenes.ReturnToPeloaderScene(); }
			                                        };

			MonoSingleton<PopupManager>.instance.ShowPopup(request);
		}

		/// <summary>
		/// Acts only while starting PlaySoldier and only while the pref is unset. Handlers are
		/// cleared after the raise, so they run at most once per instance.
		/// </summary>
		void TryInvokeFirstTimeTutorialEvent() {
			if(CurrentTutorialGamePhase != GameTutorialPhase.PlaySoldier) {
				return;
			}

			var pref = PlayerPrefs.GetInt(TUTORIAL_STARTED_PREF_KEY, 0);
			var hasStartedTutorial = pref != 0;
			if(hasStartedTutorial) {
				return;
			}

			PlayerPrefs.SetInt(TUTORIAL_STARTED_PREF_KEY, 1);
			TutorialStarted.SafeInvoke(true);

			TutorialStarted = null;
		}

		/// <summary>
		/// Clearing the handlers stops a repeated completion from re-raising to earlier
		/// subscribers. SetTutorial(false) then deactivates the tutorial and unloads its scene.
		/// </summary>
		void CompleteTutorial() {
			TutorialCompleted.SafeInvoke(true);
			TutorialCompleted = null;

			SetTutorial(false);
		}

		public void CompleteCurrentGamePhase() {
			// Sends the game phase with the lobby argument null, and the result goes to
			// OnGamePhaseCompleted.
			MetaServerWrapper.UpdateTutorialPhase(null, (int)CurrentTutorialGamePhase, OnGamePhaseCompleted);
		}

		public void CompleteCurrentLobbyPhase() {
			MetaServerWrapper.UpdateTutorialPhase((int)CurrentTutorialLobbyPhase, null, OnLobbyPhaseCompleted);
		}

		/// <summary>
		/// The phase is advanced before anything else, so each call moves the track one step. Once
		/// it is Completed, the Animator is left untouched.
		/// </summary>
		public void StartGameFlow() {
			CurrentTutorialGamePhase = GetNextGamePhase();

			if(CurrentTutorialGamePhase == GameTutorialPhase.Completed) {
				return;
			}

			TryInvokeFirstTimeTutorialEvent();
			GamePhaseStarted.SafeInvoke(CurrentTutorialGamePhase);

			// Rebind resets the Animator to its default state, so the new trigger starts from the
			// entry rather than from wherever the previous phase stopped.
			_controllerAnimator.Rebind();
			_controllerAnimator.enabled = true;
			_controllerAnimator.TrySetTrigger(TutorialGamePhaseAnimatorHashes[CurrentTutorialGamePhase]);
		}

		public void StartLobbyFlow() {
			CurrentTutorialLobbyPhase = GetNextLobbyPhase();

			if(CurrentTutorialLobbyPhase == LobbyTutorialPhase.Completed) {
				return;
			}

			LobbyPhaseStarted.SafeInvoke(CurrentTutorialLobbyPhase);

			_controllerAnimator.Rebind();
			_controllerAnimator.enabled = true;
			_controllerAnimator.TrySetTrigger(TutorialLobbyPhaseAnimatorHashes[CurrentTutorialLobbyPhase]);
		}

		/// <summary>
		/// Does nothing when the tutorial is inactive. It stops pointers, the narrator and the
		/// current step, then disables the Animator, but the phases stay unchanged.
		/// </summary>
		public void TryStopTutorialFlow() {
			if(!IsTutorialActive) {
				return;
			}

			MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
			MonoSingleton<TutorialPopups>.instance.CloseNarratorPopup();

			if(TutorialStepBehaviour.Instance != null) {
				TutorialStepBehaviour.Instance.ForceStateExit();
			}

			_controllerAnimator.enabled = false;
		}

		/// <summary>
		/// Reads the next game phase without changing state. Example: with the current phase
		/// PlaySoldier, the next is PlayHelicopter, giving "Tutorial_Segment_2". With PlayMonster
		/// or Completed, it returns null.
		/// </summary>
		public static string GetTutorialSegment() {
			var nextTutorialPhase = GetNextGamePhase();

			switch(nextTutorialPhase) {
				case GameTutorialPhase.PlaySoldier:
					return "Tutorial_Segment_1";
				case GameTutorialPhase.PlayHelicopter:
					return "Tutorial_Segment_2";
				case GameTutorialPhase.DefendCity:
					return "Tutorial_Segment_3";
				case GameTutorialPhase.PlayMonster:
					return "Tutorial_Segment_4";
				case GameTutorialPhase.New:
				case GameTutorialPhase.Completed:
					return null;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Steps New, PlaySoldier, PlayHelicopter, DefendCity, PlayMonster, Completed. The last two
		/// both map to Completed, so repeated calls at the end stay there.
		/// </summary>
		static GameTutorialPhase GetNextGamePhase() {
			switch(CurrentTutorialGamePhase) {
				case GameTutorialPhase.New:
					return GameTutorialPhase.PlaySoldier;
				case GameTutorialPhase.PlaySoldier:
					return GameTutorialPhase.PlayHelicopter;
				case GameTutorialPhase.PlayHelicopter:
					return GameTutorialPhase.DefendCity;
				case GameTutorialPhase.DefendCity:
					return GameTutorialPhase.PlayMonster;
				case GameTutorialPhase.PlayMonster:
				case GameTutorialPhase.Completed:
					return GameTutorialPhase.Completed;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// UpgradeAbility branches on whether the player holds a monster chest.
		/// WaitingForGamePhaseCompletion has no case here and falls to the exception.
		/// </summary>
		static LobbyTutorialPhase GetNextLobbyPhase() {
			switch(CurrentTutorialLobbyPhase) {
				case LobbyTutorialPhase.New:
					return LobbyTutorialPhase.UnlockTutorialChest;
				case LobbyTutorialPhase.UnlockTutorialChest:
					return LobbyTutorialPhase.UpgradeAbility;
				case LobbyTutorialPhase.UpgradeAbility:
					return PlayerMetaStateClientManager.HasMonsterChest
						? LobbyTutorialPhase.UnlockMonsterChest
						: LobbyTutorialPhase.WaitingForGamePhaseCompletion;
				case LobbyTutorialPhase.UnlockMonsterChest:
				case LobbyTutorialPhase.Completed:
					return LobbyTutorialPhase.Completed;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
