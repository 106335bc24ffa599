/*
 * Raises one Collided event for both character-controller hits and trigger entries, and drops
 * every subscriber on destroy.
 */
using System;
using UnityEngine;

public class UnitCollisionHandler : MonoBehaviour
{
    public event Action<Collider> Collided;

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        Collided.SafeInvoke(hit.collider);
    }

    private void OnTriggerEnter(Collider other)
    {
        Collided.SafeInvoke(other);
    }

    private void OnDestroy()
    {
        Collided = null;
    }
}
