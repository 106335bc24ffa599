/*
 * A tutorial step that, after a short delay, shows a narrator popup congratulating the player on
 * killing the training monster, then succeeds. Clicking either the popup or its background closes
 * it. The step resolves once the popup's promise resolves, and on success it tells
 * TutorialFlowManager to complete the current game phase. ClearEventsListeners removes both click
 * handlers.
 */
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    public class GamePhaseCompletedFirstPhasePopupStep : TutorialStepBehaviour
    {
        [SerializeField]
        [Tooltip("The amount of time to wait before showing the popup when entering the step")]
        private float _durationBeforeShowPopup = 2.0f;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            var promise = new Promise<StepResult>();
            WaitFor(_durationBeforeShowPopup)
                .Then(() =>
                {
                    // The click handlers are attached only after the wait, just before the popup
                    // is shown, so clicks during the delay close nothing.
                    TutorialPopups.instance.BackgroundClicked += OnNarratorPopupClicked;
                    TutorialPopups.instance.NarratorPopupClicked += OnNarratorPopupClicked;
                })
                .Then(() =>
                {
                    return ShowNarratorPopupPromise();
                })
                .Done(() =>
                {
                    promise.Resolve(StepResult.Success);
                });
            return promise;
        }

        private void OnNarratorPopupClicked()
        {
            TutorialPopups.instance.CloseNarratorPopup();
        }

        private IPromise ShowNarratorPopupPromise()
        {
            string monsterName = TutorialFlowManager.instance.TutorialDataManager.TrainingMonsterName;
            // The monster name fills {0}, read at the moment the popup is about to be shown.
            string popupText = string.Format("Congratulations! You successfully killed {0} and completed the first tutorial phase!", monsterName);
            return TutorialPopups.instance.ShowNarratorPopup(new NarratorPopupRequest
            {
                PopupText = popupText,
                ShowBackgroundBlocker = true,
                IsBackgroundBlockerClickable = true
            });
        }

        protected override void OnStepExitSuccess()
        {
            TutorialFlowManager.instance.CompleteCurrentGamePhase();
        }

        protected override void OnStepExitFailed()
        {

        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            TutorialPopups.instance.BackgroundClicked -= OnNarratorPopupClicked;
            TutorialPopups.instance.NarratorPopupClicked -= OnNarratorPopupClicked;
        }
    }
}
