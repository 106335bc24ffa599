/*
 * Element model for a bounds prop; it adds only a read-only type set in the inspector and exposes
 * it through IResource<BoundsPropType>.
 */
using System;
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public class BoundsPropModel : BaseElementModel, IResource<BoundsPropType>
    {
        [SerializeField][Tooltip("The type of this bounds prop model")]
        private BoundsPropType _type;
        public BoundsPropType Type
        {
            get
            {
                return _type;
            }
        }
    }
}
