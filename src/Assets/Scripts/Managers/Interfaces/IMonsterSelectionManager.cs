using System.Collections.Generic;
using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.Managers.Interfaces
{
    /// <summary>
    /// Chooses which players play a monster in the coming round.
    /// </summary>
    public interface IMonsterSelectionManager
    {
        List<PlayerControllerServer> SelectNewMonsters(int monsterAmount, List<PlayerControllerServer> players);
    }
}
