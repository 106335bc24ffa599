using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    /// <summary>
    /// Something that spreads influence over a map from where it stands.
    /// </summary>
    public class InfluencerData
    {
        public InfluencerData(Transform transform, float baseInfluence)
        {
            Transform = transform;
            BaseInfluence = baseInfluence;
        }

        public Transform Transform { get; private set; }

        public float BaseInfluence { get; private set; }
    }
}
