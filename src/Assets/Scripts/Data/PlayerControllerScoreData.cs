using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// A round's score line together with the server controller of the player it belongs to.
    /// </summary>
    public class PlayerControllerScoreData
    {
        public PlayerControllerServer PlayerControllerServer;

        public PlayerScoreData PlayerScore;
    }
}
