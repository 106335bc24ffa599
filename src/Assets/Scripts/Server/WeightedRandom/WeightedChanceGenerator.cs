using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Server.WeightedRandom
{
    /// <summary>
    /// Draws one of its values at random, each with a probability of its weight over the sum of
    /// all weights.
    /// </summary>
    public class WeightedChanceGenerator<T>
    {
        private readonly List<WeightedChance<T>> _chances = new List<WeightedChance<T>>();

        public void AddChance(WeightedChance<T> chance)
        {
            _chances.Add(chance);
        }

        /// <summary>
        /// Removes every entry holding the value, so it can no longer be drawn.
        /// </summary>
        public void RemoveChance(T value)
        {
            _chances.RemoveAll(chance => EqualityComparer<T>.Default.Equals(chance.Value, value));
        }

        public int CountChances()
        {
            return _chances.Count;
        }

        /// <summary>
        /// Picks a point in [0, total weight) and returns the entry whose span holds it; with no
        /// entries the default value is returned.
        /// </summary>
        public T GenerateWeightedResult()
        {
            float totalWeight = 0f;
            foreach (WeightedChance<T> chance in _chances)
            {
                totalWeight += chance.Weight;
            }

            float point = Random.Range(0f, totalWeight);
            foreach (WeightedChance<T> chance in _chances)
            {
                if (point < chance.Weight)
                {
                    return chance.Value;
                }
                point -= chance.Weight;
            }

            return _chances.Count > 0 ? _chances[_chances.Count - 1].Value : default(T);
        }
    }
}
