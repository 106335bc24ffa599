// The host's part of the engine: the animator controllers of scene 5, as the engine's controller assets held
// them. The tutorial flow's controller has one chain of step states per phase trigger that
// TutorialFlowManager.StartGameFlow/StartLobbyFlow set; a step moves on at "AdvanceStep", takes its fail
// branch at "FailStep" (the step again unless the steps' code gives another), and any state ends at
// "StopTutorial".
using System.Collections.Generic;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Phases.Game_Phase_1;
using Assets.Scripts.Tutorial.Phases.Lobby_Phase_1;
using Assets.Scripts.Tutorial.Popups;
using Tutorial.Phases.Game_Phase_2;
using Tutorial.Phases.Game_Phase_3;
using Tutorial.Phases.Game_Phase_4;
using Tutorial.Phases.Lobby_Phase_2;
using UnityEngine;
using LobbyPhaseIsTutorialChestBeingUnlocked = Tutorial.Phases.Lobby_Phase_1.LobbyPhaseIsTutorialChestBeingUnlocked;
using LobbyPhaseUpgradeAbilityPopupStep = Tutorial.Phases.Lobby_Phase_1.LobbyPhaseUpgradeAbilityPopupStep;

namespace Host
{
    public static class TutorialController
    {
        public const string IdleState = "Idle";
        public const string AdvanceTrigger = "AdvanceStep";
        public const string FailTrigger = "FailStep";
        public const string StopTrigger = "StopTutorial";

        /// <summary>One step state: its behaviour and, when the step's code names one, where a fail leads.</summary>
        private class Step
        {
            public string Name;
            public StateMachineBehaviour Behaviour;
            public string OnFail;
        }

