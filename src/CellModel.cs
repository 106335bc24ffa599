/*
 * Model component that exposes its inspector-set cell type as the read-only Type required by
 * IResource<CellType>, and inherits everything else from BaseElementModel.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.LevelDesign;
using UnityEngine;

public class CellModel : BaseElementModel, IResource<CellType>
{
    #region SerializeFields

    [Tooltip("The cell type of this model")]
    [SerializeField] private CellType _type;

    #endregion

    #region PublicProperties

    public CellType Type
    {
        get
        {
            return _type;
        }
    }
    
    #endregion
}
