/*
 * On the server, each activation creates a configured number of spawnables at the owner's position
 * plus optional per-index offsets. Each one is initialised with the owner, this ability and the
 * level, then spawned on the network. Spawned objects are tracked oldest first; when a cap is set,
 * going over it destroys the oldest, and a tracked object that dies is dropped from the list. Each
 * change to the list is published through SpawnCountChanged as a byte. Separately,
 * SetupAbilityCounter and UpdateAbilityCounter write a current and a maximum count into two Text
 * fields.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Serialization;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using System.Collections.Generic;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.Abilities
{
    [Skip, JsonObject(MemberSerialization.OptIn)]
    public class SpawnAbility : BaseAbility, ISpawnAbility
    {
        public int MaxNumberOfObjects
        {
            get { return _maxNumberOfObjects; }
        }

        [JsonProperty, Range(0, 20), SerializeField, Tooltip("Maximum number of objects spawned before removing oldest one (0 = infinite amount)")]
        private int _maxNumberOfObjects;

        public Assets.Scripts.Types.SpawnableType SpawnableType
        {
            get { return _spawnableType; }
        }

        [SerializeField]
        private Assets.Scripts.Types.SpawnableType _spawnableType;

        [Range(1, 10), SerializeField]
        private int _activationSpawnCount = 1;

        [SerializeField]
        private Vector3[] _spawnPositionsDelta;

        private Text _abilityCounterTextCurrent = null;

        private Text _abilityCounterTextMax = null;

        private readonly List<BaseSpawnable> _objectsSpawned = new List<BaseSpawnable>();

        public event Action<byte> SpawnCountChanged;

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            if (!isServer)
            {
                return;
            }

            // For each object, Init, the level and ApplyLevelModifiers all run before
            // NetworkServer.Spawn, so the object is fully configured when it is spawned on the
            // network.
            for (var i = 0; i < _activationSpawnCount; i++)
            {
                var spawnedObject = Spawn(i);

                if (spawnedObject == null)
                {
                    continue;
                }

                spawnedObject.Init(OwningBaseUnit, this);
                spawnedObject.NetworkLevelSyncVar = Level;
                spawnedObject.ApplyLevelModifiers();
                NetworkServer.Spawn(spawnedObject.gameObject);
            }
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            // No effects for activation
        }

        protected virtual BaseSpawnable Spawn(int spawnIndex)
        {
            if (!isServer)
            {
                return null;
            }

            var objectSpawned = GameResourceSerializationManager.InstansiateSpawnable(_spawnableType);

            objectSpawned.transform.position = GetSpawnPosition().AsVector3();

            // Offsets are optional per index, e.g. with 3 spawns and 2 offsets the third object
            // stays at the base position.
            if (_spawnPositionsDelta.Length > spawnIndex)
            {
                objectSpawned.transform.position += _spawnPositionsDelta[spawnIndex];
            }

            objectSpawned.transform.rotation = Quaternion.identity;

            UnitManager.RegisterSpawnable(objectSpawned);
            
            var damageable = objectSpawned.GetComponent<Damageable>();

            // With no cap, deaths are not tracked and the list only grows. With a cap, a dying
            // object leaves the list and frees a slot.
            if (damageable != null && _maxNumberOfObjects != 0)
            {
                damageable.Died += (Damageable _) =>
                {
                    OnSpawnedObjectDestroyed(objectSpawned);
                };
            }

            _objectsSpawned.Add(objectSpawned);

            // Example: with a cap of 2, adding a third object gives a count of 3, so the first
            // object is destroyed and removed, leaving 2 including the new one.
            if (_maxNumberOfObjects != 0 && _objectsSpawned.Count > _maxNumberOfObjects)
            {
                DestroySpawnedObject(_objectsSpawned[0]);
                _objectsSpawned.RemoveAt(0);
            }
            
            UpdateSpawnedCount();

            return objectSpawned;
        }

        protected virtual UnityEngine.Vector2 GetSpawnPosition()
        {
            return OwningBaseUnit.transform.position.ToVector2();
        }

        public override bool TryActivate(bool isFirstExecution, PlayerInputCommandInput input = null)
        {
            // Activation is refused without an owner, since the spawn position and Init both use
            // it.
            if (OwningBaseUnit == null)
            {
                return false;
            }

            return base.TryActivate(isFirstExecution, input);
        }

        private void UpdateSpawnedCount()
        {
            SpawnCountChanged.SafeInvoke((byte)_objectsSpawned.Count);
        }

        private void OnSpawnedObjectDestroyed(BaseSpawnable objectSpawned)
        {
            _objectsSpawned.Remove(objectSpawned);

            UpdateSpawnedCount();
        }

        public void SetupAbilityCounter(Text abilityCounterTextCurrent, Text abilityCounterTextMax)
        {
            _abilityCounterTextCurrent = abilityCounterTextCurrent;
            _abilityCounterTextMax = abilityCounterTextMax;

            UpdateAbilityCounter(0);
        }

        /// <summary>
        /// Requires SetupAbilityCounter to have supplied both Text fields first. The maximum shows
        /// 0 for an uncapped ability.
        /// </summary>
        public void UpdateAbilityCounter(byte count)
        {
            _abilityCounterTextCurrent.text = count.ToString();
            _abilityCounterTextMax.text = _maxNumberOfObjects.ToString();
        }

        protected virtual void DestroySpawnedObject(BaseSpawnable objectToDestroy)
        {
            NetworkServer.Destroy(objectToDestroy.gameObject);
        }

        private void OnDestroy()
        {
            // Drops all subscribers once the ability is destroyed.
            SpawnCountChanged = null;
        }
    }
}
