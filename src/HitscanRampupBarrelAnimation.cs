/*
 * Spins a barrel on clients at a speed scaled by the parent hitscan weapon's rampup ratio, and
 * turns Update off while the ratio is 0 or below.
 */
using MideRel.Extensions;
using UnityEngine;
using Assets.Scripts.Networking;

/// <summary>
/// Barrel rotation animation for hitscans. rotation is determined by weapon rampup ratio
/// </summary>
public class HitscanRampupBarrelAnimation : MonoBehaviour
{
    #region Private member data
    [SerializeField]
    private Transform _barrel;

    [SerializeField]
    private Vector3 _maximumRotationSpeed;

    #endregion Private member data

    #region Private member data
    private float _rotationSpeed;
    #endregion Private member data

    #region Private Methods

    private void Start()
    {
        // On non-clients, or with no HitscanWeapon among the parents, the component removes itself
        // before it subscribes.
        if (!WelrenexNetworkManager.IsClient)
        {
            Destroy(this);
            return;
        }

        var hitscanAbility = transform.GetComponentInParents<Assets.Scripts.Weapons.HitscanWeapon>();
        if (hitscanAbility == null)
        {
            Destroy(this);
            return;
        }

        hitscanAbility.RampupRatioChanged += HitscanAbilityOnRampupRatioChanged;

        // Update stays off until the first positive ratio arrives.
        enabled = false;
    }

    private void HitscanAbilityOnRampupRatioChanged(float rampupRatio)
    {
        _rotationSpeed = rampupRatio;

        enabled = _rotationSpeed > 0;
    }

    private void Update()
    {
        // Degrees per second on each axis scaled by the ratio: a maximum of (0, 0, 720) at ratio
        // 0.5 turns 360 degrees a second.
        _barrel.Rotate(_maximumRotationSpeed * Time.deltaTime * _rotationSpeed);
    }

    #endregion
}
