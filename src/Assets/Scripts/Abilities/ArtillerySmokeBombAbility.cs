/*
 * Artillery spawn that turns each spawned smoke bomb into a networked smoke cloud. Spawn
 * subscribes to the bomb's ReadySpreadSmoke event, and the handler unsubscribes itself so it runs
 * at most once per bomb. It then plays the SmokeBombCloud effect on clients at the spread
 * position.
 */
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Abilities
{
    public class ArtillerySmokeBombAbility : ArtillerySpawnAbility
    {
        protected override BaseSpawnable Spawn(int spawnIndex)
        {
            BaseSpawnable baseSpawnable = base.Spawn(spawnIndex);
            SmokeBomb bomb = (SmokeBomb)baseSpawnable;

            if (bomb != null)
                bomb.ReadySpreadSmoke += OnBombReadyToSpreadSmoke;

            return baseSpawnable;
        }

        private void OnBombReadyToSpreadSmoke(SmokeBomb instance, Vector3 spreadPosition)
        {
            if (instance != null)
                instance.ReadySpreadSmoke -= OnBombReadyToSpreadSmoke;

            EffectManager.Instance.PlayEffectOnClients(EffectType.SmokeBombCloud, spreadPosition, 1f, 5f, new NetworkInstanceId());
        }
    }
}
