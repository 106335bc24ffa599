/*
 * A temporary spherical shield that can be damaged, sized by _range. The server kills it after
 * _maxLifetime. On death, the server destroys the networked object after
 * _destroyedAnimationsDuration so the clients' destruction animation can play. Clients turn health
 * changes into hit particles and a growing set of crack objects. On death, clients stop the loop
 * sound, trigger the Destroyed animation and emit final particles. GetProtectedDamageables lists
 * the Damageables currently inside the shield sphere.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[JsonObject(MemberSerialization.OptIn)]
[Beebyte.Obfuscator.Skip]
[RequireComponent(typeof(SphereCollider)), RequireComponent(typeof(Damageable))]
public class EnergyShield : BaseSpawnable
{
    [SerializeField, Range(1f, 50f)] private float _range = 15f;
    [SerializeField, Header("Logic"), JsonProperty] private LayerMask _protectionLayerMask;
    [SerializeField, Range(1f, 20f), JsonProperty] private float _maxLifetime = 5f;
    [SerializeField, Header("Visual"), Tooltip("The gameobjects displaying the barrier's damaged states (additive)")] 
    private GameObject[] _cracksGameObjects;
    [SerializeField, Tooltip("The delay before destroying this object, after its health reaches 0 (this time is for playing animations)")] 
    private float _destroyedAnimationsDuration = 1f;
    [SerializeField, Tooltip("This particle system emits when the shield is hit / destroyed")] 
    private ParticleSystem _shieldHitParticleSystem;
    [SerializeField, Tooltip("The amount of particles to release from above particle system, when the shield receives damage equal to its max health")]
    private int _shieldHitMaxParticleCount;
    [SerializeField, Tooltip("This particle system emits one particle when cracks appear or the shield is destroyed")]
    private ParticleSystem _shockwaveParticleSystem;

    private SphereCollider _sphereCollider;
    private Animator _animator;

    protected override void Awake()
    {
        base.Awake();

        _sphereCollider = GetComponent<SphereCollider>();
        _animator = GetComponentInChildren<Animator>();
    }

    protected override void OnSimpleAttributesApplied()
    {
        base.OnSimpleAttributesApplied();

        // The range is used as a uniform scale, so the default 15 gives a scale of 15 on every
        // axis.
        transform.localScale = Vector3.one * _range;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        Damageable.HealthChanged += DamageableOnHealthChanged;
        Damageable.Died += OnDiedClient;

        // Called once at start so a shield that is already damaged shows the matching cracks right
        // away.
        DamageableOnHealthChanged(Damageable, Damageable.CurrentLife);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        Damageable.Died += OnDiedServer;

        // Invoke auto destruction of this shield after MaxLifetime
        Invoke("AutoDestroy", _maxLifetime);
    }

    private void AutoDestroy()
    {
        // Expiry kills the shield through its Damageable, so it goes through the same Died
        // handlers and delayed destroy as a destroyed shield.
        Damageable.Kill();
    }

    [Client]
    private void DamageableOnHealthChanged(Damageable damageable, float deltaHealth)
    {
        // Emit hit particles
        if (damageable.CurrentLife < damageable.StartingLife)
            _shieldHitParticleSystem.Emit((int)(_shieldHitMaxParticleCount * damageable.CurrentLife / Damageable.StartingLife));

        // After death the crack objects stay as they were at the last living update.
        if (!damageable.IsAlive)
            return;

        // The visible crack count is floor of the lost fraction times (cracks + 1). With 3 cracks,
        // 60 of 100 health gives floor(1.6) = 1 crack, and 20 of 100 gives floor(3.2) = 3.
        var cracksMaxVisibleIndex = (int)Mathf.Floor((1 - (damageable.CurrentLife / damageable.StartingLife)) * (_cracksGameObjects.Length + 1));
        for (var crackIndex = 0; crackIndex < _cracksGameObjects.Length; crackIndex++)
        {
            var crackGameObject = _cracksGameObjects[crackIndex];
            var shouldBeActive = crackIndex < cracksMaxVisibleIndex;
            if (crackGameObject.activeInHierarchy == shouldBeActive)
                continue;

            crackGameObject.SetActive(shouldBeActive);
            // One shockwave particle is emitted for each crack that changes state in this update.
            _shockwaveParticleSystem.Emit(1);
        }
    }

    private void OnDiedServer(Damageable damageable)
    {
        StartCoroutine(DestroyedDelayed());
    }

    private void OnDiedClient(Damageable damageable)
    {
        var abilitySoundHandler = GetComponent<AbilitySoundHandler>();
        if (abilitySoundHandler != null)
            abilitySoundHandler.StopLoopSequence();

        _animator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Destroyed]);

        // Integer division, so a max of 30 or 31 both emit 10 particles.
        _shieldHitParticleSystem.Emit(_shieldHitMaxParticleCount / 3);
        _shockwaveParticleSystem.Emit(1);
    }

    private IEnumerator DestroyedDelayed()
    {
        yield return new WaitForSeconds(_destroyedAnimationsDuration);
        NetworkServer.Destroy(gameObject);
    }

    public List<Damageable> GetProtectedDamageables()
    {
        var center = transform.position;
        var radius = _sphereCollider.radius;
        var scale = transform.localScale;
        // The sphere radius is converted to world size using the x scale. A radius of 0.5 at scale
        // 15 gives 7.5.
        var overlappingSphere = PhysicsCastingUtil.SphereCast(center, radius * scale.x, _protectionLayerMask);
        if (overlappingSphere == null || overlappingSphere.Length == 0)
            return null;

        List<Damageable> arrayOfHealthObject = null;
        foreach (var physicalGameObject in overlappingSphere)
        {
            var objectHealth = physicalGameObject.GetComponent<Damageable>();
            if (objectHealth == null)
                continue;

            if (arrayOfHealthObject == null)
                arrayOfHealthObject = new List<Damageable>();

            arrayOfHealthObject.Add(objectHealth);
        }

        return arrayOfHealthObject;
    }
}
