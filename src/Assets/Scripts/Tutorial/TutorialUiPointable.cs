/*
 * Marks a UI element as a hand-pointer target of one position type, with an offset and rotation
 * set in the inspector, and registers it with TutorialUiPointers while the tutorial can still run.
 * Awake removes the component when the client configuration turns tutorials off. Otherwise it
 * handles login at once or waits for MetaServerWrapper.LoggedIn. OnLoggedIn removes the component
 * when both the game and the lobby phase are Completed, unless TutorialFlowManager.DebugMode is
 * set. Otherwise it waits up to 5 seconds for the MetaLobby scene, registering on success and
 * removing itself on failure. OnDestroy unsubscribes and unregisters.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
    [RequireComponent(typeof(RectTransform))]
    public class TutorialUiPointable : MonoBehaviour
    {
        [SerializeField]
        private HandpointerPositionType _handpointerPositionType;
        public HandpointerPositionType HandpointerPositionType => _handpointerPositionType;

        [SerializeField]
        private Vector2 _handpointerPositionOffset;
        public Vector2 HandpointerPositionOffset => _handpointerPositionOffset;

        [SerializeField]
        private float _handpointerRotation;
        public float HandpointerRotation => _handpointerRotation;

        private CanvasRenderer _canvasRenderer;
        public CanvasRenderer CanvasRenderer => _canvasRenderer;

        private RectTransform _rectTransform;
        public RectTransform RectTransform => _rectTransform;

        private void Awake()
        {
            if (!StaticConfigurationManager.ClientConfiguration.TutorialEnabled)
            {
                // Destroy(this) removes only this component, not the GameObject.
                Destroy(this);
                return;
            }

            // GetComponent returns null when no CanvasRenderer is attached.
            _canvasRenderer = GetComponent<CanvasRenderer>();
            _rectTransform = GetComponent<RectTransform>();

            if (MetaServerWrapper.LoginResponse != null)
            {
                OnLoggedIn(MetaServerWrapper.LoginResponse);
            }
            else
            {
                MetaServerWrapper.LoggedIn += OnLoggedIn;
            }
        }

        private void OnLoggedIn(LoginResponse loginResponse)
        {
            // Unsubscribing first makes the handler run at most once; on the direct call from
            // Awake it does nothing.
            MetaServerWrapper.LoggedIn -= OnLoggedIn;

            if (loginResponse.TutorialGamePhase == GameTutorialPhase.Completed && loginResponse.TutorialLobbyPhase == LobbyTutorialPhase.Completed && !TutorialFlowManager.DebugMode)
            {
                Destroy(this);
                return;
            }

            // Registration is delayed until the MetaLobby scene is ready; a failed or timed-out
            // wait removes the component instead.
            SceneUtil.WaitForScene(OnboardingMapNode.MetaLobby, 5.0f).Catch(a =>
            {
                Destroy(this);
            }).Done(() =>
            {
                TutorialUiPointers.instance.RegisterTutorialUiPointable(this);
            });

        }

        private void OnDestroy()
        {
            // Also covers a component destroyed before login arrived.
            MetaServerWrapper.LoggedIn -= OnLoggedIn;

            if(TutorialUiPointers.instance != null)
            {
                TutorialUiPointers.instance.RemoveTutorialUiPointable(this);
            }
        }
    }
}
