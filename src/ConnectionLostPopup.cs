/*
 * Picks a title and description for the connection-lost popup from the disconnection type in the
 * request. Every type shares the return-to-lobby description except a wrong version, which points
 * to the app store, and the reconnect case, which says a reconnect is being tried.
 */
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Types;
using System;

public class ConnectionLostPopup : BasePopup<ConnectionLostPopupRequest>
{
	private const string OkToLobbyDescription = "CLICK \"OK\" TO RETURN TO LOBBY";
    private const string ConnectionLostTitle = "CONNECTION LOST";
    private const string ProblemConnectingTitle = "PROBLEM CONNECTING";
    private const string DisconnectedActivityTitle = "DISCONNECTED DUE TO INACTIVITY";
    private const string OldGameVersionTitle = "OLD GAME VERSION";
    private const string OldGameDescription = "CLICK \"OK\" TO GO TO THE APP STORE";
    private const string ReconnectDescription = "ATTEMPTING TO RECONNECT, CLICK \"OK\" TO RETURN TO LOBBY NOW";

	public override string Name { get { return "ConnectionLostPopup"; } }

    protected override void ShowInternal(ConnectionLostPopupRequest request)
    {
        // Set first so every case that does not override it keeps this text.
        Text.text = OkToLobbyDescription;
        // The general and another-device cases share one title, as do wrong credentials and
        // timeout.
        switch (request.DisconnectionType)
        {
            case ForcedDisconnectionType.General:
            case ForcedDisconnectionType.ConnectedFromAnotherDevice:
                Title.text = ConnectionLostTitle;
                break;
            case ForcedDisconnectionType.WrongCredentials:
            case ForcedDisconnectionType.Timeout:
                Title.text = ProblemConnectingTitle;
                break;
            case ForcedDisconnectionType.Idle:
                Title.text = DisconnectedActivityTitle;
                break;
            case ForcedDisconnectionType.WrongVersion:
                Title.text = OldGameVersionTitle;
                Text.text = OldGameDescription;
                break;
            case ForcedDisconnectionType.ShouldReconnect:
                Title.text = ConnectionLostTitle;
                Text.text = ReconnectDescription;
                break;
            default:
                // An unlisted type throws from within TryShow after the popup object has already
                // been activated.
                throw new ArgumentOutOfRangeException();
        }
    }

    protected override void HideInternal()
    {
	}
}
