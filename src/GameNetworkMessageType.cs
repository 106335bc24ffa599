/// <summary>
/// Network message type codes stored as short, numbered 48 through 61.
/// </summary>
public enum GameNetworkMessageType : short
{
	PlayerInput = 48,
	PlayerObjectSpawned = 49,
	ShowUnitSelectionScreen = 50,
	GameStarting = 51,
	Teleported = 52,
	DamageInflicted = 53,
	WorldState = 54,
	PauseEditor = 55,
	Handshake = 56,
	ClientControllerSpawned = 57,
	FriendStatusChanged = 58,
	SquadMemberUnitEvent = 59,
	LeaveForSquad = 60,
	ForceDisconnect = 61
}
