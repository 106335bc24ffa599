/*
 * Popup request with empty title and text whose only payload is a disconnection type, kept in a
 * public field that callers can still change.
 */
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Types;

public class ConnectionLostPopupRequest : BasePopupRequest
{
    public ForcedDisconnectionType DisconnectionType;

    public ConnectionLostPopupRequest(PopupButtonType buttonType, ForcedDisconnectionType disconnectionType) : base(string.Empty, string.Empty, buttonType)
    {
        DisconnectionType = disconnectionType;
    }
}
