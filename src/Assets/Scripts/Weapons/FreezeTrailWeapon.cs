/*
 * Emitter weapon that leaves slowing ice trails: each spawned activator is a FreezeTrail given
 * this weapon's slow strength and duration, while a particle system is set looping and played on
 * each fire and switched to non-looping and stopped when emitting ends.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2.Player;
using UnityEngine.Networking;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using UnityEngine;

using Assets.Scripts.Types;
using Newtonsoft.Json;


namespace Assets.Scripts.Weapons
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class FreezeTrailWeapon : BaseEmitterWeapon
    {
        #region Private member members

        [SerializeField] private ParticleSystem _freezeParticleSystem;
        [JsonProperty][Tooltip("The amount of speed in percentage to deduct from collided target")]
        [SerializeField][Range(0,1)]
        private float _speedReductionAmount=0.5f;
        [JsonProperty][Tooltip("The amount of time this effect should apply")][SerializeField][Range(0.1f,10)]
        private float _speedReductionDuration=3.0f;

        #endregion

        #region Public Methods 
        protected override void Start()
        {
            base.Start();
            // Particle lifetime is set to one trail segment's lifetime so particles last as long
            // as the trail, and effects are stopped at start so nothing plays before the first
            // shot.
            var newMain = _freezeParticleSystem.main;
            newMain.startLifetime = _singleTrailLifeTime;
            StopTrailEffects();
        }
        #endregion

        #region Protected Methods

        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
            base.FireWeapon(isFirstExecution, input);
            // Loop is switched on before Play so the system keeps emitting until StopTrailEffects
            // turns it off.
            PlayTrailEffects();
        }

        private void PlayTrailEffects()
        {
            var newMain = _freezeParticleSystem.main;
            newMain.loop = true;
            _freezeParticleSystem.Play();
        }

        private void StopTrailEffects()
        {
            var newMain = _freezeParticleSystem.main;
            newMain.loop = false;
            _freezeParticleSystem.Stop();
        }

        protected override void StopEmit()
        {
            base.StopEmit();
            StopTrailEffects();
        }


        protected override void SpawnActivator()
        {
            // The prefab must be a FreezeTrail, since the as-cast gives null otherwise; Spawn gets
            // the segment lifetime before Init hands over the slow values.
            FreezeTrail emitterInstance = Instantiate(_baseActivatorPrefab, FirePosition, FireRotation) as FreezeTrail;
            emitterInstance.Spawn(_singleTrailLifeTime);
            emitterInstance.Init(_speedReductionAmount,_speedReductionDuration);
        }
        
        #endregion
    }
}
