/*
 * On the server only, covers the screens of human army players with acid. Each living army unit
 * whose server-side controller exists and is not a bot gets a targeted call on its own client
 * connection carrying _duration. Bots, dead units and units without a server controller are
 * skipped, and no client-side effect runs here.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class AcidCoverCloudAbility : BaseMonsterAbility
{
    [SerializeField]
    [Range(1, 10)]
    [Tooltip("Duration of ability effect on army players")]
    [JsonProperty]
    private float _duration = 4f;

    protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input = null)
    {
        if (!isServer)
            return;

        foreach (var unit in UnitManager.ArmyUnits)
        {
            if (!unit.Damageable.IsAlive)
                continue;

            var player = unit.PlayerController.ServerController;
            if (player == null || player.IsBot)
                continue;

            player.ClientController.CallTargetCoverScreenWithAcid(player.connectionToClient, _duration);
        }
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input = null)
    {
    }
}
