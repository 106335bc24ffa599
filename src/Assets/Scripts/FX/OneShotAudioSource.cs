/*
 * Plays a single clip from a pooled object at a given position, volume and pitch, and returns the
 * object to its pool once the clip's length has passed. Resetting the object stops playback and
 * cancels the pending wait.
 */
using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

namespace Assets.Scripts.FX
{
    [RequireComponent(typeof(AudioSource))]
    public class OneShotAudioSource : PoolableMonoBehaviour<OneShotAudioSource>, IPoolableObject<OneShotAudioSource>
    {
        private AudioSource _audioSource;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        public void PlayOneShot(AudioClip clip, Vector3 position, float volume, float pitch)
        {
            if (clip == null)
            {
                // A null clip returns before any coroutine starts, so nothing here recycles the
                // object.
                return;
            }

            transform.position = position;
            _audioSource.volume = volume;
            _audioSource.pitch = pitch;

            StartCoroutine(PlayOneShotInternal(clip));
        }

        private IEnumerator PlayOneShotInternal(AudioClip clip)
        {
            _audioSource.clip = clip;
            _audioSource.Play();

            // WaitForSeconds uses scaled time, so this wait follows Time.timeScale.
            yield return new WaitForSeconds(clip.length);

            Recycle();
        }

        protected override void ResetObject()
        {
            _audioSource.Stop();
            // Cancelling the wait keeps an earlier playback from calling Recycle after the object
            // has been reused.
            StopAllCoroutines();
        }
    }
}
