/*
 * Binds the player input and state types into a command tagged as PlayerInput.
 */
namespace Assets.Scripts.Networking.V2.Player
{
  public class PlayerInputCommand : CobraCommand<PlayerInputCommandInput, PlayerInputCommandState>
  {
    public override GameNetworkMessageType Id => GameNetworkMessageType.PlayerInput;
  }
}
