using System.Collections;
using UnityEngine;

namespace Cobra.Scripts.Dna.Views
{
    /// <summary>
    /// The chain of DNA pairs on the round-end screen; its animation colours pairs one after another.
    /// </summary>
    public class DnaChainView : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _coloredPairs;
        [SerializeField]
        private float _delayBetweenPairs = 0.15f;

        /// <summary>
        /// Clears the colour of every pair, then colours the first <paramref name="dnaPairsToColor"/> of them in turn.
        /// </summary>
        public void PlayAnimation(int dnaPairsToColor)
        {
            StopAllCoroutines();
            foreach (var pair in _coloredPairs)
            {
                pair.SetActive(false);
            }
            StartCoroutine(ColorPairs(Mathf.Clamp(dnaPairsToColor, 0, _coloredPairs.Length)));
        }

        private IEnumerator ColorPairs(int count)
        {
            for (int i = 0; i < count; i++)
            {
                yield return new WaitForSeconds(_delayBetweenPairs);
                _coloredPairs[i].SetActive(true);
            }
        }
    }
}
