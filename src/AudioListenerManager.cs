/*
 * Keeps one AudioListener active by moving it between this object, the local unit or its model
 * container, an artillery crosshair, and a spectated object. Spawning or spectating adds a
 * listener to the new target and disables this object's own listener. Artillery mode swaps the
 * unit and crosshair listeners, and clearing the target re-enables this object's listener. Static
 * spectating and spawn events are hooked in Start and released in InternalOnDestroy.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Spectating;
using UnityEngine;

/// <summary>
/// Due to the fact that Unity only support 1 AudioListener, 
/// this class guarantee that only 1 AudioListener is running based on the local player movements
/// </summary>
[RequireComponent(typeof(AudioListener))]
public class AudioListenerManager : MonoSingleton<AudioListenerManager>
{
    private AudioListener _crosshairAudioListener;
    private AudioListener _managerAudioListener;
    private AudioListener _unitAudioListener;
    private bool _isSpectating;

    protected override void InternalInit()
    {}

    private void Start()
    {
        // RequireComponent guarantees this component exists on the same GameObject.
        _managerAudioListener = GetComponent<AudioListener>();
        SpectatingManager.StartSpectating += OnStartSpectating;
        SpectatingManager.StopSpectating += OnStopSpectating;
        PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
    }

    private void OnStartSpectating(GameObject spectatedGameObject)
    {
        _isSpectating = true;
        SetUnitAudioListener(spectatedGameObject);
    }

    private void OnStopSpectating()
    {
        _isSpectating = false;
    }

    private void SetUnitAudioListener(GameObject toSet)
    {
        // Old listeners are destroyed before a new one is added. The crosshair listener is removed
        // only when a unit listener existed.
        if (_unitAudioListener != null)
        {
            Destroy(_unitAudioListener);
            _unitAudioListener = null;

            if (_crosshairAudioListener != null)
            {
                Destroy(_crosshairAudioListener);
                _crosshairAudioListener = null;
            }
        }

        // The "== false" test uses Unity's destroyed-object check, catching a target that is
        // destroyed but not C# null.
        if (toSet == null || toSet == false)
        {
            if (_managerAudioListener != null && _managerAudioListener == true)
            {
                _managerAudioListener.enabled = true;
            }

            _unitAudioListener = null;
            return;
        }

        if (_managerAudioListener != null && _managerAudioListener == true)
        {
            _managerAudioListener.enabled = false;
        }

        _unitAudioListener = toSet.AddComponent<AudioListener>();
    }

    private void OnLocalUnitSpawned()
    {
        _isSpectating = false;
        var unit = PlayerControllerClient.Me.Unit;
        // The crosshair listener is created as abilities register, so it exists only for units
        // with an artillery weapon.
        unit.AbilityRegisteredHandler(LocalUnitAbilityRegistered);
        unit.Damageable.Died += OnLocalUnitDied;
        unit.Destroyed += OnLocalUnitDestroyed;
        // Unit events are subscribed on each spawn and are not removed here.
        unit.ArtilleryModeSet += OnLocalUnitArtilleryModeSet;

        if (unit.ModelContainer != null)
        {
            SetUnitAudioListener(unit.ModelContainer.gameObject);
        }
        else
        {
            SetUnitAudioListener(unit.gameObject);
        }
    }

    private void OnLocalUnitArtilleryModeSet(bool isArtilleryMode)
    {
        // Without a crosshair listener, the unit listener stays active in either mode.
        if (_crosshairAudioListener == null)
        {
            return;
        }

        _crosshairAudioListener.enabled = isArtilleryMode;

        if (_unitAudioListener != null)
        {
            _unitAudioListener.enabled = !isArtilleryMode;
        }
    }

    private void LocalUnitAbilityRegistered(BaseAbility baseAbility, int i)
    {
        var artilleryWeapon = baseAbility.GetComponentInChildren<IArtilleryWeapon>();
        if (artilleryWeapon == null || artilleryWeapon.ArtilleryCrosshair == null)
        {
            return;
        }

        _crosshairAudioListener = artilleryWeapon.ArtilleryCrosshair.gameObject.AddComponent<AudioListener>();
        // Starts disabled; OnLocalUnitArtilleryModeSet enables it only in artillery mode.
        _crosshairAudioListener.enabled = false;
    }

    /// <summary>
    /// While spectating, the listener belongs to the spectated target and is left alone; otherwise
    /// clearing the target destroys the unit and crosshair listeners and re-enables the manager's.
    /// </summary>
    private void OnLocalUnitDestroyed(float timePlayed)
    {
        if (_isSpectating)
        {
            return;
        }

        SetUnitAudioListener(null);
    }

    private void OnLocalUnitDied(Damageable damageable)
    {}

    protected override void InternalOnDestroy()
    {
        // Releasing the static events stops them from calling into this destroyed instance.
        SpectatingManager.StartSpectating -= OnStartSpectating;
        SpectatingManager.StopSpectating -= OnStopSpectating;
        PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
    }
}
