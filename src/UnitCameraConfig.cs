/*
 * Serializable per-unit-type camera settings (offset distance, rotation, and normal and fast
 * follow speeds), filled either by Unity serialization or by the constructor.
 */
using System;
using Assets.Scripts.Units;
using UnityEngine;

[Serializable]
public class UnitCameraConfig
{
    public UnitType UnitType;
    public Vector3 Distance;
    public Vector3 Rotation;
    public float FollowSpeed;
    public float FastFollowSpeed;

    public UnitCameraConfig(UnitType unitType, Vector3 distance, Vector3 rotation, float followSpeed, float fastFollowSpeed)
    {
        UnitType = unitType;
        Distance = distance;
        Rotation = rotation;
        FollowSpeed = followSpeed;
        FastFollowSpeed = fastFollowSpeed;
    }
}