        /// <summary>The controller of TutorialFlowManager's Animator.</summary>
        public static RuntimeAnimatorController Build()
        {
            var controller = new RuntimeAnimatorController { name = "TutorialFlow" };
            controller.AddState(IdleState);

            AddPhase(controller, "Game Phase 1",
                NewStep<GamePhaseSpawnSoldierAndMonster>("Spawn Soldier And Monster"),
                NewStep<GamePhaseWelcomeToGamePopupStep>("Welcome To Game Popup"),
                NewStep<GamePhaseLetsTrainPopupStep>("Lets Train Popup"),
                NewStep<GamePhaseIntroduceJoystickAndMoveToWaypointStep>("Introduce Joystick And Move To Waypoint"),
                NewStep<GamePhaseIntroduceMainAbilityAndDamageMonsterStep>("Introduce Main Ability And Damage Monster"),
                NewStep<GamePhaseIntroduceSecondaryAbilityAndKillMonsterStep>("Introduce Secondary Ability And Kill Monster"),
                NewStep<GamePhaseCompletedFirstPhasePopupStep>("Completed First Phase Popup"));

            AddPhase(controller, "Game Phase 2",
                NewStep<GamePhaseHelicopterPromptUnitSelectionAndSelectHelicopter>("Helicopter Prompt Unit Selection And Select Helicopter"),
                NewStep<GamePhaseHelicopterMoveToWaypoint>("Helicopter Move To Waypoint"),
                NewStep<GamePhaseHelicopterMonsterMoveToWaypointAndUseMainAbility>("Helicopter Monster Move To Waypoint And Use Main Ability"),
                NewStep<GamePhaseHelicopterUseSecondaryAbilityAndHitMonster>("Helicopter Use Secondary Ability And Hit Monster"),
                NewStep<GamePhaseHelicopterMonsterHitHelicopter>("Helicopter Monster Hit Helicopter"),
                NewStep<GamePhaseHelicopterKillMonster>("Helicopter Kill Monster"));

            // Without an epic ability to pick, the initialization fails over to the plain unit selection; the
            // epic ability steps fall back one step when the armory leaves the state they expect, and picking a
            // unit without the epic ability goes back to the epic ability's unit.
            AddPhase(controller, "Game Phase 3",
                NewStep<GamePhaseDefendCityInitializePhaseAndCheckIfPlayerHasEpicAbility>("Defend City Initialize Phase And Check If Player Has Epic Ability", "Defend City Select Unit"),
                NewStep<GamePhaseDefendCitySelectEpicAbilityUnit>("Defend City Select Epic Ability Unit"),
                NewStep<GamePhaseDefendCitySelectEpicAbilityDisplay>("Defend City Select Epic Ability Display", "Defend City Select Epic Ability Unit"),
                NewStep<GamePhaseDefendCitySelectEpicAbility>("Defend City Select Epic Ability", "Defend City Select Epic Ability Display"),
                NewStep<GamePhaseDefendCitySelectUnit>("Defend City Select Unit", "Defend City Select Epic Ability Unit"),
                NewStep<GamePhaseDefendCityIntroduceMiniMapAndMoveToWaypoint>("Defend City Introduce Mini Map And Move To Waypoint"),
                NewStep<GamePhaseDefendCityDestroyDummyMonster>("Defend City Destroy Dummy Monster"),
                NewStep<GamePhaseDefendCityMonsterSpawnsAndKillsPlayer>("Defend City Monster Spawns And Kills Player",
                    fields: new Dictionary<string, object> { { "_warningMessage", "A stronger monster is coming for you!" } }),
                NewStep<GamePhaseDefendCitySpectateMonster>("Defend City Spectate Monster"),
                NewStep<GamePhaseDefendCityDestroyMonsterAttackingDefensePoint>("Defend City Destroy Monster Attacking Defense Point",
                    fields: new Dictionary<string, object> { { "_defendMessage", "Protect the turret by destroying the monster. The turret is invulnerable to monsters." } }));

            AddPhase(controller, "Game Phase 4",
                NewStep<GamePhasePlayMonsterInitialize>("Play Monster Initialize"),
                NewStep<GamePhasePlayMonsterReachWaypoint>("Play Monster Reach Waypoint"),
                NewStep<GamePhasePlayMonsterDestroyHelicopter>("Play Monster Destroy Helicopter"),
                NewStep<GamePhasePlayMonsterDestroyArmyUsingAbility>("Play Monster Destroy Army Using Ability",
                    fields: new Dictionary<string, object> { { "_handpointerPositionType", HandpointerPositionType.SecondaryAbilityButton } }),
                NewStep<GamePhasePlayMonsterDestroyBuildings>("Play Monster Destroy Buildings",
                    fields: new Dictionary<string, object> { { "_destroyBuildingsMessage", "Destroy the buildings on your way to the turret!" } }),
                NewStep<GamePhasePlayMonsterDestroyDefensePoint>("Play Monster Destroy Defense Point"));

            // The instant checks repeat until the chest is unlocking, then until it is claimed.
            AddPhase(controller, "Lobby Phase 1.1",
                NewStep<LobbyPhaseBeginUnlockTutorialChestPopupStep>("Begin Unlock Tutorial Chest Popup"),
                NewStep<LobbyPhaseIsTutorialChestBeingUnlocked>("Is Tutorial Chest Being Unlocked"),
                NewStep<LobbyPhaseDidClaimTutorialChestStep>("Did Claim Tutorial Chest"));

            AddPhase(controller, "Lobby Phase 1.2",
                NewStep<LobbyPhaseMetaArmoryPointerStep>("Meta Armory Pointer"),
                NewStep<LobbyPhaseUpgradeAbilityPopupStep>("Upgrade Ability Popup"));

            // Lobby phase 1.3 names the player (the lobby asks for no name while the tutorial is on); the one
            // that waits for the game phases closes the lobby part with its popup.
            AddPhase(controller, "Lobby Phase 1.3",
                NewStep<LobbyPhaseReturnToLobbyScreen>("Return To Lobby Screen"),
                NewStep<LobbyPhaseSetName>("Set Name"));

            AddPhase(controller, "Lobby Phase 1.4",
                NewStep<LobbyPhaseCompletedArmoryTutorialPopupStep>("Completed Armory Tutorial Popup"));

            controller.AddTransition(null, StopTrigger, IdleState);
            return controller;
        }

