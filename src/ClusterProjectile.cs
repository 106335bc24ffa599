/*
 * A projectile that explodes several times along its forward direction instead of once. Explode
 * starts the ClusterExplosion coroutine and then runs the client visual finalization. Each step
 * applies explosion damage and server-side handling, moves further forward, shrinks the blast
 * radius, and waits. The last step is followed by FinalizeDestruction.
 */
using System.Collections;
using Assets.Scripts.Weapons;
using Newtonsoft.Json;
using MideRel.Utils;
using UnityEngine;
using UnityEngine.Networking;

[JsonObject(MemberSerialization.OptIn)]
public class ClusterProjectile : TrailTimedProjectile
{
    [SerializeField, Tooltip("The amount of followup explosions to spawn"), JsonProperty, Range(1f, 10f)]
    private int _explosionAmount = 3;

    [SerializeField, Tooltip("The buffer distance to add between each explosion"), JsonProperty, Range(0.0f, 20.0f)]
    private float _explosionDistance = 7.0f;

    [SerializeField, Tooltip("The delay between every consecutive explosion"), JsonProperty, Range(0f, 1f)]
    private float _explosionDelay = 0.5f;

    [SerializeField, Tooltip("The size (in percent) of each consecutive explosion compared to the past one"), JsonProperty, Range(0.1f, 1f)]
    private float _explosionSizeDecrease = 0.7f;

    protected override void Explode(Collider other = null)
    {
        // Guard so repeated triggers, such as several collisions, start the sequence only once.
        if (DidExplode())
            return;

        // Unity stops a coroutine along with the object hosting it, so hosting this one on the
        // helper object ties its lifetime to the helper rather than to this projectile.
        JBMonoHelper.HelperGameObject.StartCoroutine(ClusterExplosion());
        ClientVisualFinalization();
    }

    private IEnumerator ClusterExplosion()
    {
        // The weapon reference may already be gone, so we do a simple check
        if (Weapon == null)
            yield break;

        var explosionPosition = transform.position;
        var blastRadius = Weapon.BlastRadius;
        for (int explosionIndex = 0; explosionIndex < _explosionAmount; explosionIndex++)
        {
            // Explosion logic
            ExplosionLogic(explosionPosition, blastRadius, Weapon.Damage, Weapon.DamageLayerMask, BaseUnit, Weapon.DamageFulloffCurve);
            HandleExplosionServerSide(explosionPosition, blastRadius);

            // Move explosion position forward
            explosionPosition += transform.forward * blastRadius * _explosionDistance;
            blastRadius *= _explosionSizeDecrease;
            // The delay also follows the last blast, so three explosions at 0.5s reach
            // FinalizeDestruction after 1.5s.
            yield return new WaitForSeconds(_explosionDelay);
        }

        // Finalization callback (destroy etc)
        FinalizeDestruction();
    }
}
