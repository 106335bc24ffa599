/*
 * Tutorial step that points at the upgrade popup's confirm button and resolves according to which
 * of three events comes first. AbilityUpdated completes the current lobby phase and sets
 * _abilityUpdated. When the upgraded screen then closes, the step waits up to 5 seconds for that
 * flag and resolves Success. If the upgrade ability popup closes before that, it resolves Fail.
 * Every resolve is guarded by CurState so the promise settles once, and ClearEventsListeners
 * unsubscribes from each source that still exists.
 */
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Utils;
using RSG;

namespace Tutorial.Phases.Lobby_Phase_1
{
    public class LobbyPhaseUpgradeAbilityPopupStep : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;
        private bool _abilityUpdated;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.UpgradePopupConfirmButton);

            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated += OnAbilityUpdated;
            MonoSingleton<UpgradedScreen>.instance.ScreenClosed += OnUpgradeScreenClosed;
            UpgradeAbilityPopup.Instance.PopupClosed += OnUpgradeAbilityPopupClosed;

            return _promise;
        }

        private void OnAbilityUpdated(ArmoryItemData armoryItemData)
        {
            // The phase is completed as soon as the update arrives, separately from resolving the
            // step.
            TutorialFlowManager.instance.CompleteCurrentLobbyPhase();
            _abilityUpdated = true;
        }

        private void OnUpgradeScreenClosed()
        {
            if(_promise.CurState == PromiseState.Resolved)
            {
                return;
            }

            // The wait covers an AbilityUpdated that arrives after the screen has closed.
            PromiseUtils.WaitForCondition(() => _abilityUpdated, 5f).Done(() =>
            {
                // Checked again because closing the popup during the wait may already have
                // resolved the step.
                if (_promise.CurState != PromiseState.Resolved)
                {
                    _promise.Resolve(StepResult.Success);
                }
            });
        }

        private void OnUpgradeAbilityPopupClosed()
        {
            if (_promise.CurState == PromiseState.Resolved)
            {
                return;
            }

            // The popup closed without the upgraded-screen path resolving first, so the step
            // fails.
            _promise.Resolve(StepResult.Fail);
        }

        protected override void OnStepExitSuccess()
        {
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            if (MonoSingleton<UpgradedScreen>.instance != null)
            {
                MonoSingleton<UpgradedScreen>.instance.ScreenClosed -= OnUpgradeScreenClosed;
            }

            if (UpgradeAbilityPopup.Instance != null)
            {
                UpgradeAbilityPopup.Instance.PopupClosed -= OnUpgradeAbilityPopupClosed;
            }

            if(PlayerMetaStateClientManager.ClientInstance != null)
            {
                PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
            }
        }
    }
}
