using Assets.Scripts.UI.RoundEnd;
using StateMachine.Base;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The victory or defeat banner shows at round over and hides when the score screen opens.
    /// </summary>
    public partial class AnnouncementsUi
    {
        private void RegisterEventListener()
        {
            BaseRoundOverState.RoundOverClient += OnRoundOverClient;
            RoundEndUiController.instance.ScoreScreenOpened += OnScoreScreenOpened;
        }

        private void ClearEventListeners()
        {
            BaseRoundOverState.RoundOverClient -= OnRoundOverClient;
            if (RoundEndUiController.instance != null)
            {
                RoundEndUiController.instance.ScoreScreenOpened -= OnScoreScreenOpened;
            }
        }
    }
}
