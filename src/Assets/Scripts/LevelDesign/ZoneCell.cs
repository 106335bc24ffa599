/*
 * Places one element inside a zone. Create picks a random ZoneElement whose Size matches the
 * scale's x and z, then builds a holder object centred in the footprint and turned by the
 * element's yaw. The holder is a copy of the logic prefab at runtime, or an empty object in the
 * editor or without a logic prefab. Create puts the element prefab inside the holder and, at
 * runtime, fits any BoxCollider on it to the footprint. Spawn must come after Create: it uses that
 * holder to register a Building and to give a Damageable its health.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// Represents an area of land on the map
    /// </summary>
    public class ZoneCell : MonoBehaviour
    {
        #region PublicProperties

        public GameObject ZoneCellGO { get; private set; }
        
        #endregion

        #region PublicMethods

        public void Spawn(float health, UnitMetaType unitMetaType)
        {
            // Stays null when Create found no matching element; Unity's comparison also treats a
            // destroyed holder as null.
            if (ZoneCellGO == null)
            {
                return;
            }

            TryInitializeBuilding(ZoneCellGO);
            TryInitializeDamageable(ZoneCellGO, health, unitMetaType);
        }

        private void TryInitializeBuilding(GameObject zoneCellGameobject)
        {
            var building = zoneCellGameobject.GetComponent<Building>();

            // Buildings are registered with BuildingManager only when they ask for it.
            if (building && building.ShouldRegisterBuilding)
            {
                BuildingManager.Instance.RegisterBuilding(building);
            }
        }

        private void TryInitializeDamageable(GameObject zoneCellGameObject, float health, UnitMetaType unitMetaType)
        {
            var damageable = zoneCellGameObject.GetComponent<Damageable>();
            // A health of 0 leaves the Damageable with its own settings instead of calling
            // InitDynamicLife.
            if (damageable == null || health == 0 )
            {
                return;
            }
            
            damageable.InitDynamicLife(unitMetaType, health);
        }

        public void Create(List<ZoneElement> zoneElements, Vector3 scale, Transform parent, CellType cellType, bool isEditor = false, GameObject logicGameobject = null)
        {
            ZoneElement selectedZoneElement = GetAvailableZoneElementObject(zoneElements, scale);

            if (selectedZoneElement == null)
            {
                return;
            }

            // The empty holder has no components, so the collider step below finds nothing to
            // resize.
            GameObject baseZoneCell = isEditor || logicGameobject == null ? new GameObject("DummyZoneCellHolder") : Instantiate(logicGameobject);

            baseZoneCell.transform.SetParent(parent.transform);
            baseZoneCell.transform.localPosition = Vector3.zero;
            // Centres the holder in the footprint measured from the parent's origin; a scale of 20
            // by 40 on x and z gives (10, 0, 20).
            baseZoneCell.transform.localPosition = new Vector3(scale.x / 2, 0, scale.z / 2);
            baseZoneCell.transform.localRotation = Quaternion.Euler(0,selectedZoneElement.Rotation,0);
            ZoneCellGO = baseZoneCell;
            
            GameObject actualElement = Instantiate(selectedZoneElement.Prefab);
            actualElement.transform.SetParent(baseZoneCell.transform);
            actualElement.transform.localPosition = Vector3.zero;
            // The prefab keeps zero local yaw, so its whole turn comes from the holder.
            var rotation = 0;
            
            
            actualElement.transform.localRotation = Quaternion.Euler(0,rotation,0);

            // Editor placement stops here, before any collider sizing.
            if (isEditor)
            {
                return;
            }

            var boxCollider = baseZoneCell.GetComponent<BoxCollider>();

            if (boxCollider)
            {
                // Mathf.Abs folds negative yaws, so -90 and -270 both count as quarter turns.
                var isQuarterTurn = Mathf.Abs(selectedZoneElement.Rotation) % 180 == 90;

                // A quarter-turned element swaps its footprint axes. With a scale of 20 by 40 and
                // Rotation 90, the collider becomes 40 by 20.
                var x = isQuarterTurn ? scale.z : scale.x;
                var z = isQuarterTurn ? scale.x : scale.z;

                boxCollider.size = new Vector3(
                    x,
                    boxCollider.size.y,
                    z   
                );
            }
        }
        #endregion

        #region PrivateMethods

        private ZoneElement GetAvailableZoneElementObject(List<ZoneElement> zoneElements, Vector3 requiredScale)
        {
            List<ZoneElement> availableZoneElements = new List<ZoneElement>();
            foreach (ZoneElement zoneElement in zoneElements)
            {
                // Exact float match of Size.x to scale.x and Size.y to scale.z; Size (20, 40)
                // matches scale (20, 10, 40) but not (40, 10, 20), and the element's rotation
                // plays no part.
                if (zoneElement.Size.x == requiredScale.x && zoneElement.Size.y == requiredScale.z)
                {
                    availableZoneElements.Add(zoneElement);
                }
            }

            if (availableZoneElements.Count == 0)
            {
                return null;
            }

            // The integer overload excludes the upper bound, so each matching element is equally
            // likely.
            var index = Random.Range(0, availableZoneElements.Count);
            return availableZoneElements[index];
        }
        #endregion
    }
}
