/*
 * Client-side sound player for an ability, handling rate-limited one-shots and a start-loop-end
 * sequence. Awake builds a dedicated audio source whose scaled volume becomes the fade-in target
 * and the one-shot volume. StartLoopSequence plays the start clip, fades the loop in and may arm
 * an auto-stop deadline. StopLoopSequence fades the loop out and plays the end clip.
 * _isPlayingLoop decides whether a start call begins a new sequence or only moves the deadline.
 */
using System.Collections;
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Abilities.Base
{
    public class AbilitySoundHandler : MonoBehaviour
    {
        [SerializeField]
        private AudioClip _oneShotClip;

        [Header ("Start-Loop-End")]
        [SerializeField] private AudioClip _startClip;
        [SerializeField] private AudioClip _loopClip;
        [SerializeField] private AudioClip _endClip;

        [SerializeField]
        [Tooltip ("Sound volume multiplier for this specific handler")]
        [Range (0.1f, 5f)]
        private float _volumeMultiplier = 1f;

        [SerializeField]
        [Tooltip ("The amount of time to fade the loop clip in")]
        private float _loopFadeInTime = 0.3f;

        [SerializeField]
        [Tooltip ("The amount of time to fade the loop clip out")]
        private float _loopFadeOutTime = 0.3f;

        private AudioSource _audioSource;
        private float _lastSfxPlayTime;
        private bool _isPlayingLoop;
        private float _originalVolume;
        private float _autoStopTime;

        private Coroutine _autoStopCoroutine;

        private void Awake()
        {
            if (!WelrenexNetworkManager.IsClient)
            {
                Destroy(this);
                return;
            }

            _audioSource = SoundManager.instance.InstansiateSfxAudioSource();
            _audioSource.transform.SetParent(transform);
            _audioSource.transform.localPosition = Vector3.zero;
            _audioSource.transform.localRotation = Quaternion.identity;

            BaseAbility baseAbility = GetComponent<BaseAbility>();

            // Volume chain, for example: a source at 1 with an ability multiplier of 0.5 and a
            // _volumeMultiplier of 2 ends at 1.0, which is stored as _originalVolume.
            if (baseAbility != null)
                _audioSource.volume *= baseAbility.SoundVolumeMultiplier;
            else
                _audioSource.volume *= SoundManager.instance.GeneralSoundMultiplier;

            _audioSource.volume *= _volumeMultiplier;
            _originalVolume = _audioSource.volume;
        }

        private void OnDisable()
        {
            if (_audioSource)
                _audioSource.Stop();

            // Clearing the flag makes the next StartLoopSequence do a full start instead of only
            // moving the deadline.
            _isPlayingLoop = false;
        }

        private void InternalPlayOneShot(AudioClip clip)
        {
            if (clip == null)
                return;

            // One-shots go through SoundManager at this position rather than through _audioSource,
            // so they do not cut the loop.
            SoundManager.instance.PlayClipAtPoint(clip, transform.position, _originalVolume, 1f);
        }

        private IEnumerator FadeLoopSound(bool isFadeIn)
        {
            // Fade-out starts from the current volume, so a loop stopped mid fade-in fades down
            // from where it is; only a fade-out stops the source when it ends.
            float from = isFadeIn ? 0.0f : _audioSource.volume;
            float to = isFadeIn ? _originalVolume : 0.0f;

            yield return FastTween.Tween(from, to, isFadeIn ? _loopFadeInTime : _loopFadeOutTime, (volume) => { _audioSource.volume = volume; }, TweenEases.EaseType.linear, () =>
            {
                if (!isFadeIn)
                    _audioSource.Stop();
            }, false);
        }

        private void TryPlayLoopedSound()
        {
            if (_loopClip == null || !gameObject.activeInHierarchy)
                return;

            _audioSource.loop = true;
            _audioSource.clip = _loopClip;
            // Starting silent lets the fade-in raise the volume to _originalVolume; the active
            // check matters because coroutines cannot start on an inactive object.
            _audioSource.volume = 0f;
            _audioSource.Play();
            StartCoroutine(FadeLoopSound(true));
        }

        private void TrySetAutoStopLoop(float duration)
        {
            if (duration <= 0f || !_isPlayingLoop)
                return;

            _autoStopTime = Time.time + duration;

            // A running auto-stop coroutine is reused, so a later call only moves the deadline: a
            // duration of 3 at time 10 gives 13, and another 3 at time 12 gives 15.
            if (_autoStopCoroutine == null)
                _autoStopCoroutine = StartCoroutine(AutoStopLoop());
        }

        private IEnumerator AutoStopLoop()
        {
            while (_isPlayingLoop && _autoStopTime > Time.time)
                yield return null;

            StopLoopSequence();

            _autoStopCoroutine = null;
        }

        public void StartLoopSequence(float autoStopDuration = 0f)
        {
            if (_isPlayingLoop)
            {
                TrySetAutoStopLoop(autoStopDuration);
                return;
            }

            // Stops coroutines left from an earlier sequence, such as a fade or an auto-stop, and
            // clears the handle so a new auto-stop can start.
            StopAllCoroutines();
            _autoStopCoroutine = null;

            InternalPlayOneShot(_startClip);
            TryPlayLoopedSound();

            // Set before TrySetAutoStopLoop, which ignores the duration while no loop is marked as
            // playing.
            _isPlayingLoop = true;
            TrySetAutoStopLoop(autoStopDuration);
        }

        public void StopLoopSequence()
        {
            if (!_isPlayingLoop)
                return;

            _isPlayingLoop = false;

            // Stops any fade-in and the auto-stop coroutine, and clears _autoStopCoroutine so
            // later auto-stops can start again.
            StopAllCoroutines();
            _autoStopCoroutine = null;

            StartCoroutine(FadeLoopSound(false));
            InternalPlayOneShot(_endClip);
        }

        public void PlayOneShotClip()
        {
            if (_oneShotClip == null)
                return;

            // With a buffer of 0.2 and a last play at 5.0, a call at 5.1 is dropped; only played
            // clips refresh the timestamp.
            if (SoundManager.instance.AbilitySfxMinBufferTime > 0f && Time.time - _lastSfxPlayTime < SoundManager.instance.AbilitySfxMinBufferTime)
                return;

            InternalPlayOneShot(_oneShotClip);
            _lastSfxPlayTime = Time.time;
        }
    }
}
