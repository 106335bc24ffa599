/*
 * A networked wall that the server destroys after its lifetime ends or when its Damageable dies,
 * whichever comes first. The server copies its spawn yaw into a synced field. Each client applies
 * that yaw on start and then tilts the visual model by a small random amount. Clients play an
 * explosion when the wall is destroyed over the network. The region at the end hand-writes UNET
 * serialization for the single synced field under dirty bit 2.
 */
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    [UsedImplicitly]
    [RequireComponent(typeof(BoxCollider), typeof(Damageable))]
    public class MonsterWall : BaseSpawnable
    {
        [SerializeField]
        [Tooltip("The visual model of the wall")]
        private Transform _model;
        /// <summary>
        /// Yaw in degrees, set by the server on start and read by clients in OnStartClient.
        /// </summary>
        [SyncVar]
        private float _yRotationSyncVar;

        [SerializeField]
        [JsonProperty]
        [Tooltip("How long (in seconds) should the wall be automatically destroyed after it was created")]
        [Range(1f, 10f)]
        private float _lifeTime = 3f;
        [SerializeField]
        [JsonProperty]
        [Tooltip("How much randomness should we add to the visual rotation of the wall model")]
        private Vector3 _visualRandomnessLimit = new Vector3(5f, 15f, 5f);

        public override void OnStartServer()
        {
            base.OnStartServer();

            // Setting through the property marks the dirty bit, so the yaw is sent to clients.
            Network_yRotationSyncVar = transform.eulerAngles.y;

            // The string Invoke schedules the lifetime timeout. OnDied cancels it if the wall dies
            // first.
            Invoke("DestroyWall", _lifeTime);
            GetComponent<Damageable>().Died += OnDied;
        }

        private void OnDied(Damageable damageable)
        {
            // Cancels the pending lifetime timeout, so DestroyWall is not called a second time.
            CancelInvoke();
            DestroyWall();
        }

        [Server]
        private void DestroyWall()
        {
            NetworkServer.Destroy(gameObject);
        }

        public override void OnNetworkDestroy()
        {
            base.OnNetworkDestroy();
            // A dedicated server returns here; only instances that are clients play the explosion.
            if (!isClient)
            {
                return;
            }

            CancelInvoke();

            if (EffectManager.Instance != null)
            {
                EffectManager.Instance.InstantiateAndPlayEffect(EffectType.Explosion, transform.position, 4f);
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            var baseAngle = transform.eulerAngles;
            baseAngle.y = _yRotationSyncVar;
            transform.eulerAngles = baseAngle;

            // The random offset is rolled locally on each client and is not synced, so the tilt
            // can differ between clients.
            var eulerAngles = _model.eulerAngles +
                              new Vector3(Random.Range(-_visualRandomnessLimit.x, _visualRandomnessLimit.x),
                                  Random.Range(-_visualRandomnessLimit.y, _visualRandomnessLimit.y),
                                  Random.Range(-_visualRandomnessLimit.z, _visualRandomnessLimit.z));
            _model.eulerAngles = eulerAngles;
        }

        #region "UNET RAW"

        public float Network_yRotationSyncVar
        {
            get
            {
                return _yRotationSyncVar;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                // Stores the value and sets dirty bit 2, so the next OnSerialize includes it.
                SetSyncVar(value, ref _yRotationSyncVar, 2u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool baseResult = base.OnSerialize(writer, forceAll);
            // The initial state writes the yaw with no dirty mask, matching the initialState
            // branch of OnDeserialize.
            if (forceAll)
            {
                writer.Write(_yRotationSyncVar);
                return true;
            }
            bool result = false;
            if ((base.syncVarDirtyBits & 2u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_yRotationSyncVar);
            }
            if (!result)
            {
                // When nothing is dirty the mask is still written, which keeps the reader's
                // ReadPackedUInt32 aligned.
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return result || baseResult;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                _yRotationSyncVar = reader.ReadSingle();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 2) != 0)
            {
                _yRotationSyncVar = reader.ReadSingle();
            }
        }

        #endregion
    }
}
