/*
 * A placeable pylon that links itself to nearby pylons. On startup it finds every EnergyPylon
 * within _range and instantiates a PylonConnector from itself to each one. Startup runs once per
 * peer: in OnStartServer on the server, or in OnStartClient on a pure client. A pylon only links
 * to pylons that already exist, so each pair is linked by whichever pylon starts later. The server
 * destroys the networked object when its Damageable dies, and clients play an explosion effect on
 * network destroy. OnDestroy raises Destroyed and unhooks the local-unit callback. That callback
 * shows the range indicator only for engineers.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [RequireComponent(typeof(Damageable))]
    [JsonObject(MemberSerialization.OptIn)]
    [Beebyte.Obfuscator.Skip]
    public class EnergyPylon : BaseSpawnable
    {
        [SerializeField, Tooltip("The transform where we want to place the connector")]
        private Transform _connectorHookTransform;

        [SerializeField, Tooltip("The range indicator to display range for engineers")]
        private Transform _engineerRangeIndicator;

        [SerializeField, Tooltip("Prefab to the pylon connector which has the effect on the monster")]
        private PylonConnector _pylonConnectorPrefab;

        [SerializeField, Range(1f, 50f), JsonProperty, Tooltip("The maximum range another pylon can connect to")]
        private float _range;

        public Transform ConnectorHookTransform { get { return _connectorHookTransform; } }

        public override void OnStartServer()
        {
            base.OnStartServer();
            Startup();
            // Death is handled on the server only. The destroy then propagates to clients, which
            // triggers OnNetworkDestroy there.
            GetComponent<Damageable>().Died += OnDiedOnServer;
        }

        [Server]
        private void OnDiedOnServer(Damageable damageable)
        {
            NetworkServer.Destroy(gameObject);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // For server we do it on server start
            if (false == isServer)
                Startup();

            // This subscription is removed in OnDestroy, so the static event does not keep calling
            // a destroyed pylon.
            PlayerControllerClient.LocalUnitSpawned += PlayerControllerClientOnLocalUnitSpawned;
        }

        private void Startup()
        {
            var closeByObjects = Physics.OverlapSphere(transform.position, _range);
            if (closeByObjects == null || closeByObjects.Length == 0)
                return;

            foreach (var closeByObject in closeByObjects)
            {
                var closeByPylon = closeByObject.GetComponent<EnergyPylon>();
                // OverlapSphere also returns this pylon's own colliders, so it is skipped here to
                // avoid linking a pylon to itself.
                if (closeByPylon == null || closeByPylon == this)
                    continue;

                Connect(closeByPylon);
            }
        }

        [Client]
        private void PlayerControllerClientOnLocalUnitSpawned()
        {
            if (PlayerControllerClient.Me.Unit.Type != UnitType.Engineer)
            {
                _engineerRangeIndicator.gameObject.SetActive(false);
                return;
            }

            // Ensure it's active and scaled properly
            _engineerRangeIndicator.gameObject.SetActive(true);
            // The indicator is scaled to the diameter, for example a range of 10 gives 20 x 0 x
            // 20.
            _engineerRangeIndicator.localScale = new Vector3(_range * 2, 0, _range * 2);
        }

        private void Connect(EnergyPylon otherPylon)
        {
            // The connector is a local instance, not a network spawn. Each peer creates its own
            // during Startup.
            var pylonConnector = Instantiate(_pylonConnectorPrefab);
            pylonConnector.Setup(this, otherPylon);
        }

        public event Action Destroyed;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            PlayerControllerClient.LocalUnitSpawned -= PlayerControllerClientOnLocalUnitSpawned;

            Destroyed.SafeInvoke();
            // Clearing the event after raising it drops all subscribers, so none are called again
            // or kept alive.
            Destroyed = null;
        }

        public override void OnNetworkDestroy()
        {
            base.OnNetworkDestroy();

            // Play the explosion effect on clients
            if (isClient && EffectManager.Instance != null)
                EffectManager.Instance.InstantiateAndPlayEffect(EffectType.Explosion, transform.position, 4);
        }
    }
}
