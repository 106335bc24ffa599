/*
 * Stretches a connector between the hook points of two pylons and destroys itself when either
 * pylon is destroyed.
 */
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    public class PylonConnector : MonoBehaviour
    {
        private EnergyPylon _a;
        private EnergyPylon _b;

        public void Setup(EnergyPylon a, EnergyPylon b)
        {
            if (a == null || b == null)
            {
                Destroy(gameObject);
                return;
            }

            // Parented to pylon a, with local X pointing toward b and X scale set to the distance
            // between the two hooks.
            var baseOffset = b.ConnectorHookTransform.position - a.ConnectorHookTransform.position;
            transform.SetParent(a.ConnectorHookTransform);
            transform.localPosition = Vector3.zero;
            transform.right = baseOffset.normalized;
            transform.localScale = new Vector3(baseOffset.magnitude, transform.position.y, 1);

            a.Destroyed += OnConnectedPylonDestroyed;
            b.Destroyed += OnConnectedPylonDestroyed;

            _a = a;
            _b = b;
        }

        private void OnConnectedPylonDestroyed()
        {
            Destroy(gameObject);

            // Unsubscribes from both pylons, so the surviving pylon's later Destroyed event does
            // not call back here.
            _a.Destroyed -= OnConnectedPylonDestroyed;
            _b.Destroyed -= OnConnectedPylonDestroyed;
        }
    }
}
