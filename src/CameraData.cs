/*
 * Holds per-unit camera tuning values, keyed by a unit type and a cinematic label, that are
 * entered in the Unity inspector and read back through get-only properties. Nothing here computes
 * camera behaviour: callers read these numbers and apply them. No property has a setter, so once
 * deserialized the values can only be changed through the inspector or serialized data, not
 * through this class.
 */
using System;
using Assets.Scripts.Units;
using UnityEngine;

/// <summary>
/// Serializable lets Unity store instances nested as a field of a component or asset, so each set
/// of values appears as its own foldout in the inspector.
/// </summary>
[Serializable]
public class CameraData
{
    /// <summary>
    /// The unit type and cinematic label together tell which entry applies, but nothing in this
    /// class stops two entries from sharing the same pair.
    /// </summary>
    [Tooltip("The unit type this data relates to")]
    [SerializeField] private UnitType _unitType;
    [Tooltip("The cinematic label this data relates to")]
    [SerializeField] private CinematicLabel _cinematicLabel;

    /// <summary>
    /// Range limits only the inspector slider. With no initializer this field starts at 0, below
    /// the slider minimum of 1, until it is set in the inspector.
    /// </summary>
    [SerializeField, Tooltip("How fast should the camera lerp to target position when following this unit")]
    [Range(1, 100)] private float _cameraFollowSpeed;
    /// <summary>
    /// Nothing checks that the minimum distance stays at or below the maximum distance. Both
    /// sliders run independently from 0 to 100.
    /// </summary>
    [Tooltip("The desired camera distance from target when this unit is stationary")]
    [SerializeField, Range(0, 100)] private float _minimumCameraDistance;
    [Range(0, 100), Tooltip("The desired camera distance from target when this unit is moving at empiric maximum speed")]
    [SerializeField] private float _maximumCameraDistance;
    [Range(0, 100), SerializeField, Tooltip("The desired camera distance from target when this unit has monster units inside the range indicated in monster lookup range")]
    private float _monstersInRangeCameraDistance;
    /// <summary>
    /// Both rotations default to (60, 0, 0), so until one is edited in the inspector the two
    /// monster states use the same rotation.
    /// </summary>
    [Tooltip("The minimum desired camera rotation when no monsters are in range")]
    [SerializeField] private Vector3 _monstersNotInRangeRotation = new Vector3(60,0,0);
    [Tooltip("The maximum desired camera rotation when monsters are in range")]
    [SerializeField] private Vector3 _monstersInRangeRotation = new Vector3(60,0,0);
    [Tooltip("The desired position offset on the camera")]
    [SerializeField] private Vector3 _positionOffset = new Vector3(0,0,0);
    [Range(0, 100), SerializeField, Tooltip("The desired camera forward offset from target when this unit is stationary")]
    private float _minForwardOffset;
    [SerializeField, Range(0, 100), Tooltip("The desired camera forward offset from target when this unit is moving at empiric maximum speed")]
    private float _maxForwardOffset;
    [Range(0, 100), SerializeField, Tooltip("The desired camera offset from target when this unit is firing")]
    private float _firingOffset;
    [Range(0, 100), SerializeField, Tooltip("The lookup radius for monsters. when monsters are found within this radius the camera will change to 'monsters in range' state")]
    private float _maximumMonsterLookupRange;
    /// <summary>
    /// Defaults to 0.5, the middle of its 0 to 1 slider. Going by the tooltip, 0 keeps no offset
    /// toward the monsters' average position and 1 applies the full offset.
    /// </summary>
    [SerializeField, Range(0, 1), Tooltip("The percentage of offset towards average monster position, when monsters are in lookup range")]
    private float _cameraPositionToMonstersAverageModifier = .5f;
    [Range(0, 100), Tooltip("The actual maximum speed of this unit")]
    [SerializeField] private float _empiricMaxSpeed;
    /// <summary>
    /// Defaults to 1, the top of its 0 to 1 slider.
    /// </summary>
    [Range(0, 1), SerializeField, Tooltip("The actual maximum speed of this unit")]
    private float _artilleryToCursorModifier = 1;

    /// <summary>
    /// Each property below only returns its backing field, so reading one has no side effects and
    /// reflects the current serialized value.
    /// </summary>
    public UnitType UnitType
    {
        get
        {
            return _unitType;
        }
    }
    public CinematicLabel CinematicLabel
    {
        get
        {
            return _cinematicLabel;
        }
    }
    public float CameraFollowSpeed
    {
        get
        {
            return _cameraFollowSpeed;
        }
    }
    public float MinimumCameraDistance
    {
        get
        {
            return _minimumCameraDistance;
        }
    }
    public float MaximumCameraDistance
    {
        get
        {
            return _maximumCameraDistance;
        }
    }
    public float MonstersInRangeCameraDistance
    {
        get
        {
            return _monstersInRangeCameraDistance;
        }
    }
    public float MinForwardOffset
    {
        get
        {
            return _minForwardOffset;
        }
    }
    public float MaxForwardOffset
    {
        get
        {
            return _maxForwardOffset;
        }
    }
    public float FiringOffset
    {
        get
        {
            return _firingOffset;
        }
    }
    public float MaximumMonsterLookupRange
    {
        get
        {
            return _maximumMonsterLookupRange;
        }
    }
    public Vector3 MonstersNotInRangeRotation
    {
        get
        {
            return _monstersNotInRangeRotation;
        }
    }
    public Vector3 MonstersInRangeRotation
    {
        get
        {
            return _monstersInRangeRotation;
        }
    }
    public Vector3 PositionOffset
    {
        get
        {
            return _positionOffset;
        }
    }
    public float CameraPositionToMonstersAverageModifier
    {
        get
        {
            return _cameraPositionToMonstersAverageModifier;
        }
    }
    public float EmpiricMaxSpeed
    {
        get
        {
            return _empiricMaxSpeed;
        }
    }
    public float ArtilleryToCursorModifier
    {
        get
        {
            return _artilleryToCursorModifier;
        }
    }
}
