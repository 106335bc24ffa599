/*
 * Keeps the player's music and sound effect switches in player prefs and applies the music switch
 * to the background music source at startup and after every active scene change. One-shot effects
 * play through a pool of audio sources. Most volume multipliers drop to zero while effects are off
 * or the game state is not Running, so callers can scale by them without checking the settings.
 */
using System;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SoundManager : MonoSingleton<SoundManager>
{
    [SerializeField]
    [Tooltip("Prefab for one shot audio source and sound effects source")] private global::Assets.Scripts.FX.OneShotAudioSource _sfxAudioSourcePrefab;
    [SerializeField] private AudioSource _backgroundMusic;

    private const string MusicPlayerPrefKey = "is_music_on";
    private const string SounfFxPlayerPrefKey = "is_sfx_on";

    /// <summary>
    /// Static, so the toggles can be read or changed without the singleton instance; both default
    /// to on when nothing is stored under their key.
    /// </summary>
    public static readonly BooleanPlayerPrefField IsMusicOn = new BooleanPlayerPrefField(MusicPlayerPrefKey, true);
    public static readonly BooleanPlayerPrefField IsSoundFxOn = new BooleanPlayerPrefField(SounfFxPlayerPrefKey, true);

    ObjectPool<global::Assets.Scripts.FX.OneShotAudioSource> _audioSourcePool;

    /// <summary>
    /// Instantiates and returns new source from the current prefab source
    /// </summary>
    /// <returns></returns>
    public AudioSource InstansiateSfxAudioSource()
    {
        var oneShotAudiosource = Instantiate(_sfxAudioSourcePrefab);
        return oneShotAudiosource.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Takes a pooled source instead of instantiating one; the pool is created in Start, so this
    /// must not be called before Start has run.
    /// </summary>
    public void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume, float pitch)
    {
        var source = _audioSourcePool.Get();
        source.PlayOneShot(clip, position, volume, pitch);
    }

    [SerializeField]
    [Tooltip("Audio source volume multiplier on general abilities")]
    [Range(0, 1)] float _abilitySoundMultiplier = 0.5f;

    [SerializeField]
    [Tooltip("Audio source volume multiplier on weaopn abilities & effects")]
    [Range(0, 1)] float _fireSoundMultiplier = 0.5f;

    [SerializeField]
    [Range(0, 1)]
    [Tooltip("Audio source volume multiplier on ambient sounds by units")] float _unitAmbientSoundMultiplier = 0.5f;
    
    [SerializeField]
    [Tooltip("Audio source volume multiplier on unit death")]
    [Range(0, 1)] float _deathSoundMultiplier = 0.70f;

    [SerializeField]
    [Tooltip("Audio source volume multiplier on all misc sounds")]
    [Range(0, 1)] float _generalSoundMultiplier = 0.5f;

    [SerializeField]
    [Tooltip("The minimum time between ability audio clips to play (for fast weapons such as minigun for example)")]
    [Range(0,1)]float _abilitySfxMinBufferTime = 0.06f;

    /// <summary>
    /// Not gated by IsSoundFxEnabled, so this value stays non-zero even while effects are off.
    /// </summary>
    public float GeneralSoundMultiplier { get { return _generalSoundMultiplier; } }
    public float DeathSoundMultiplier { get { return IsSoundFxEnabled ? _deathSoundMultiplier : 0; } }
    public float AbilitySoundMultiplier{ get { return IsSoundFxEnabled ? _abilitySoundMultiplier : 0; } }
    public float UnitAmbientSoundMultiplier { get { return IsSoundFxEnabled ? _unitAmbientSoundMultiplier : 0; } }
    /// <summary>
    /// Returns zero when effects are disabled, which also removes any minimum gap between ability
    /// clips.
    /// </summary>
    public float AbilitySfxMinBufferTime { get { return IsSoundFxEnabled ? _abilitySfxMinBufferTime : 0; } }
    public float FireSoundMultiplier { get { return IsSoundFxEnabled ? _fireSoundMultiplier : 0; } }

    /// <summary>
    /// Effects count as enabled only when the player setting is on and the state machine reports
    /// the Running state.
    /// </summary>
    bool IsSoundFxEnabled
    {
        get
        {
            return IsSoundFxOn.Value
                && CobraStateMachine.Instance.GameState == GameStateType.Running;
        }
    }
    protected override void InternalInit()
    {
        SetMusicActive();
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    void Start()
    {
        _audioSourcePool = ObjectPool<global::Assets.Scripts.FX.OneShotAudioSource>.GetOrCreatePool(_sfxAudioSourcePrefab, 15);
    }

    private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
    {
        SetMusicActive();
    }

    /// <summary>
    /// Returns early when no background music source is assigned or it has been destroyed, since
    /// such Unity objects compare as false.
    /// </summary>
    private void SetMusicActive()
    {
        if(!_backgroundMusic)
        {
            return;
        }

        _backgroundMusic.enabled = IsMusicOn;
    }

    /// <summary>
    /// Unsubscribes from the static scene change event so that it stops calling into this destroyed
    /// object.
    /// </summary>
    protected override void InternalOnDestroy()
    {
        _audioSourcePool.Clean();
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }
}
