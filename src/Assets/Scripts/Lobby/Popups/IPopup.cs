/*
 * Popup contract: TryShow returns whether it showed and outputs an RSG promise, and Hide takes
 * confirm and force-close flags.
 */
using Assets.Scripts.Lobby.Popups.Requests;
using RSG;

namespace Assets.Scripts.Lobby.Popups
{
	public interface IPopup
	{
		bool TryShow(BasePopupRequest request, out IPromise promise);

		void Hide(bool isConfirm, bool isForceClose = false);

		string Name
		{
			get;
		}

		bool IsDisplayed
		{
			get;
		}
	}
}
