// The host's part of the engine for the tutorial: scene 5 (tutorial elements) as the engine's scene file held
// it, the tutorial segments with their objective points, and the tutorial flow's animator controller
// (TutorialController.cs), and the dummy monster's behaviour tree. Art is left blank.
using AI.Tutorial;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TMPro;
using Tutorial.Indicators;
using Tutorial.Progress_Bar;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static partial class HostScenes
    {
        private static TutorialWorldIndiactor _tutorialWorldIndicatorPrefab;
        private static CanvasFollowWorldObject _tutorialDefendIconPrefab;

        static partial void RegisterTutorialScene()
        {
            // World markers and defend icons are made from these two prefabs.
            var worldIndicator = new GameObject("TutorialWorldIndicator");
            _tutorialWorldIndicatorPrefab = worldIndicator.AddComponent<TutorialWorldIndiactor>();
            Resources.Register("Tutorial/TutorialWorldIndicator", worldIndicator);
            var defendIcon = new GameObject("TutorialDefendIcon", typeof(RectTransform));
            _tutorialDefendIconPrefab = defendIcon.AddComponent<CanvasFollowWorldObject>();
            Resources.Register("Tutorial/TutorialDefendIcon", defendIcon);

            SceneManager.RegisterSceneLoader(Scenes.TutorialElements, "TutorialElements", BuildTutorialScene);
            RegisterTutorialSegments();

            // The dummy monster acts out its TutorialAI's states, pathing over the tutorial's graph (no influence map of its own).
            GameObject dummyMonster = GamePrefabs.Get("Units/" + Assets.Scripts.Units.UnitType.DummyMonster);
            dummyMonster.GetComponent<BehaviorTree>().RootTask = TutorialAiTree();
            Object.DestroyImmediate(dummyMonster.GetComponent<InfluenceMapDirectives>());
        }

        /// <summary>
        /// The tree TutorialAI drives through the variables it names: while State is GoToTarget it paths to Target,
        /// while FollowTarget to within MinDistance of FollowTarget, while AttackTarget it closes in on Unit and
        /// swipes at it in reach; otherwise it stands. Each frame ends with the unit's input.
        /// </summary>
        private static Task TutorialAiTree()
        {
            var movement = new SharedVector2();
            var rotation = new SharedShort { Value = short.MaxValue };
            var firing = new SharedBoolArray();
            var state = new SharedInt { Name = "State" };
            var unit = new SharedBaseUnit { Name = "Unit" };
            var units = new SharedUnitData();
            // A path is followed on from its node nearest the unit (within a node of the tutorial's graph).
            var pathTileLock = new SharedFloat { Value = 1f };
            return new Parallel
            {
                Children =
                {
                    new ResetFireAction { IsFiring = firing },
                    new Repeater
                    {
                        Child = new Selector
                        {
                            Children =
                            {
                                WhileTutorialAiState(state, TutorialAiState.GoToTarget, firing, new GoToSetTarget
                                {
                                    Target = new SharedVector3 { Name = "Target" }, TargetReset = new SharedBool { Name = "TargetReset" }, MovementDirection = movement, Rotation = rotation, PathTileLock = pathTileLock
                                }),
                                WhileTutorialAiState(state, TutorialAiState.FollowTarget, firing, new GoToGameObject
                                {
                                    FollowTarget = new SharedGameObject { Name = "FollowTarget" }, MinDistance = new SharedFloat { Name = "MinDistance" }, MovementDirection = movement, Rotation = rotation, PathTileLock = pathTileLock
                                }),
                                WhileTutorialAiState(state, TutorialAiState.AttackTarget, firing, new Sequence
                                {
                                    Children =
                                    {
                                        new ResetFireAction { IsFiring = firing },
                                        new DetectUnitAction { Unit = unit, UnitData = units },
                                        new Selector
                                        {
                                            Children =
                                            {
                                                new Sequence
                                                {
                                                    Children =
                                                    {
                                                        new IsEnemyInRange { UnitData = units, disableReactionDelay = true },
                                                        new FireAction { UnitData = units, IsFiring = firing, Rotation = rotation, FireOnce = true, MovementDirection = movement }
                                                    }
                                                },
                                                new GoToUnit { Unit = unit, MovementDirection = movement, Rotation = rotation, PathTileLock = pathTileLock }
                                            }
                                        }
                                    }
                                }),
                                new Sequence { Children = { new ResetFireAction { IsFiring = firing }, new ResetMovementAction { MovementDirection = movement, Rotation = rotation } } }
                            }
                        }
                    },
                    new InputAction { MovementDirection = movement, Rotation = rotation, IsFiring = firing }
                }
            };
        }

        /// <summary>The state's task, repeated (firing stopped first) while the tree's State is the given one.</summary>
        private static Task WhileTutorialAiState(SharedInt state, int expectedState, SharedBoolArray firing, Task task)
        {
            return new Parallel
            {
                Children = { new IsTutorialAiState { State = state, ExpectedState = expectedState }, new ResetFireAction { IsFiring = firing }, new Repeater { Child = task } }
            };
        }

        /// <summary>
        /// Scene 5: the flow manager with its animator, and a canvas with the hand pointer, the narrator popup
        /// behind its background blocker, the progress bar, the indicator and objective point managers. Built
        /// under an inactive root so every component wakes with its fields set.
        /// </summary>
        private static void BuildTutorialScene()
        {
            var flowObject = new GameObject("TutorialFlowManager");
            flowObject.SetActive(false);
            var flowManager = flowObject.AddComponent<TutorialFlowManager>();
            flowManager.GetComponent<Animator>().runtimeAnimatorController = TutorialController.Build();
            flowObject.SetActive(true);

            var root = new GameObject("TutorialCanvas", typeof(RectTransform));
            root.SetActive(false);
            root.AddComponent<Canvas>().sortingOrder = 100;

            // The hand pointer: a container (with its own canvas and the gesture animator, moved onto the pointed
            // element) holding the hand, shown while a gesture plays.
            var pointers = root.AddComponent<TutorialUiPointers>();
            var pointerRoot = TutorialUiChild(root, "HandpointerRoot");
            var handpointerContainer = TutorialUiChild(pointerRoot, "HandpointerContainer");
            var handpointerCanvas = handpointerContainer.AddComponent<Canvas>();
            var handpointerAnimator = handpointerContainer.AddComponent<Animator>();
            handpointerAnimator.runtimeAnimatorController = TutorialController.BuildHandpointer();
            var handpointer = TutorialUiChild(handpointerContainer, "Handpointer");
            handpointer.AddComponent<Text>().text = "(hand pointer)";
            // A tap where the hand points (on the ground under it when it follows a unit).
            handpointer.AddComponent<Button>().onClick.AddListener(handpointer.AddComponent<TutorialController.ScreenTouch>().Touch);
            handpointer.SetActive(false);
            SetTutorialField(handpointerContainer.AddComponent<TutorialController.PopupAnimation>(), "_content", handpointer);
            SetTutorialField(pointers, "_container", pointerRoot.transform);
            SetTutorialField(pointers, "_handpointerContainer", handpointerContainer.transform);
            SetTutorialField(pointers, "_handpointer", handpointer.transform);
            SetTutorialField(pointers, "_handpointerAnimator", handpointerAnimator);
            SetTutorialField(pointers, "_handpointerCanvas", handpointerCanvas);

            // The narrator popup behind a full-screen blocker; a tap on either touches the screen, then is the
            // popups' click event.
            var popups = root.AddComponent<TutorialPopups>();
            var blocker = TutorialUiChild(root, "BackgroundBlocker");
            var blockerButton = blocker.AddComponent<Button>();
            var blockerTouch = blocker.AddComponent<TutorialController.ScreenTouch>();
            blockerButton.onClick.AddListener(blockerTouch.Touch);
            blockerTouch.Released.AddListener(popups.BackgroundBlockerClicked);
            SetTutorialField(popups, "_backgroundBlockerImage", blocker.AddComponent<Image>());
            SetTutorialField(popups, "_backgroundBlockerButton", blockerButton);
            var narrator = TutorialUiChild(root, "NarratorPopup");
            var narratorController = narrator.AddComponent<NarratorPopupController>();
            var popupAnimator = narrator.AddComponent<Animator>();
            popupAnimator.runtimeAnimatorController = TutorialController.BuildNarratorPopup();
            var content = TutorialUiChild(narrator, "Narrator");
            content.AddComponent<Image>();
            var contentTouch = content.AddComponent<TutorialController.ScreenTouch>();
            content.AddComponent<Button>().onClick.AddListener(contentTouch.Touch);
            contentTouch.Released.AddListener(narratorController.PopupAreaClicked);
            content.SetActive(false);
            SetTutorialField(narrator.AddComponent<TutorialController.PopupAnimation>(), "_content", content);
            SetTutorialField(narratorController, "_popupAnimator", popupAnimator);
            SetTutorialField(narratorController, "_popupText", TutorialUiChild(content, "Text").AddComponent<TextMeshProUGUI>());
            SetTutorialField(popups, "_narratorPopupController", narratorController);

            // The progress bar: a slider with one marker per game phase boundary (New to Completed).
            var progressBarObject = TutorialUiChild(root, "TutorialProgressBar");
            var progressBar = progressBarObject.AddComponent<TutorialProgressBar>();
            SetTutorialField(progressBar, "_tutorialProgressSlider", progressBarObject.AddComponent<Slider>());
            var markers = new TutorialProgressMarker[6];
            for (int i = 0; i < markers.Length; i++)
            {
                var markerObject = TutorialUiChild(progressBarObject, "Marker" + i);
                markers[i] = markerObject.AddComponent<TutorialProgressMarker>();
                SetTutorialField(markers[i], "_uncompletedContainer", TutorialUiChild(markerObject, "Uncompleted"));
                SetTutorialField(markers[i], "_completedContainer", TutorialUiChild(markerObject, "Completed"));
            }
            SetTutorialField(progressBar, "_progressMarkers", markers);
            progressBarObject.SetActive(false);

            var indicators = root.AddComponent<TutorialIndicatorManager>();
            SetTutorialField(indicators, "_worldIndicatorPrefab", _tutorialWorldIndicatorPrefab);
            SetTutorialField(indicators, "_defendFollowWorldObject", _tutorialDefendIconPrefab);

            root.AddComponent<ObjectivePointsManager>();
            root.SetActive(true);
        }

        private static GameObject TutorialUiChild(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static void SetTutorialField(object target, string name, object value)
        {
            TutorialController.SetField(target, name, value);
        }
    }
}
