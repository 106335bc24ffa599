using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers.Interfaces;
using Assets.Scripts.Player.Controller;

/// <summary>
/// Makes monsters of the players who have waited longest: mutation points grow each round a player
/// is not a monster, so the most points go first, and among equals the one logged in earliest.
/// </summary>
public class MonsterLongestTimeSelectionManager : IMonsterSelectionManager
{
    public List<PlayerControllerServer> SelectNewMonsters(int monsterAmount, List<PlayerControllerServer> players)
    {
        return players
            .OrderByDescending(player => player.MutationPoints)
            .ThenBy(player => player.LoginTime)
            .Take(monsterAmount)
            .ToList();
    }
}
