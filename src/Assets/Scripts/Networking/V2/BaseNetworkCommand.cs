/*
 * Command base; the flag starts true until the client entity clears it.
 */
namespace Assets.Scripts.Networking.V2
{
    public abstract class BaseNetworkCommand
    {
        public bool IsFirstExecution = true;
    }
}
