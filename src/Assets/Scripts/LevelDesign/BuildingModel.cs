/*
 * Element model for a building, adding an inspector-set BuildingType that is exposed read-only
 * through IResource<BuildingType>.
 */
using System;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public class BuildingModel : BaseElementModel, IResource<BuildingType>
    {
        [SerializeField] private BuildingType _type;
        public BuildingType Type
        {
            get
            {
                return _type;
            }
        }
    }
}