        /// <summary>
        /// The narrator popup's controller: NarratorPopupController takes the popup as opened when its show
        /// animation ("show_popup") ends, and as closed when its close animation ("close_popup") ends, through the
        /// exit behaviours named after the states. The clips' events show and hide the popup's content and, at
        /// their end, leave the clip's state (PopupAnimation on the popup).
        /// </summary>
        public static RuntimeAnimatorController BuildNarratorPopup()
        {
            var controller = new RuntimeAnimatorController { name = "NarratorPopup" };
            controller.AddState("hidden");
            controller.AddState("shown");
            foreach (string state in new[] { "show_popup", "close_popup" })
            {
                var onExit = ScriptableObject.CreateInstance<OnExitStateMachineBehaviour>();
                SetField(onExit, "_eventName", state);
                controller.AddState(state, onExit);
                controller.AddEvent(state, NarratorPopupAnimationDuration, nameof(PopupAnimation.OnClipEnded), state + "_ended");
            }
            controller.AddEvent("show_popup", 0f, nameof(PopupAnimation.ShowContent));
            controller.AddEvent("close_popup", NarratorPopupAnimationDuration, nameof(PopupAnimation.HideContent));
            controller.AddTransition(null, AnimatorConsts.AnimatorParameterName.ShowNarratorPopup.ToString(), "show_popup");
            controller.AddTransition(null, AnimatorConsts.AnimatorParameterName.CloseNarratorPopup.ToString(), "close_popup");
            controller.AddTransition("show_popup", "show_popup_ended", "shown");
            controller.AddTransition("close_popup", "close_popup_ended", "hidden");
            return controller;
        }

        /// <summary>
        /// The hand pointer's controller: each gesture trigger plays its (looping) gesture with the hand shown,
        /// the stop trigger hides it. The stop is taken first, so a step's stop and the next step's gesture, set in
        /// the same frame, leave the hand shown.
        /// </summary>
        public static RuntimeAnimatorController BuildHandpointer()
        {
            var controller = new RuntimeAnimatorController { name = "Handpointer" };
            controller.AddState("hidden");
            controller.AddEvent("hidden", 0f, nameof(PopupAnimation.HideContent));
            controller.AddTransition(null, AnimatorConsts.AnimatorParameterName.StopHandpointerClick.ToString(), "hidden");
            foreach (var gesture in new[]
                     {
                         AnimatorConsts.AnimatorParameterName.HandpointerClick, AnimatorConsts.AnimatorParameterName.HandpointerClickAndHold,
                         AnimatorConsts.AnimatorParameterName.HandpointerSwipeLeft, AnimatorConsts.AnimatorParameterName.HandpointerSwipeRight
                     })
            {
                controller.AddState(gesture.ToString());
                controller.AddEvent(gesture.ToString(), 0f, nameof(PopupAnimation.ShowContent));
                controller.AddTransition(null, gesture.ToString(), gesture.ToString());
            }
            return controller;
        }

