/*
 * Exposes a rift kind, chosen in the inspector, as this resource's read-only type.
 */
using Assets.Scripts.Interfaces;
using UnityEngine;

public class Rift : MonoBehaviour, IResource<RiftType>
{
    #region Property Accessors

    public RiftType Type
        { get { return _type; } }

    #endregion

    #region Editor Settings

    [SerializeField]
    private RiftType _type;

    #endregion
}
