/*
 * Model component that exposes its inspector-set prop type as the read-only Type required by
 * IResource<CityPropType>, and inherits everything else from BaseElementModel.
 */
using UnityEngine;
using Assets.Scripts.Interfaces;
using Assets.Scripts.LevelDesign;

public class CityPropModel : BaseElementModel, IResource<CityPropType>
{
    #region SerializeFields

    [SerializeField]
    [Tooltip("The prop type of this model")]
    private CityPropType _type;
    #endregion

    #region PublicProperties

    public CityPropType Type
    {
        get
        {
            return _type;
        }
    }
    
    #endregion
}
