/*
 * Describes an artillery projectile weapon with a crosshair, a maximum range and a minimum flight
 * time; the two numeric limits are opt-in JSON fields set in the Unity inspector, and the aim
 * point is read from the crosshair.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public class ArtilleryProjectileWeapon : BaseProjectileWeapon, IArtilleryWeapon
{
    /// <summary>
    /// Not JSON-serialized, so it must be assigned in the inspector before AimPosition is read.
    /// </summary>
    [SerializeField] private ArtilleryCrosshair _artilleryCrosshair;

    [Tooltip("The minimum time that this projectile will fly before hitting the target")]
    [JsonProperty]
    [SerializeField, Range(0, 10)]
    private float _minimumFireTimeOfTravel;

    [Tooltip("The maximum distance from the firing unit that this weapon can fire")]
    [JsonProperty]
    [SerializeField, Range(0, 5000)]
    private float _maxDistance;

    public float MaxDistance => _maxDistance;

    public float MinimumFireTimeOfTravel => _minimumFireTimeOfTravel;

    public ArtilleryCrosshair ArtilleryCrosshair => _artilleryCrosshair;

    public Vector3 AimPosition
    {
        get
        {
            // World position read fresh on each call, so the aim follows the crosshair with no
            // caching.
            return _artilleryCrosshair.transform.position;
        }
    }
}