        /// <summary>
        /// The game camera's cinematics (CameraManager.SetCinematicState), which the tutorial's steps wait on: each
        /// cinematic trigger plays its clip, whose state hands the camera back when it is left (at the clip's
        /// end or at "ForceEmpty").
        /// </summary>
        public static RuntimeAnimatorController BuildCameraCinematics()
        {
            var controller = new RuntimeAnimatorController { name = "CameraCinematics" };
            controller.AddState("Empty");
            foreach (var cinematic in new[]
                     {
                         (AnimatorConsts.AnimatorParameterName.RoundStartArmy, 2.166f), (AnimatorConsts.AnimatorParameterName.RoundStartMonster, 3f),
                         (AnimatorConsts.AnimatorParameterName.ArmyWon, 3f), (AnimatorConsts.AnimatorParameterName.MonstersWon, 3f)
                     })
            {
                controller.AddState(cinematic.Item1.ToString(), ScriptableObject.CreateInstance<CameraOnExitStateMachineBehaviour>());
                controller.AddTransition(null, cinematic.Item1.ToString(), cinematic.Item1.ToString());
                controller.AddTransition(cinematic.Item1.ToString(), null, "Empty", cinematic.Item2);
            }
            controller.AddTransition(null, AnimatorConsts.AnimatorParameterName.ForceEmpty.ToString(), "Empty");
            return controller;
        }

        /// <summary>Length of the narrator popup's show and close animations, in seconds.</summary>
        private const float NarratorPopupAnimationDuration = 0.25f;

        /// <summary>
        /// What the popup's animation clips do: show or hide its content, and at a clip's end set the trigger
        /// that leaves the clip's state, as the engine's exit-time transitions do.
        /// </summary>
        public class PopupAnimation : MonoBehaviour
        {
            [SerializeField]
            private GameObject _content;

            public void ShowContent()
            {
                _content.SetActive(true);
            }

            public void HideContent()
            {
                _content.SetActive(false);
            }

            public void OnClipEnded(string trigger)
            {
                GetComponent<Animator>().SetTrigger(trigger);
            }
        }

        /// <summary>
        /// A tap on this element: the finger touches the screen where the element is (the first mouse button
        /// reads as pressed down there for the next frame, what the tutorial's "touch to continue" and a tap
        /// ability's ground tap wait for), and lifting it at that frame's end releases the element (its own click).
        /// </summary>
        public class ScreenTouch : MonoBehaviour
        {
            public UnityEngine.Events.UnityEvent Released = new UnityEngine.Events.UnityEvent();

            public void Touch()
            {
                StartCoroutine(TouchForAFrame());
            }

            private System.Collections.IEnumerator TouchForAFrame()
            {
                Input.mousePosition = transform.position;
                Input.MouseButtonsDown.Add(0);
                yield return new WaitForEndOfFrame();
                Input.MouseButtonsDown.Remove(0);
                Released.Invoke();
            }
        }

        private static Step NewStep<T>(string name, string onFail = null, Dictionary<string, object> fields = null)
            where T : TutorialStepBehaviour
        {
            var behaviour = ScriptableObject.CreateInstance<T>();
            behaviour.name = name;
            if (fields != null)
            {
                foreach (KeyValuePair<string, object> field in fields)
                {
                    SetField(behaviour, field.Key, field.Value);
                }
            }
            return new Step { Name = name, Behaviour = behaviour, OnFail = onFail };
        }

        /// <summary>The phase trigger leads from any state to the phase's entry state, which plays out in a frame to
        /// the first step (the phase's level, spawned the frame it starts, has started by then); the last step's
        /// advance leads to idle.</summary>
        private static void AddPhase(RuntimeAnimatorController controller, string trigger, params Step[] steps)
        {
            controller.AddState(trigger);
            foreach (Step step in steps)
            {
                controller.AddState(step.Name, step.Behaviour);
            }
            controller.AddTransition(null, trigger, trigger);
            controller.AddTransition(trigger, null, steps[0].Name, 0f);
            for (int i = 0; i < steps.Length; i++)
            {
                controller.AddTransition(steps[i].Name, AdvanceTrigger, i + 1 < steps.Length ? steps[i + 1].Name : IdleState);
                controller.AddTransition(steps[i].Name, FailTrigger, steps[i].OnFail ?? steps[i].Name);
            }
        }

        /// <summary>Sets a serialized field as the engine's assets do (private fields of the class or its bases).</summary>
        internal static void SetField(object target, string name, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new System.MissingFieldException(target.GetType().Name, name);
        }
    }
}
