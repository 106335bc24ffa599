/*
 * Global static state for the cell being edited. PushParametersFromOtherCellData copies a
 * CellData's values in, and ResetCellParamaters restores defaults. LayerPositionUtil reads
 * PositionY for the Unrestricted layer, so the height of any Unrestricted cell depends on what was
 * last pushed or reset here.
 */
using System;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public static class SelectedCellParameters
    {
        public static float PositionX;
        public static float PositionZ;
        public static float PositionY;
        public static float ScaleX;
        public static float ScaleZ;
        public static float ScaleY;
        public static float Health;
        public static float Rotation;
        public static LayerType LayerType;
        public static UnitMetaType UnitMetaType;
        public static CellType Type;
        public static bool ZoneIsFill;
        public static int ZoneDepthOutline;
        public static int ZoneWidthOutline;
        public static int ZoneNumberOfStrips;
        public static CityPropType CityPropType;
        public static BuildingType BuildingType;
        public static BoundsPropType BoundsPropType;
        public static RiftType RiftType;
        public static int ZoneNumberOfEmptyCells;
        public static ushort SortedIndex;

        public static void PushParametersFromOtherCellData(CellData cellData)
        {
            // LocalPosition and LocalScale are recomputed on each read; for a non-Unrestricted
            // layer, PositionY receives the layer's height, not a stored offset.
            PositionX = cellData.LocalPosition.x;
            PositionZ = cellData.LocalPosition.z;
            PositionY = cellData.LocalPosition.y;
            ScaleX = cellData.LocalScale.x;
            ScaleZ = cellData.LocalScale.z;
            ScaleY = cellData.LocalScale.y;
            Health = cellData.Health;
            // The angle goes through a quaternion, so it comes back in the 0 to 360 range; a
            // stored -90 is copied as 270.
            Rotation = cellData.LocalRotation.eulerAngles.y;
            Type = cellData.Type;
            LayerType = cellData.LayerType;
            UnitMetaType = cellData.UnitMetaType;
            ZoneIsFill = cellData.FillZone;
            ZoneDepthOutline = cellData.ZoneDepthOutline;
            ZoneWidthOutline = cellData.ZoneWidthOutline;
            ZoneNumberOfStrips = cellData.ZoneNumberOfStrips;
            ZoneNumberOfEmptyCells = cellData.ZoneNumberOfEmptyCells;
            CityPropType = cellData.CityPropType;
            BuildingType = cellData.BuildingType;
            BoundsPropType = cellData.BoundsPropType;
            RiftType = cellData.RiftType;
            SortedIndex = cellData.SortedIndex;
        }

        /// <summary>
        /// The four prop, building, bounds and rift type fields are not touched here and keep their
        /// last pushed values.
        /// </summary>
        public static void ResetCellParamaters()
        {
            PositionX = 0;
            PositionZ = 0;
            PositionY = 0;
            // Default footprint of 20 by 20 with height 10.
            ScaleX = 20;
            ScaleZ = 20;
            ScaleY = 10;
            Health = 0;
            Rotation = 0;
            LayerType = LayerType.Buildings;
            Type = CellType.Building;
            UnitMetaType = UnitMetaType.Monster;
            SortedIndex = 0;
            ZoneIsFill = false;
            ZoneDepthOutline = 1;
            ZoneWidthOutline = 1;
            ZoneNumberOfStrips = 4;
            ZoneNumberOfEmptyCells = 0;
        }
    }
}
