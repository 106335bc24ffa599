/*
 * Emits a bullet casing particle each time the local player's own ability fires its client
 * effects. In Start, the component removes itself unless it is running on a client, the local
 * player and its unit exist, a prefab is assigned, a parent ability is found and that ability
 * belongs to the local unit. Otherwise it creates a child particle system from the prefab and
 * subscribes to the ability's event.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using UnityEngine;

public class LocalPlayerBulletCasingEmitter : MonoBehaviour
{
    #region Inspector fields

    [SerializeField] private ParticleSystem _bulletCasingParticleSystemPrefab;

    #endregion

    #region Members

    private BaseAbility _ability;
    private ParticleSystem _particles;

    #endregion

    #region Unity methods

    private void Start()
    {
        if (!WelrenexNetworkManager.IsClient || PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
        {
            // Destroy(this) removes only this component; the GameObject and its ability stay in
            // place.
            Destroy(this);
            return;
        }

        if (_bulletCasingParticleSystemPrefab == null)
        {
            Debug.LogWarningFormat("LocalPlayerBulletCasingEmitter _bulletCasingParticleSystemPrefab is null on gameobject '{0}'", name);
            Destroy(this);
            return;
        }

        _ability = GetComponentInParent<BaseAbility>();

        if (_ability == null)
        {
            Debug.LogWarningFormat("LocalPlayerBulletCasingEmitter on non-ability gameobject '{0}'", name);
            Destroy(this);
            return;
        }

        if (_ability.OwningBaseUnit != PlayerControllerClient.Me.Unit)
        {
            Destroy(this);
            return;
        }

        // The instance is parented at zero offset, with identity rotation and unit scale, so
        // casings come out from the emitter's own transform.
        _particles = Instantiate(_bulletCasingParticleSystemPrefab);
        _particles.transform.SetParent(transform);
        _particles.transform.localPosition = Vector3.zero;
        _particles.transform.localRotation = Quaternion.identity;
        _particles.transform.localScale = Vector3.one;

        _ability.ActivatedClientEffects += OnActivatedClientEffects;
    }

    #endregion

    #region Event handlers

    private void OnActivatedClientEffects()
    {
        // One casing is emitted for each activation.
        _particles.Emit(1);
    }

    #endregion
}
