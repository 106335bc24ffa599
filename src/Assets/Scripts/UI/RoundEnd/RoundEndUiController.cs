/*
 * Drives the client's end-of-round score screen across two pages. When a round ends,
 * OnClientRoundOver starts two coroutines. The first waits DelayScoreScreen seconds, starts the
 * next-round timer, then shows the first page with the winner background and the top army and
 * monster lists; once the slide-in animation state reports back, it shows the winner logo and the
 * score count-up. The second later switches to the second page with the player result and mutation
 * points, which arrive separately through the local player controller's events and are held in
 * fields, then shows any arena unlock popup. Any game state other than round over, or a client
 * round start, hides everything and resets the animator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Animation.StateMachineTriggers;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.RoundEnd
{
	public partial class RoundEndUiController : MonoSingleton<RoundEndUiController>
	{
		/// <summary>
		/// Animator state bound to OnListsSlidedIn, whose call resolves the promise that
		/// PlaySlideInAnimation returns.
		/// </summary>
		private const string SLIDE_IN_LIST_ITEMS_STATE_NAME = "slide_in_list_items";
		/// <summary>
		/// Army list indices 0 to 2 get the prize star counts below, and list row index 3 is kept
		/// for the local player when ranked below third.
		/// </summary>
		private const int PRIZE_PLACE_NUMBER = 3;
		private const int NOT_PRIZED_PLACE_LIST_ITEM_INDEX = PRIZE_PLACE_NUMBER;

		public event Action ScoreScreenOpened;

		[Tooltip("Highest element in screen hierarchy")] [SerializeField]
		private GameObject _roundEndUiRoot;
		[Tooltip("First page root element. Is used to hide / show page")] [SerializeField]
		private GameObject _firstPageGameObject;
		[Tooltip("Second page root element. Is used to hide / show page")] [SerializeField]
		private GameObject _secondPageGameObject;
		[Tooltip("Camera used to render the screen")] [SerializeField]
		private Camera _roundEndCamera;
		[Tooltip("Sprite used as background in 'Monster Won' case")] [SerializeField]
		private Sprite _monsterWonBackground;
		[Tooltip("Sprite used as background in 'Army Won' case")] [SerializeField]
		private Sprite _armyWonBackground;
		[Tooltip("Image component used to display background sprite")] [SerializeField]
		private Image _roundEndScreenBackground;
		[Tooltip("Top army list")] [SerializeField]
		private TopArmyListItem[] _armyListItems;
		[Tooltip("Top monster")] [SerializeField]
		private TopMonsterListItem[] _monsterListItems;
		[Tooltip("Screen's animator")] [SerializeField]
		private Animator _scoreScreenAnimator;
		[Range(0.1f, 1f)]
		[Tooltip("Time delay between star appearance")]
		[SerializeField]
		private float _showNextStarDelay;
		[Range(0.2f, 2f)] [Tooltip("Score text running animation duration")] [SerializeField]
		private float _scoreTextRuningAnimationDuration = 1.2f;
		[Tooltip("Army won logo")] [SerializeField]
		private GameObject _armyWonLogoObject;
		[Tooltip("Monsters won logo")] [SerializeField]
		private GameObject _monstersWonLogoObject;
		[Tooltip("round End Second Page Controller")] [SerializeField]
		private RoundEndSecondPageController _roundEndSecondPageController;

		/// <summary>
		/// Stars per army place index: first place 3, second and third 2; every later index falls
		/// back to 1 in SetArmyListItemsData.
		/// </summary>
		private IDictionary<int, int> _starPointsPerPlaceIndex = new Dictionary<int, int>
		{
			{0, 3},
			{1, 2},
			{2, 2}
		};

		private int _mutationPoints;
		/// <summary>
		/// An empty Id means no result for the current round, so SetMonstersListItemsData marks no
		/// monster row as local.
		/// </summary>
		private RoundOverPlayerResult _storedRoundOverPlayerResult;
		private ArenaUnlockData _storedUnlockData;
		/// <summary>
		/// Replaced on each PlaySlideInAnimation call and resolved by OnListsSlidedIn when the
		/// animator reaches the slide-in state.
		/// </summary>
		private Promise _slideInListsPromise;
		private AnimatorTriggersController _animatorTriggerControllers;

		protected override void InternalInit()
		{
			SubscribeToGameplayEvents();
			SubscribeToAnimatorEvents();
		}

		protected override void InternalOnDestroy()
		{
			UnsubscribeFromGameplayEvents();

			ScoreScreenOpened = null;

			_animatorTriggerControllers.Dispose();
		}

		private void SubscribeToAnimatorEvents()
		{
			AnimatorStateTriggerData[] animatorStateStateTriggers =
			{
				new AnimatorStateTriggerData(
					SLIDE_IN_LIST_ITEMS_STATE_NAME,
					null,
					OnListsSlidedIn)
			};

			// Binds the slide-in state to OnListsSlidedIn; the controller is disposed in
			// InternalOnDestroy.
			_animatorTriggerControllers = new AnimatorTriggersController(_scoreScreenAnimator, animatorStateStateTriggers);
		}

		private void OnClientRoundOver(RoundOverData data)
		{
			// Clears a ResetRoundEndScreen trigger that CloseRoundEndUi may have left pending, so
			// it can't tear down the screen being opened now.
			_scoreScreenAnimator.TryResetTrigger(AnimatorConsts.AnimatorParameterName.ResetRoundEndScreen);
			// Drops the previous round's result so it is not matched as local;
			// OnReceivedRoundOverResults refills it for this round.
			_storedRoundOverPlayerResult.Id = string.Empty;

			//check if the score screen needs to be delayed
			StartCoroutine(DisplayRoundEndUiDelayed(data, data.DelayScoreScreen));

			//show the second screen after the first one is shown
			float delay = data.TimeToNextRound / 3f + data.DelayScoreScreen;
			float timeForSecondScreen = (data.TimeToNextRound * 2f) / 3f;
			StartCoroutine(ShowRoundEndSecondScreen(delay, timeForSecondScreen));
		}

		private void OnGameStateChanged(GameStateType newGameState)
		{
			// On a non-client the handler removes itself the first time it runs, so it runs at
			// most once there.
			if (!WelrenexNetworkManager.IsClient)
			{
				CobraStateMachine.GameStateChanged -= OnGameStateChanged;
				return;
			}

			// True for every state except RoundOver, so leaving the round-over state always closes
			// the screen.
			bool hasRoundEnded = newGameState != GameStateType.RoundOver;
			if (hasRoundEnded)
			{
				CloseRoundEndUi();
			}
		}

		private void OnClientRoundStarted()
		{
			CloseRoundEndUi();
		}

		private void OnLocalPlayerControllerAssigned()
		{
			// Removing before adding keeps a repeated assignment from subscribing the same handler
			// twice.
			PlayerControllerClient.Me.ReceivedRoundOverResults -= OnReceivedRoundOverResults;
			PlayerControllerClient.Me.ReceivedRoundOverResults += OnReceivedRoundOverResults;

			PlayerControllerClient.Me.ReceivedRoundOverUnlocks -= OnReceivedRoundOverUnlocks;
			PlayerControllerClient.Me.ReceivedRoundOverUnlocks += OnReceivedRoundOverUnlocks;
		}

		private void OnReceivedRoundOverResults(RoundOverPlayerResult roundOverPlayerResult, int mutationPoints)
		{
			_storedRoundOverPlayerResult = roundOverPlayerResult;
			_mutationPoints = mutationPoints;
		}

		private void OnReceivedRoundOverUnlocks(ArenaUnlockData arenaUnlockData)
		{
			_storedUnlockData = arenaUnlockData;
		}

		private void CloseRoundEndUi()
		{
			_roundEndCamera.gameObject.SetActive(false);
			_roundEndUiRoot.SetActive(false);

			_armyWonLogoObject.SetActive(false);
			_monstersWonLogoObject.SetActive(false);

			_roundEndScreenBackground.sprite = null;

			_storedRoundOverPlayerResult.Id = string.Empty;

			// Sets the reset trigger that OnClientRoundOver clears again before the next showing.
			StopScreen();
			LeveledUpPopup.instance.Hide(true);
			// Clearing and hiding every row means the next round only shows rows that its data
			// fills again.
			DisableAllElements();
		}

		private void StopScreen()
		{
			_scoreScreenAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ResetRoundEndScreen);
		}

		private void DisableAllElements()
		{
			foreach (TopArmyListItem armyListItem in _armyListItems)
			{
				armyListItem.Clear();
				armyListItem.gameObject.SetActive(false);
			}

			foreach (TopMonsterListItem monsterListItem in _monsterListItems)
			{
				monsterListItem.Clear();
				monsterListItem.gameObject.SetActive(false);
			}
		}

		private IEnumerator DisplayRoundEndUiDelayed(RoundOverData data, float displayDelay)
		{
			yield return new WaitForSecondsRealTime(displayDelay);

			MetaTopBarUIManager.instance.DisplayNextRoundTimer(data.TimeToNextRound);
			// Its seconds reach OnNextRoundTimerTick, which hides the timer as the next round comes.
			new Timer(Mathf.CeilToInt(data.TimeToNextRound), OnNextRoundTimerTick);

			_roundEndCamera.gameObject.SetActive(true);
			_roundEndUiRoot.gameObject.SetActive(true);
			SwitchToFirstPage();
			ScoreScreenOpened.SafeInvoke(true);

			var winner = data.DidMonstersWin ? RoundWinnerType.Monster : RoundWinnerType.Army;
			SetBackgroundByWinner(winner);

			SetArmyListItemsData(data.TopArmyData, data.LocalData, data.LocalPlayerRankPosition);
			SetMonstersListItemsData(data.TopMonstersData, data.DidMonstersWin, data.TopMonsterPlayerIds);

			// The logo and the score count-up wait for the animator state; if that state is never
			// reached, they never play.
			PlaySlideInAnimation().Done(() =>
			{
				SetWinnerLogoByWiner(winner);
				PlayBumpWinnerLogoAnimation();

				foreach (TopArmyListItem armyListItem in _armyListItems)
				{
					// Skips rows that received no data this round.
					if (!armyListItem.IsSet)
					{
						continue;
					}

					armyListItem.PlayScoreRuningText(_scoreTextRuningAnimationDuration);
				}

				foreach (TopMonsterListItem monsterListItem in _monsterListItems)
				{
					if (!monsterListItem.IsSet)
					{
						continue;
					}

					monsterListItem.PlayScoreRuningText(_scoreTextRuningAnimationDuration);
				}
			});
		}

		private IEnumerator ShowRoundEndSecondScreen(float delay, float timeForSecondScreen)
		{
			yield return new WaitForSecondsRealTime(delay);
			SetPagesActiveState(false, true);
			// Uses whatever result and mutation points have arrived by now; if none came, the
			// result's Id is still empty from OnClientRoundOver.
			_roundEndSecondPageController.ShowSecondPage(_storedRoundOverPlayerResult, _mutationPoints, timeForSecondScreen);

			//check if leveled up
			CheckLevelUp();
		}

		private void SwitchToFirstPage()
		{
			SetPagesActiveState(true, false);
		}

		private void SetPagesActiveState(bool firstPage, bool secondPage)
		{
			_firstPageGameObject.SetActive(firstPage);
			_secondPageGameObject.SetActive(secondPage);
		}

		private void SetBackgroundByWinner(RoundWinnerType winner)
		{
			var background = winner == RoundWinnerType.Army
				? _armyWonBackground
				: _monsterWonBackground;
			_roundEndScreenBackground.sprite = background;
		}

		private void SetWinnerLogoByWiner(RoundWinnerType winner)
		{
			_armyWonLogoObject.SetActive(winner == RoundWinnerType.Army);
			_monstersWonLogoObject.SetActive(winner == RoundWinnerType.Monster);
		}

		private void SetArmyListItemsData(PlayerScoreData[] armyTopData, PlayerScoreData localPlayerData, int localPlayerRankPosition)
		{
			// With no local controller the player counts as army, so the local-row logic below
			// still runs.
			var isControllerMonster = PlayerControllerClient.Me != null && PlayerControllerClient.Me.LastUnitType.IsUnitTypeMonster();
			for (int listIndex = 0; listIndex < armyTopData.Length; listIndex++)
			{
				TopArmyListItem armyListItem = _armyListItems[listIndex];
				PlayerScoreData topArmyScoreData = armyTopData[listIndex];
				// localPlayerRankPosition is 1-based: rank 2 matches index 1, and that row then
				// shows localPlayerData instead of the top entry; a monster player is never marked
				// local here.
				var isLocal = listIndex == localPlayerRankPosition - 1 && !isControllerMonster;
				// Example: index 0 gets 3 stars, indices 1 and 2 get 2, index 3 and above get 1.
				int starsCount = listIndex < PRIZE_PLACE_NUMBER ? _starPointsPerPlaceIndex[listIndex] : 1;
				armyListItem.SetScoreData(!isLocal ? topArmyScoreData : localPlayerData, isLocal, starsCount);
				armyListItem.gameObject.SetActive(true);
			}

			if (isControllerMonster)
			{
				return;
			}

			// Index 3 is also the fourth top row, so if armyTopData filled it in the loop, this
			// step overwrites or hides it.
			TopArmyListItem notPrizedArmyListItem = _armyListItems[NOT_PRIZED_PLACE_LIST_ITEM_INDEX];

			// Example: rank 5 fills row 3 with the local data, rank text 5 and 1 star; rank 1 to
			// 3, or local data that IsNull, hides the row.
			var isPlayerOutsideOfTopThree = !localPlayerData.IsNull && localPlayerRankPosition > PRIZE_PLACE_NUMBER;
			if (isPlayerOutsideOfTopThree)
			{
				notPrizedArmyListItem.SetScoreData(localPlayerData, true, 1);
				notPrizedArmyListItem.SetRankPosition(localPlayerRankPosition);
				notPrizedArmyListItem.gameObject.SetActive(true);
			}
			else
			{
				notPrizedArmyListItem.gameObject.SetActive(false);
			}
		}

		private void SetMonstersListItemsData(PlayerScoreData[] monsterTopData, bool didMonsterWin, string[] topMonsterIds)
		{
			// Every monster row gets the same stars: 5 when monsters won, otherwise 1.
			int starsCount = didMonsterWin ? 5 : 1;
			for (int listIndex = 0; listIndex < monsterTopData.Length; listIndex++)
			{
				TopMonsterListItem monsterListItem = _monsterListItems[listIndex];

				var isControllerMonster = PlayerControllerClient.Me != null && PlayerControllerClient.Me.LastUnitType.IsUnitTypeMonster();
				// A row is local only when a result Id is stored, it equals the Id at the same
				// index in topMonsterIds, and the local player last played a monster, so
				// topMonsterIds must line up with monsterTopData.
				var isLocal = !string.IsNullOrEmpty(_storedRoundOverPlayerResult.Id) && _storedRoundOverPlayerResult.Id == topMonsterIds[listIndex] && isControllerMonster;
				monsterListItem.SetScoreData(monsterTopData[listIndex], isLocal, starsCount);
				monsterListItem.gameObject.SetActive(true);
			}
		}

		private IPromise PlaySlideInAnimation()
		{
			// A new promise per call; an earlier promise that was never resolved is simply left
			// behind.
			_slideInListsPromise = new Promise();

			_scoreScreenAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.SlideInScoreTopLists);

			return _slideInListsPromise;
		}

		private void PlayBumpWinnerLogoAnimation()
		{
			_scoreScreenAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BumpWinnerLogo);
		}

		private void OnListsSlidedIn()
		{
			// Guards against the animator reaching the state before any slide-in was requested.
			if (_slideInListsPromise != null)
			{
				_slideInListsPromise.Resolve();
			}
		}

		private void OnNextRoundTimerTick(int remainingSeconds)
		{
			bool isRoundOver = CobraStateMachine.Instance.GameState == GameStateType.RoundOver;
			// Both must hold: the game is still in round over and at most one second remains; e.g.
			// a tick of 3 returns early.
			bool hasRoundStartedAgain = remainingSeconds <= 1;
			if (!isRoundOver || !hasRoundStartedAgain)
			{
				return;
			}

			//let timer reach 00:00 for 1 frame to avoid glitches
			PromiseUtils.WaitForEndOfFrame(1).Done(() => 
			{
				MetaTopBarUIManager.instance.StopNextRoundTimer();
			});
		}

		private void CheckLevelUp()
		{
			// NewArena 0 means nothing was unlocked; clearing after showing keeps the popup from
			// repeating next round.
			if (_storedUnlockData == null || _storedUnlockData.NewArena == 0)
			{
				return;
			}

			LeveledUpPopup.instance.ShowInGame(_storedUnlockData);

			_storedUnlockData = null;
		}
	}
}
