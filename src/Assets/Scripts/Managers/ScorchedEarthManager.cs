using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Server side, while a round runs: burns down the city blocks left behind from segments
    /// already passed, the oldest first, one every interval, and reports each burnt block.
    /// </summary>
    public class ScorchedEarthManager : MonoBehaviour
    {
        [SerializeField, Tooltip("Seconds between two burnt blocks")]
        private float _blockDestroyInterval = 10f;

        private Coroutine _scorchedEarthCoroutine;

        public static ScorchedEarthManager Instance { get; private set; }

        /// <summary>
        /// Raised on the server with the index of each burnt block.
        /// </summary>
        public event Action<byte> BlockDestroyed;

        private void Awake()
        {
            Instance = this;
        }

        public void ActiveScorchedEarth()
        {
            DisableScorchedEarth();
            _scorchedEarthCoroutine = StartCoroutine(ScorchEarth());
        }

        public void DisableScorchedEarth()
        {
            if (_scorchedEarthCoroutine != null)
            {
                StopCoroutine(_scorchedEarthCoroutine);
                _scorchedEarthCoroutine = null;
            }
        }

        /// <summary>
        /// The blocks of the segment in play are never burnt.
        /// </summary>
        private IEnumerator ScorchEarth()
        {
            while (true)
            {
                yield return new WaitForSeconds(_blockDestroyInterval);

                SegmentManager.Block? oldestBlock = SegmentManager.GetFirstBlock();
                SegmentManager.Block? activeSegmentFirstBlock = SegmentManager.GetActiveSegmentFirstBlock();
                if (!oldestBlock.HasValue || !activeSegmentFirstBlock.HasValue || oldestBlock.Value.Index == activeSegmentFirstBlock.Value.Index)
                {
                    continue;
                }

                SegmentManager.DestroyLastBlock();
                BlockDestroyed?.Invoke(SegmentManager.LastDestroyedBlockIndex);
            }
        }
    }
}
