/*
 * Drives a weapon sound from the hitscan weapon's rampup ratio events: a positive ratio starts the
 * AudioSource if needed and sets its volume and pitch, a ratio of 0 or below stops it, and the
 * client round-over event stops it too.
 */
namespace Assets.Scripts.Weapons
{
    using Data;
    

    using UnityEngine;

    /// <summary>
    /// Hitscan ability sound that adjusts it's volume and pitch based on the rampup ratio
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class HitscanRampupSound : MonoBehaviour
    {
        #region Private member data

        [Tooltip("Hitscan weapon this component applies to")]
        [SerializeField]
        private HitscanWeapon _hitscanWeapon;

        private AudioSource _audioSource;
        

        [SerializeField]
        [Tooltip("The maximum pitch drop we apply for rampup")]
        [Range(0, 1)]
        private float _maxPitchDrop = 0.4f;
        #endregion

        #region Private Methods
        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            // The weapon reference must be assigned in the inspector, because Awake subscribes to
            // it directly.
            _hitscanWeapon.RampupRatioChanged += HitscanWeaponOnRampupRatioChanged;
            global::StateMachine.Base.BaseRoundOverState.RoundOverClient += OnRoundOverClient;
        }

        private void OnDestroy()
        {
            global::StateMachine.Base.BaseRoundOverState.RoundOverClient -= OnRoundOverClient;
        }

        private void OnRoundOverClient(RoundOverData roundOverData)
        {
            if (_audioSource != null)
            {
                _audioSource.Stop();
            }
        }

        private void HitscanWeaponOnRampupRatioChanged(float rampupRatio)
        {
            if (rampupRatio <= 0)
            {
                _audioSource.Stop();
                return;
            }

            if (!_audioSource.isPlaying)
            {
                _audioSource.Play();
            }

            // Pitch falls linearly with the ratio: with max drop 0.4, ratio 1 gives pitch 1, ratio
            // 0.5 gives 0.8, and a ratio near 0 gives about 0.6; volume simply equals the ratio.
            _audioSource.pitch = 1 - (1 - rampupRatio) * _maxPitchDrop;
            _audioSource.volume = rampupRatio;
        }

       

        #endregion
    }
}
