using System;
using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    /// <summary>
    /// One mask a bot applies to its influence map: which mask, how it is applied, the value the
    /// mask gives its best tiles, and the weight it is applied with.
    /// </summary>
    [Serializable]
    public class InfluenceMaskDirective
    {
        [SerializeField]
        private MaskType _maskType;

        [SerializeField]
        private MaskApplicationType _applicationType;

        [SerializeField]
        private float _optimalInfluence = 1f;

        [SerializeField]
        private float _multiplier = 1f;

        public MaskType MaskType { get { return _maskType; } }

        public MaskApplicationType ApplicationType { get { return _applicationType; } }

        public float OptimalInfluence { get { return _optimalInfluence; } }

        public float Multiplier
        {
            get { return _multiplier; }
            set { _multiplier = value; }
        }
    }
}
