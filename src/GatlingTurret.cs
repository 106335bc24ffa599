/*
 * Drives a mountable turret building that a GatlingTurretGunner unit operates. When the mountable
 * unit reports a gunner, the turret keeps a GatlingTurretGunner reference, listens for its death
 * and enables itself. Each frame it copies the gunner's rotation onto the turret base. On clients
 * it also spins the barrel while fire input keeps arriving. Detaching, either through a null
 * gunner report or the gunner's death, destroys the firing point the gunner handed over, drops the
 * reference and disables the component.
 */
using System.Collections;
using Assets.Scripts.Abilities;
using Assets.Scripts.Units.Network;
using UnityEngine;
using UnityEngine.Networking;

[Beebyte.Obfuscator.NoNeedToSkip]
[RequireComponent(typeof(BaseNetworkedMountableUnit), typeof(Building))]
public class GatlingTurret : NetworkBehaviour
{
    /// <summary>
    /// The base turret's rotation speed
    /// </summary>
    [SerializeField]
    [Range(0, 360)]
    [Tooltip("The base turret's rotation speed")]
    private float _baseTurretRotationSpeed = 2f;
    /// <summary>
    /// Read-only exposure of the serialized speed, which nothing in this class reads itself.
    /// </summary>
    public float BaseTurretRotationSpeed
    {
        get { return _baseTurretRotationSpeed; }
    }

    [Range(0, 1000)]
    [SerializeField]
    [Tooltip("The rotation speed for the barrel animation")]
    private float _barrelRotationAnimationSpeed = 1000f;

    /// <summary>
    /// The time it takes to lerp the animation
    /// </summary>
    [SerializeField]
    [Tooltip("The time it takes to lerp the animation")]
    [Range(0, 1)]
    private float _animationLerpTime = 1f;

    [SerializeField]
    private Transform _baseTurret;

    [SerializeField]
    private Transform _firingPointPosition;

    [SerializeField]
    private Transform _barrel;

    /// <summary>
    /// Firing point taken from the gunner's weapon and reparented under this turret, so the turret
    /// destroys it when the gunner detaches.
    /// </summary>
    private Transform _currentFiringPoint;

    private Damageable _damageable;
    public Damageable Damageable
    {
        get { return _damageable; }
    }

    public BaseNetworkedMountableUnit NetworkedMountableUnit { get; private set; }

    private GatlingTurretGunner _attachedGunner;

    private bool _animateBarrel;
    /// <summary>
    /// Ramp factor between 0 and 1 that scales the barrel spin, so the barrel speeds up and slows
    /// down instead of starting and stopping abruptly.
    /// </summary>
    private float _animationTimeScale;

    private void Awake()
    {
        _damageable = GetComponent<Damageable>();
        NetworkedMountableUnit = GetComponent<BaseNetworkedMountableUnit>();
        // Attachment is driven only by this event; without the subscription the turret would never
        // enable or pick up a gunner.
        NetworkedMountableUnit.AttachedGunnerUnit += OnAttachedGunnerUnit;
    }

    /// <summary>
    /// Snaps the given transform onto the turret's firing point anchor, with zero local offset and
    /// identity local rotation, so shots leave from the turret's muzzle.
    /// </summary>
    public void InitGatlingTurret(Transform firingPoint)
    {
        _currentFiringPoint = firingPoint;
        _currentFiringPoint.SetParent(_firingPointPosition);
        _currentFiringPoint.localPosition = Vector3.zero;
        _currentFiringPoint.localRotation = Quaternion.identity;
    }

    private void OnAttachedGunnerUnit(BaseGunnerUnit gunnerUnit)
    {
        // A null gunner is the detach signal.
        if (gunnerUnit == null)
        {
            DeassignGunner();
            return;
        }

        if (_attachedGunner != null)
        {
            Debug.LogError("Already has an attached gunner");
            return;
        }

        var gatlingTurretGunner = gunnerUnit as GatlingTurretGunner;
        if (gatlingTurretGunner == null)
        {
            Debug.LogError("No GatlingTurretGunner found");
            return;
        }

        _attachedGunner = gatlingTurretGunner;
        _attachedGunner.Damageable.Died += OnGunnerDied;
        enabled = true;
    }

    private void OnGunnerDied(Damageable damageable)
    {
        DeassignGunner();
    }

    private void DeassignGunner()
    {
        if (_currentFiringPoint != null)
        {
            // The firing point was reparented under this turret, so it is destroyed here along
            // with its GameObject.
            Destroy(_currentFiringPoint.gameObject);
        }

        if (_attachedGunner != null)
        {
            _attachedGunner.Damageable.Died -= OnGunnerDied;
        }

        _attachedGunner = null;
        enabled = false;
    }

    [Client]
    private IEnumerator DisableTurretAnimation(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        _animateBarrel = false;
    }

    [Client]
    public void TryActivateTurretAnimation()
    {
        // Each call stops the pending timer and starts a new one, so the barrel keeps spinning for
        // _animationLerpTime seconds after the last call. Both calls use the method name, which
        // StopCoroutine needs to find a coroutine started by name.
        _animateBarrel = true;
        StopCoroutine(nameof(DisableTurretAnimation));
        StartCoroutine(nameof(DisableTurretAnimation), _animationLerpTime);
    }

    private void Update()
    {
        // The component disables itself when either side is dead. Only OnAttachedGunnerUnit
        // enables it again.
        if (!_damageable.IsAlive || _attachedGunner == null || !_attachedGunner.Damageable.IsAlive)
        {
            enabled = false;
            return;
        }

        _baseTurret.rotation = _attachedGunner.transform.rotation;

        if (!isClient)
        {
            return;
        }

        TurretAnimation();
    }

    [Client]
    private void TurretAnimation()
    {
        // With _animationLerpTime 0.5 at 60 fps, each frame moves the factor by about 0.033, so a
        // full ramp takes about 30 frames.
        if (_animateBarrel && _animationTimeScale < 1)
        {
            _animationTimeScale += Time.deltaTime / _animationLerpTime;
        }
        else if (!_animateBarrel && _animationTimeScale > 0)
        {
            _animationTimeScale -= Time.deltaTime / _animationLerpTime;
        }

        if (_animationTimeScale > 0)
        {
            // The spin is in degrees per second around local Z. At speed 1000 and factor 0.5 the
            // barrel turns about 500 degrees per second.
            _barrel.Rotate(new Vector3(0, 0, _barrelRotationAnimationSpeed)*_animationTimeScale*Time.deltaTime, Space.Self);
        }
    }
}
