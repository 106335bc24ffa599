/*
 * Picks monster players by weighted random draws without replacement, weighting each player by
 * mutation points. Players with positive points enter the pool first, and the rest join at weight
 * 1 only if the pool is smaller than the request. The returned list can hold fewer than
 * monsterAmount players.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers.Interfaces;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Server.WeightedRandom;
using UnityEngine;

public class MonsterWeightedRandomSelectionManager : IMonsterSelectionManager
{
    public List<PlayerControllerServer> SelectNewMonsters(int monsterAmount, List<PlayerControllerServer> playerControllers)
    {
        WeightedChanceGenerator<PlayerControllerServer> playersToSearch = new WeightedChanceGenerator<PlayerControllerServer>();

	    foreach (PlayerControllerServer newMonsterPlayerController in playerControllers)
	    {
            // Zero or negative points cannot act as a weight, so these players wait for the
            // fallback pass.
            if (newMonsterPlayerController.MutationPoints <= 0)
            {
                continue;
            }

		    playersToSearch.AddChance(new WeightedChance<PlayerControllerServer>(newMonsterPlayerController.MutationPoints, newMonsterPlayerController));
	    }
		
		//safeguard for picking more than we can from list
		//will pick zero weight players after positive weighted players
	    if (playersToSearch.CountChances() < monsterAmount)
	    {
	        foreach (var player in playerControllers)
	        {
	            if (player.MutationPoints > 0)
	            {
	                continue;
	            }

	            // Equal weight 1 makes fallback players interchangeable, though a player with 100
	            // points still outweighs each of them a hundredfold.
	            playersToSearch.AddChance(new WeightedChance<PlayerControllerServer>(1f, player));
	        }
	    }

        if (playersToSearch.CountChances() < monsterAmount)
        {
            Debug.LogErrorFormat("Not enough players to choose {0} monsters. Choosing only {1}", monsterAmount, playersToSearch.CountChances());
        }

		List<PlayerControllerServer> chosenMonsterPlayers = new List<PlayerControllerServer>(monsterAmount);
		// The pool-size check ends the loop early once every candidate has been drawn.
		for(int i = 0; i < monsterAmount && playersToSearch.CountChances() > 0; i++)
		{
			PlayerControllerServer newMonsterPlayerController = playersToSearch.GenerateWeightedResult();
			// Removing the pick keeps a player from being drawn twice.
			playersToSearch.RemoveChance(newMonsterPlayerController);
			chosenMonsterPlayers.Add(newMonsterPlayerController);
		}

        return chosenMonsterPlayers;
    }
}
