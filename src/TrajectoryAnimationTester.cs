/*
 * Triggers the sibling UiElementTrajectoryAnimator with two kinds of request: one instantiates
 * _elementsAmount copies of a prefab that are destroyed on arrival, and the other moves an
 * existing RectTransform that stays after arriving. Both use the world positions of the from and
 * to transforms as read at the moment of the call.
 */
using Cobra.Script.UI.Animation;
using UnityEngine;

[RequireComponent(typeof(UiElementTrajectoryAnimator))]
public class TrajectoryAnimationTester : MonoBehaviour
{

    [SerializeField, Range(1, 1000)]
    private int _elementsAmount;
    [SerializeField]
    private RectTransform _fromTransform;
    [SerializeField]
    private RectTransform _toTransform;
    [SerializeField]
    private GameObject _prefabToAnimate;
    [SerializeField]
    private RectTransform _elementToAnimate;

    private UiElementTrajectoryAnimator _animator;

    private void Awake()
    {
        // RequireComponent guarantees the animator exists on this GameObject, so this lookup
        // succeeds whenever Awake runs.
        _animator = GetComponent<UiElementTrajectoryAnimator>();
    }

    public void PlayPrefabAnimation()
    {
        PrefabTrajectoryAnimationRequest animationRequest = new PrefabTrajectoryAnimationRequest
        {
            DelayBetweenInstantiation = 0.1f,
            DestroyWhenTargetReached = true,
            FromPosition = _fromTransform.position,
            ToPosition = _toTransform.position,
            ParticlesAmount = _elementsAmount,
            PrefabToInstantiate = _prefabToAnimate,
        };
        _animator.AnimateWithInstantiatePrefab(animationRequest);
    }

    public void PlayElementAnimation()
    {
        ExistsElementTrajectoryAnimationRequest animationRequest = new ExistsElementTrajectoryAnimationRequest
        {
            ElementToAnimate = _elementToAnimate,
            DestroyWhenTargetReached = false,
            FromPosition = _fromTransform.position,
            ToPosition = _toTransform.position,
        };
        _animator.AnimateElement(animationRequest);
    }
}
