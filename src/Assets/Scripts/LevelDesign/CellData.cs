/*
 * Stores the serializable description of one level cell: its type, footprint position, yaw, scale,
 * health and a set of per-kind fields (building, prop, rift, zone layout, layer, unit meta type).
 * Position is kept as a flat pair whose x and y hold the world x and z. The height returned by
 * LocalPosition comes from the cell's layer, and only the Unrestricted layer uses the y last
 * passed to SetLocalPosition. Rotation is kept as one yaw angle and rebuilt into a quaternion on
 * each read. GetSpawnAuthority maps the cell type to whether the server, the client or both spawn
 * the cell.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// This class represents data that defines an individual cell, such as its scale, position or type
/// </summary>

namespace Assets.Scripts.LevelDesign
{
    [System.Serializable]
    public class CellData
    {
        #region SerializeFields
        [SerializeField] private CellType _type;
        /// <summary>
        /// The y component of this pair is the world z coordinate, as the LocalPosition getter
        /// reads it back.
        /// </summary>
        [SerializeField] private Vector2 _localPosition = Vector2.zero;
        /// <summary>
        /// Yaw in degrees around the vertical axis; pitch and roll are never stored.
        /// </summary>
        [SerializeField] private float _localRotation = 0;
        [SerializeField] private Vector3 _localScale = Vector3.zero;
        [SerializeField] private float _health;
        #endregion

        #region PrivateFields

        /// <summary>
        /// This field has no SerializeField, so Unity's serializer does not keep it; after the data
        /// is reloaded it reads 0 until SetLocalPosition runs again.
        /// </summary>
        private float _yOffset;

        #endregion

        #region PublicFields

        public BuildingType BuildingType;
        public CityPropType CityPropType;
        public BoundsPropType BoundsPropType;
        public RiftType RiftType;
        public CellLayout CellLayout;
        public bool FillZone;
        public int ZoneDepthOutline;
        public int ZoneWidthOutline;
        public int ZoneSeed;
        public int ZoneNumberOfStrips;
        public int ZoneNumberOfEmptyCells;
        public List<ZoneElement> ZoneElements;
        public LayerType LayerType;
        public UnitMetaType UnitMetaType;
        public ushort SortedIndex;

        #endregion

        #region PublicMethods

        public float Health
        {
            get { return _health; }
        }
        
        public CellType Type
        {
            get { return _type; }
        }
        
        public Vector3 LocalPosition
        {
            get
            {
                // Height depends on the layer: for LayerType.Terrain the result is 0 whatever was
                // set, while for Unrestricted it is the y stored by the last SetLocalPosition
                // call.
                return new Vector3(_localPosition.x,
                    LayerType == LayerType.Unrestricted ? _yOffset : LayerPositionUtil.GetYPosition(LayerType),
                    _localPosition.y);
               
            }
        }

        public Vector3 LocalScale
        {
            get
            {
                return _localScale;
            }
        }

        public Quaternion LocalRotation
        {
            get
            {
                Vector3 v = Vector3.zero;
                v.y = _localRotation;
                // Only the y angle is filled, so the result is a pure yaw; a stored 90 gives a
                // quarter turn about the vertical axis.
                return Quaternion.Euler(v);
            }
        }

        public void SetLocalScale(Vector3 scale)
        {
            _localScale = scale;

        }

        public void SetLocalPosition(Vector3 position)
        {
            _localPosition = position.ToVector2();
            // The height is kept apart from the flat pair and only matters when LayerType is
            // Unrestricted.
            _yOffset = position.y;
        }

        public void SetLocalRotation(Quaternion rotation)
        {
            // Only the y Euler angle is kept, so any pitch or roll on the given rotation is
            // dropped; Unity reports it in the 0 to 360 range.
            _localRotation = rotation.eulerAngles.y;
        }

        public void SetType(CellType type)
        {
            _type = type;
        }
        
        public void SetHealth(float health)
        {
            _health = health;
        }

        public static SpawnAuthorityType GetSpawnAuthority(CellData cellData)
        {
            // Cell types without a case here throw ArgumentOutOfRangeException, so each new
            // CellType needs a case; a null cellData throws NullReferenceException when Type is
            // read.
            switch (cellData.Type)
            {
                    case CellType.Building:
                    case CellType.Rift:
                    case CellType.PedestrianCrossing:
                    case CellType.BoundaryLine:
                    case CellType.DottedBoundaryLine:
                    case CellType.MonsterSpawnPoint:
                    case CellType.ArmySpawnArea:
                    case CellType.ObjectivePoint:
                        return SpawnAuthorityType.ServerAndClient;
                    case CellType.Defense:
                    case CellType.BonusScore:
                    case CellType.BonusHealth:
                    case CellType.GatlingTurret:
                    case CellType.Portal:
                    case CellType.MissileTurret:
                    case CellType.MachineGunTurret:
                    case CellType.Wall:
                    case CellType.CapturePoint10:
                    case CellType.CapturePoint20:
                    case CellType.CapturePoint14:
                    case CellType.CapturePoint16:
                        return SpawnAuthorityType.ServerOnly;
                    case CellType.CityProp:
                    case CellType.BoundsProp:
                        return SpawnAuthorityType.ClientOnly;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }

    /// <summary>
    /// An empty component: SelectionBase makes a click on a child in the scene view select this
    /// object, and ExecuteInEditMode lets it run outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    [SelectionBase]
    public class
        CellDataDummy : MonoBehaviour
    {
    }
}
