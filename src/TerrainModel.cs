/*
 * Component that holds an inspector-set terrain type and exposes it read-only as Type.
 */
using Assets.Scripts.LevelDesign;
using UnityEngine;

public class TerrainModel : MonoBehaviour
{
    [SerializeField]
    private TerrainType _type;

    public TerrainType Type
    {
        get
        {
            return _type;
        }
    }
}
