/*
 * A Unity component for a destructible building that reacts to its Damageable dying in different
 * ways on client and server. On a client it disables the collider, raises a static client event,
 * plays explosion and smoke effects with camera shake, deletes its renderers and pushes nearby
 * city props away. On the server it registers with BuildingManager, then on death disables the
 * collider and raises a static server event. Awake caches sibling components that Start and the
 * death handlers rely on. The static events are cleared on the next active-scene change through a
 * single shared subscription.
 */
using System;
using Assets.Scripts.FX;
using Assets.Scripts.Interfaces;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Damageable), typeof(Collider))]
public class Building : MonoBehaviour, IResource<BuildingType>, IHasUiElements
{
    [Tooltip("The type of this building if it has a visual model assigned to it")]
    [SerializeField]
    private BuildingType _type;
    [Tooltip("Determines if we should register this building so it will be managed by the BuildingManager")]
    [SerializeField]
    private bool _shouldRegisterBuilding;
    [Tooltip("The height of the building destruction model")]
    [SerializeField]
    private float _buildingDestructionHeight = 10f;
    [Tooltip("Offset of UI elements")]
    [SerializeField]
    private Vector3 _uiOffset;
    [Tooltip("Pivot point UI elements following after")]
    [SerializeField]
    private Transform _uiFollowingPivot;
    [Tooltip("Base building camera shake intensity")]
    [SerializeField]
    private float _baseShakeIntensity = 0.08f;
    [SerializeField]
    [Tooltip("Building camera shake decay")]
    private float _shakeDecay = 0.006f;
    [SerializeField]
    [Tooltip("Max building camera shake distance")]
    private float _maxShakeDistance = 80f;
    [Tooltip("The props detection radius size")]
    [Range(1, 15)]
    [SerializeField]
    private float _propsDetectionRadius = 2f;
    
    private BaseEffect _destructionEffect;
    private static GameObject _clientContainer;
    private Damageable _damageable;
    private Collider _collider;
    private Vector3 _buildingsDestructionPosition;
    private MaterialController _materialController;
    /// <summary>
    /// Set in Awake from the presence of a DefensePoint component; defense points skip the smoke,
    /// camera shake and renderer removal.
    /// </summary>
    private bool _isDefensePoint;
    /// <summary>
    /// Shared by all buildings, so only one activeSceneChanged subscription exists at a time.
    /// </summary>
    private static bool _isListeningToSceneChange;
    
    public static event Action<Building> BuildingDestroyedOnServerGlobally;
    public static event Action<Building> BuildingDestroyedOnClientGlobally;
    
    public BuildingType Type
    {
        get { return _type; }
    }

    public Damageable Damageable
    {
        get { return _damageable; }
    }
    
    public Vector3 UiOffset
    {
        get { return _uiOffset; }
    }

    public Transform FollowPivotedTarget
    {
        get { return _uiFollowingPivot; }
    }

    public MaterialController MaterialController
    {
        get { return _materialController; }
    }

    public bool ShouldRegisterBuilding
    {
        get { return _shouldRegisterBuilding; }
    }

    public bool IsDefensePoint
    {
        get { return _isDefensePoint; }
    }
    
    /// <summary>
    /// Client death handler; the props push runs last, after the renderers are destroyed.
    /// </summary>
    private void OnDiedOnClient(Damageable damageable)
    {
        _collider.enabled = false;
        BuildingDestroyedOnClientGlobally.SafeInvoke(this);
        PlayDestructionEffect();
        DestroyVisualComponents();
        TryDestroyPropsInRadius();
    }

    private void TryDestroyPropsInRadius()
    {
        // Example: with the building at y 0 and bounds centred at y 5, the sphere is cast at
        // height 5.
        float height = transform.position.y + _collider.bounds.center.y; //center of the building
        Vector3 physCastPosition = transform.position;
        physCastPosition = new Vector3(physCastPosition.x, height, transform.position.z);

        Collider[] colliders = PhysicsCastingUtil.SphereCast(physCastPosition, _propsDetectionRadius,
            Masks.CityProp);

        foreach (Collider nearbyCollider in colliders)
        {
            CityProp cityProp = nearbyCollider.GetComponent<CityProp>();
            if (cityProp == null)
                continue;
            
            // The prop direction is flattened to the ground plane but not renormalised. Example:
            // an offset of (3,1,4) normalises to about (0.59,0.2,0.78), so the result is
            // (0.59,0,0.78).
            Vector3 direction = (nearbyCollider.transform.position - transform.position).normalized;
            Vector3 planarDirection = new Vector3(direction.x, 0, direction.z); //building falls planar
            cityProp.Animate(planarDirection);
        }
    }

