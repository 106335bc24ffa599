/*
 * Monster ability that, on the server's first execution only, deals a fixed 1000 explosive damage
 * to the affected layers within the cast range around the monster. It then stuns ground army units
 * found by a lag-compensated area query and surrounds the monster with networked wall spawnables
 * placed at that same range. PhysicsCastData supplies both the damage radius and the radius of the
 * wall ring, so changing its range moves the walls too. Clients get no effects.
 */
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Serialization;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    [RequireComponent(typeof(PhysicsCastData))]
    public class MonsterBlastWaveAbility : BaseMonsterAbility
    {
        private PhysicsCastData _physicsCastData;
        [JsonProperty]
        [SerializeField]
        [Tooltip("What collider layers are affected by the blast wave")]
        private LayerMask _affectedLayers;
        [JsonProperty]
        [SerializeField]
        [Tooltip("How long should ground units be stunned")]
        [Range(0, 10)]
        private float _stunDuration = 1.5f;

        protected override void Start() {
            base.Start();
            _physicsCastData = GetComponent<PhysicsCastData>();
        }

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input) {
            // Clients and re-executions return here, so the damage, stuns and walls are created
            // once, by the server.
            if (!isServer || !isFirstExecution) {
                return;
            }
            DamageManager.ApplyExplosiveDamage(
                this, 
                OwnerMonster.transform.position, 
                _physicsCastData.ActualRange, 
                1000f,
                (int)_affectedLayers,
                OwnerMonster,
                null);

            StunGroundUnits(input);
            CreateWallCircle();
        }

        private void StunGroundUnits(PlayerInputCommandInput input) {
            List<Damageable> damageables = null;
            // The query is wrapped in LagCompensateAction with the triggering input; the list is
            // filled inside the callback and read after it returns.
            LagCompensateAction(input, a => {
                damageables = AOEWeaponUtil.GetValidHitDamageables(transform.position,
                Quaternion.identity, _physicsCastData, Masks.GroundArmyUnits);
            });
           
            foreach (var validHitDamageable in damageables) 
            {
                // A damageable without a BaseUnit cannot be stunned and is skipped.
                if (validHitDamageable.BaseUnit == null) 
                {
                    continue;
                }
                validHitDamageable.BaseUnit.StunUnit(_stunDuration, null);
            }
        }

        private void CreateWallCircle() {
            BaseSpawnable spawnablePrefab = GameResourceManager.SpawnablesResourceManager.GetPrefab(SpawnableType.MonsterWall);
            Vector3 boxColliderSize = spawnablePrefab.GetComponent<BoxCollider>().size;
            boxColliderSize.Scale(spawnablePrefab.transform.localScale);

            // Half of the wall's scaled width is the half-chord each wall covers on the circle.
            float radius = boxColliderSize.x / 2;
            float wallDistanceFromMonster = _physicsCastData.ActualRange;
            // Each wall covers an angle of 2*asin(halfWidth/range); for example, a wall 4 wide at
            // range 10 covers 2*asin(0.2), about 23.07°.
            float angleSpacing = Mathf.Asin(radius / wallDistanceFromMonster) * Mathf.Rad2Deg * 2;
            Vector3 monsterPosition = transform.position;
            Vector3 wallPosition = Vector3.zero;

            // Continuing the example, floor(360/23.07) gives 15 walls with 13.9° left over, so
            // each wall gets 0.93° more and the spacing becomes 24°, spreading the ring evenly.
            int wallCount = Mathf.FloorToInt(360 / angleSpacing);
            //take rounding down into consideration by distributing the leftover circumference to the individual walls
            //note: does not take distance between walls into consideration
            var leftOverAngle = 360 - wallCount * angleSpacing;
            var leftShareOfAngle = leftOverAngle / wallCount;
            angleSpacing += leftShareOfAngle;

            for (int i=0; i< wallCount; i++) {
                // Walls sit on a horizontal circle at the monster's height, starting on the +x
                // axis and moving toward +z.
                float rad = angleSpacing * i * Mathf.Deg2Rad;

                //position
                wallPosition.z = monsterPosition.z + wallDistanceFromMonster * Mathf.Sin(rad);
                wallPosition.x = monsterPosition.x + wallDistanceFromMonster * Mathf.Cos(rad);
                wallPosition.y = monsterPosition.y;

                BaseSpawnable monsterWall = GameResourceSerializationManager.InstansiateSpawnable(SpawnableType.MonsterWall);
                monsterWall.transform.position = wallPosition;

                //rotiation
                monsterWall.transform.forward = (monsterPosition - wallPosition).normalized;

                // Each wall is replicated to clients; this is reached only on the server because
                // of the guard in ActivateLogic.
                NetworkServer.Spawn(monsterWall.gameObject);
            }
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input) {
           //noop 
        }
    }
}
