using Assets.Scripts.Units;
using UnityEngine;

/// <summary>
/// Link between visual representation and state of the humvee unit
/// </summary>
public class HumveeModel : BaseUnitModel
{
    /// <summary>
    /// The tilter controller component which is in charge of tilting the humvee's body and turning its front wheels
    /// </summary>
    [Tooltip("The tilter controller component which is in charge of tilting the humvee's body and turning its front wheels")]
    [SerializeField]
    private TilterController _tilerController;

    /// <summary>
    /// The wheels rotator controller - enables or disables the wheels rotation (driving/stopping)
    /// </summary>
    [Tooltip("The wheels rotator controller - enables or disables the wheels rotation (driving/stopping)")]
    [SerializeField]
    private RotatorController _wheelsRotatorController;

    /// <summary>
    /// The humvee stop animation controller
    /// </summary>
    [Tooltip("The humvee stop animation controller")]
    [SerializeField]
    private TilterAnimator _humveeStopAnimationTiltController;

    /// <summary>
    /// The humvee's cannon transform
    /// </summary>
    [Tooltip("The humvee's cannon transform")]
    [SerializeField]
    private Transform _cannonTransform;

    /// <summary>
    /// The laser beam firing point - the HumveeGunner uses this to assign his weapon
    /// </summary>
    [Tooltip("The laser beam firing point - the HumveeGunner uses this to assign his weapon")]
    [SerializeField]
    private Transform _laserBeamFiringPoint;

    /// <summary>
    /// The plasma cannon firing point - the HumveeGunner uses this to assign his weapon
    /// </summary>
    [Tooltip("The plasma cannon firing point - the HumveeGunner uses this to assign his weapon")]
    [SerializeField]
    private Transform _plasmaCannonFiringPoint;

    /// <summary>
    /// The HumveeGunner dummy model which is enabled when the gunner is inside the humvee
    /// </summary>
    [Tooltip("The HumveeGunner dummy model which is enabled when the gunner is inside the humvee")]
    [SerializeField]
    private Transform _humveeGunnerModel;

    /// <summary>
    /// Property providing a read-only access to the humvee's body's tilter controller component
    /// </summary>
    public TilterController TilerController
    {
        get
        {
            // All references here are set in the Inspector; they stay null if the prefab leaves
            // them empty.
            return _tilerController;
        }
    }

    /// <summary>
    /// Property providing a read-only access to the wheels rotator controller component
    /// </summary>
    public RotatorController WheelsRotatorController
    {
        get
        {
            return _wheelsRotatorController;
        }
    }

    /// <summary>
    /// Property providing a read-only access to the humvee stop tilt animation controller
    /// </summary>
    public TilterAnimator HumveeStopAnimationTiltController
    {
        get
        {
            return _humveeStopAnimationTiltController;
        }
    }

    /// <summary>
    /// Property providing a read-only access to the humvee's cannon transform
    /// </summary>
    public Transform CannonTransform
    {
        get
        {
            return _cannonTransform;
        }
    }

    /// <summary>
    /// Property providing a read-only access to the humvee's gunner's laser beam firing point
    /// </summary>
    public Transform LaserBeamFiringPoint
    {
        get
        {
            // The gunner places its laser weapon at this transform.
            return _laserBeamFiringPoint;
        }
    }

    /// <summary>
    /// Property providing a read-only access to the humvee's gunner's plasma cannon firing point
    /// </summary>
    public Transform PlasmaCannonFiringPoint
    {
        get
        {
            // The gunner places its plasma cannon at this transform.
            return _plasmaCannonFiringPoint;
        }
    }

    /// <summary>
    /// Property providing a read-only access to the humvee's gunner's dummy model
    /// </summary>
    public Transform HumveeGunnerModel
    {
        get
        {
            // Enabled while the gunner is inside the humvee.
            return _humveeGunnerModel;
        }
    }
}
