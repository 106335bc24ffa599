/*
 * One-shot area slow: in Awake the server finds colliders on the freeze layers within the radius
 * and gives each unit a freeze with the set amount, duration and cap, and then the object destroys
 * itself at once on every peer.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using UnityEngine;
using Newtonsoft.Json;
[JsonObject(MemberSerialization.OptIn)]
public class FreezeBlast:MonoBehaviour
{
    [JsonProperty][SerializeField][Tooltip("Radius of freeze sphere")][Range(1f, 20f)]
    private float _radius = 5;
    [JsonProperty][SerializeField][Tooltip("The amount of freeze effect to targets within radius")][Range(0, 1f)]
    private float _freezeAmount=0.2f;
    [JsonProperty][SerializeField][Tooltip("The maximum combined freeze value this ability can reach to")][Range(0.1f, 1)]
    private float _maxFreeze=1;
    [JsonProperty][SerializeField][Tooltip("How long does the freeze effect")][Range(0.1f, 5)]
    private float _freezeDuration=0.4f;
    [JsonProperty][SerializeField]
    private LayerMask _freezeLayerMask=Masks.Monster;
    

    private void Awake()
    {
      if(WelrenexNetworkManager.IsServer)
      {
        Collider[] collisions=PhysicsCastingUtil.SphereCast(transform.position,_radius,_freezeLayerMask);
        ApplyFreeze(collisions);
      }
      // Destroy runs on clients as well, so no lasting blast object remains on any peer.
      Destroy(gameObject);
       
    }

    private void ApplyFreeze(Collider[] collisions)
    {
        if (collisions == null || collisions.Length == 0) return;

        foreach (Collider collision in collisions)
        {
            BaseUnit baseUnit = collision.GetComponent<BaseUnit>();

            // Colliders on the mask that have no BaseUnit are skipped.
            if (baseUnit == null) continue;

            // No source unit or weapon is passed, only the target and the freeze values.
            Assets.Scripts.Utils.AbilityUtil.ApplyAbilityFreezeEffectOnEnemy(
                null,
                baseUnit,
                null,
                _freezeAmount, 
                _freezeDuration,
                _maxFreeze);
        }
    }
}
