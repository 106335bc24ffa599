/*
 * Lifts the owning unit's model into the air, fires the inherited rocket barrage from there, then
 * lowers it back down. FireWeapon turns the unit's collider off and schedules it back on after the
 * whole ability. Only on a first execution, on the server or the owning client, does it start
 * firing and lock ability input. ActivateClientEffects runs the soaring coroutine, whose timing
 * uses the same durations as FireWeapon.
 */
using System.Collections;
using Beebyte.Obfuscator;
using UnityEngine;

[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
[Skip]
public class CarpetBombProjectileWeapon : RocketBarrageProjectileWeapon
{
  [Tooltip("The height from the floor at which the bomb should explode, if it hadn't collided with a valid target")]
  [SerializeField] private float _detonationHeight;
  
  [SerializeField]
  [Tooltip("The soaring height of the unit while ability is active")]
  private float _soarHeight = 2.5f;
  [Tooltip("The desired ascention tween duration")]
  [SerializeField]
  private float _ascensionDuration = 0.7f;
  [Tooltip("The actual ascention clip duration")]
  [SerializeField]
  private float _ascensionClipDuration = 1.9166666f;
  [Tooltip("The desired descention tween duration")]
  [SerializeField]
  private float _descensionDuration = 0.6f;
  [Tooltip("The actual descention clip duration")]
  [SerializeField]
  private float _descensionClipDuration = 1.7833333f;

  private float _initialModelHeight;
  /// <summary>
  /// Example: delay 0.2 and 10 rockets give 2 s of firing; adding 0.7 and 0.6 gives a 3.3 s total.
  /// </summary>
  private float TotalFiringDuration { get => DelayBetweenRockets * RocketAmountToFire; }
  private float TotalAbilityDuration { get => DelayBetweenRockets * RocketAmountToFire + _ascensionDuration + _descensionDuration;}
  private Collider _unitCollider;
  private float _adjustedFireSpeed;
  public override float FireSpeed => _adjustedFireSpeed;

  protected override void Start()
  {
    base.Start();
    _unitCollider = OwningBaseUnit.GetComponent<Collider>();
    // Speed lets a projectile drop from the soared firing height to the detonation height within
    // its lifetime. Example: (1 + 2.5 − 0.5) / 2 = 1.5 units per second.
    _adjustedFireSpeed = (FiringPoint.position.y + _soarHeight - _detonationHeight) / MaximumProjectileLifetime;
  }

  protected override void FireWeapon(bool isFirstExecution, Assets.Scripts.Networking.V2.Player.PlayerInputCommandInput input)
  {
    // This runs on every call, including those that return early below, and each call brings the
    // collider back on once the ability is over.
    StartCoroutine(HandleColliderDelayed(false, 0));
    StartCoroutine(HandleColliderDelayed(true, TotalAbilityDuration));
    // Returns on repeat executions, or on a client that neither is the server nor owns the unit.
    if (!isFirstExecution || OwningBaseUnit==null || (!isServer && OwningBaseUnit != null && !OwningBaseUnit.IsMine))
      return;
    _remainingProjectilesToFire = RocketAmountToFire;
    // Starts the inherited timer at the ascension duration instead of zero.
    _timer = _ascensionDuration;
    enabled = true;
    OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(Assets.Scripts.Types.TemporalStatModifierType.AbilityInputLock, TotalAbilityDuration, 1f);
  }

  private IEnumerator HandleSoaring()
  {
    // The transform test uses Unity's bool conversion, so a destroyed model also stops the
    // coroutine.
    if(OwningBaseUnit == null || OwningBaseUnit.Model == null || OwningBaseUnit.Model.transform == false || OwningBaseUnit.ModelAnimator == null)
      yield break;

    // Kept so the descent ends at the height the ascent began from.
    _initialModelHeight = OwningBaseUnit.Model.transform.position.y;

    Transform model = OwningBaseUnit.Model;
    
    // Speeds the clip so it fits the tween: 1.9166666 / 0.7 ≈ 2.74.
    OwningBaseUnit.ModelAnimator.speed = _ascensionClipDuration / _ascensionDuration;
    OwningBaseUnit.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Ascend]);
    
    yield return Assets.Scripts.Utils.FastTween.Tween(_initialModelHeight, _initialModelHeight + _soarHeight,_ascensionDuration,
      (value) => { model.position = new Vector3(model.position.x, value, model.position.z); }, Assets.Scripts.Utils.TweenEases.EaseType.easeInOutQuad);

    // Holds the model aloft for the firing window.
    yield return new WaitForSeconds(TotalFiringDuration);
   
    OwningBaseUnit.ModelAnimator.speed = _descensionClipDuration / _descensionDuration;
    OwningBaseUnit.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Descend]);
    
    yield return Assets.Scripts.Utils.FastTween.Tween(_initialModelHeight + _soarHeight, _initialModelHeight, _descensionDuration,
      (value) => { model.position = new Vector3(model.position.x, value, model.position.z); }, Assets.Scripts.Utils.TweenEases.EaseType.easeInOutQuad);
  }

  protected override void ActivateClientEffects(Assets.Scripts.Networking.V2.Player.PlayerInputCommandInput input)
  {
    StartCoroutine(HandleSoaring());
    base.ActivateClientEffects(input);
  }
  
  protected override void SetRocketForward(RocketBarrageProjectile projectile, float currentAngle = 0)
  {
    // Ignores currentAngle, so every rocket faces the unit's current rotation.
    projectile.SetRocketForward(OwningBaseUnit.transform.rotation.eulerAngles);
  }

  private IEnumerator HandleColliderDelayed(bool enable, float delay)
  {
    yield return new WaitForSeconds(delay);
    _unitCollider.enabled = enable;
  }
}
