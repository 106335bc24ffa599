/*
 * Base for screen controllers. The constructor hooks the view's Awoke, Started, Disabled and
 * Destroyed events to virtual methods that subclasses override, and when the view reports
 * Destroyed those handlers are detached.
 */
namespace Cobra.Scripts.UI.Leaderboards
{
    public abstract class BaseScreenController
    {
        private BaseScreenView _baseScreenView;

        protected BaseScreenController(BaseScreenView view)
        {
            SetView(view);
        }

        private void SetView(BaseScreenView view)
        {
            _baseScreenView = view;

            // Removing each handler before adding it keeps the handler from being registered
            // twice.
            _baseScreenView.Awoke -= OnViewAwoke;
            _baseScreenView.Awoke += OnViewAwoke;
            _baseScreenView.Started -= OnViewStarted;
            _baseScreenView.Started += OnViewStarted;
            _baseScreenView.Disabled -= OnViewDisabled;
            _baseScreenView.Disabled += OnViewDisabled;
            _baseScreenView.Destroyed -= OnViewDestroyed;
            _baseScreenView.Destroyed += OnViewDestroyed;
        }

        protected virtual void OnViewAwoke() { }
        protected virtual void OnViewStarted() { }
        protected virtual void OnViewEnabled() { }
        protected virtual void OnViewDisabled() { }

        /// <summary>
        /// An override must call this base method, or the handlers stay attached to the view.
        /// </summary>
        protected virtual void OnViewDestroyed()
        {
            if (_baseScreenView != null)
            {
                _baseScreenView.Awoke -= OnViewAwoke;
                _baseScreenView.Started -= OnViewStarted;
                _baseScreenView.Disabled -= OnViewDisabled;
                _baseScreenView.Destroyed -= OnViewDestroyed;
            }
        }
    }
}