    /// <summary>
    /// Runs on PredictedDeath, or directly from PlayDestructionEffect when death was not predicted.
    /// _destructionEffect keeps whichever effect was started last.
    /// </summary>
    private void HitIndicationControllerOnPredictedDeath()
    {
        if (EffectManager.Instance == null)
        {
            return;
        }

        EffectType effectType = IsDefensePoint ? EffectType.DefenseExplosion : EffectType.BuildingExplosion;
        _destructionEffect =
            EffectManager.Instance.InstantiateAndPlayEffect(effectType, _buildingsDestructionPosition, 1);
    }
    
    private void PlayDestructionEffect()
    {
        if (_isDefensePoint)
        {
            return;
        }
        
        // Without a HitIndicationController this branch never runs, so no explosion plays here.
        if (_damageable.HitIndicationController != null && !_damageable.HitIndicationController.DidPredictDeath)
        {
            //Predicted death did not already happened - we need to play destruction effect explicitly
            HitIndicationControllerOnPredictedDeath();
        }
        
        if (EffectManager.Instance != null)
        {
            EffectType effectType = IsDefensePoint ? EffectType.DefenseUpsideDown : EffectType.BuildingSmoke;
            _destructionEffect =
                EffectManager.Instance.InstantiateAndPlayEffect(effectType, _buildingsDestructionPosition, 1);
        
            BoxCollider boxCollider = _collider as BoxCollider;
            // The smoke matches the footprint: box size times local scale, or local scale alone.
            // Example: size (4,10,6), scale (2,1,1) and the default height 10 give (8,1,6).
            var tempSize = boxCollider ? Vector3.Scale(boxCollider.size, transform.localScale): transform.localScale; 
            _destructionEffect.transform.localScale = new Vector3(tempSize.x, _buildingDestructionHeight * 0.1f, tempSize.z);
            _destructionEffect.transform.rotation = transform.rotation;
        }

        // Shake camera
        if (PlayerControllerClient.Me)
        {
            // Shake only when the local player exists and currently controls a unit.
            if (PlayerControllerClient.Me.Unit)
            {
                MonoSingleton<CameraShake>.instance.ShakeByDistance(transform, _baseShakeIntensity, _maxShakeDistance, _shakeDecay);
            }
        }
    }

    private void DestroyVisualComponents()
    {
        if (_isDefensePoint)
        {
            return;
        }
        
        // Passing true includes inactive children. Each renderer's whole GameObject is destroyed,
        // together with anything parented under it.
        Renderer[] allRenderers = GetComponentsInChildren<Renderer>(true);

        foreach (Renderer componentsInChild in allRenderers)
        {
            Destroy(componentsInChild.gameObject);
        }
    }

    private void DamageableOnDiedServerSide(Damageable damageable)
    {
        _collider.enabled = false;
        BuildingDestroyedOnServerGlobally.SafeInvoke(this);
    }

    private void Start()
    {
        // Without a network manager no death handlers are attached, so the building never reacts
        // to dying. On a host both branches below run.
        if (!WelrenexNetworkManager.Instance)
        {
            return;
        }
        if (WelrenexNetworkManager.IsClient)
        {
            // Effects spawn at ground level directly under the building.
            _buildingsDestructionPosition = new Vector3(transform.position.x, 0, transform.position.z);
            _damageable.Died += OnDiedOnClient;
            if (_damageable.HitIndicationController != null)
            {
                _damageable.HitIndicationController.PredictedDeath += HitIndicationControllerOnPredictedDeath;   
            }
        }
        if (WelrenexNetworkManager.IsServer)
        {
            // Pairs with the removal in OnDestroy, which runs whether or not this registration
            // happened.
            BuildingManager.Instance.RegisterBuildingForInfluenceMaskManager(this);
            _damageable.Died += DamageableOnDiedServerSide;   
        }

        
        if (!_isListeningToSceneChange)
        {
            _isListeningToSceneChange = true;
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        }
    }

    /// <summary>
    /// Unsubscribes itself and resets the flag, so the first building to Start in the new scene
    /// subscribes again. Nulling the events drops every listener from the previous scene.
    /// </summary>
    private static void SceneManagerOnActiveSceneChanged(Scene previousScene, Scene scene)
    {
        SceneManager.activeSceneChanged -= SceneManagerOnActiveSceneChanged;
        _isListeningToSceneChange = false;
        BuildingDestroyedOnClientGlobally = null;
        BuildingDestroyedOnServerGlobally = null;
    }

    private void Awake()
    {
        _collider = GetComponent<Collider>();
        _damageable = GetComponent<Damageable>();
        _isDefensePoint = GetComponent<DefensePoint>() != null;
        _materialController = GetComponent<MaterialController>();
    }

    public void OnDestroy()
    {
        //Clean up any lingering effects
        if (_destructionEffect != null)
        {
            // Returns the last started effect before the building goes away, so it does not linger
            // in the scene.
            _destructionEffect.RecycleEffect();
            _destructionEffect.gameObject.SetActive(false);
        }

        BuildingManager.Instance.RemoveBuildingForInfluenceMaskManager(this);
    }
}
