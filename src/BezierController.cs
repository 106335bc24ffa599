using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// Handles drawing a line for NPus's chain ability according to its target
/// </summary>
[RequireComponent(typeof(LineRenderer))]
[Beebyte.Obfuscator.Skip]
public class BezierController : MonoBehaviour
{
    /// <summary>
    /// The line renderer component
    /// </summary>
    private LineRenderer _lineRenderer;

    #region Editor Fields

    /// <summary>
    /// How many nodes does the line have
    /// </summary>
    [Range(1, 50)]
    [Tooltip("How many nodes does the line have")]
    [SerializeField]
    private int _numberOfNodes = 5;

    /// <summary>
    /// Modifies the shootout direction of the line. 0 -> self forward, 1 -> direction to target
    /// </summary>
    [Range(0, 1)]
    [Tooltip("Modifies the shootout direction of the line. 0 -> self forward, 1 -> direction to target")]
    [SerializeField]
    private float _targetBias;

    /// <summary>
    /// How much the line shoots in the forward direction of self
    /// </summary>
    [Range(0, 20)]
    [Tooltip("How much the line shoots in the forward direction of self")]
    [SerializeField]
    private float _forwardMagnitude = 5;

    /// <summary>
    /// The time the line goes into opening and closing
    /// </summary>
    [Range(0, 3)]
    [Tooltip("The duration of the line open / line close animation")]
    [SerializeField]
    private float _openCloseAnimationDuration = .4f;

    /// <summary>
    /// An offset to push the target on the y axis
    /// </summary>
    [Range(0, 30)]
    [Tooltip("Y offset to apply to the line's end position")]
    [SerializeField]
    private float _targetYOffset = 1.5f;

    /// <summary>
    /// A vector in world space by which to offset the origin of the line 
    /// </summary>
    [Tooltip("A world space vector offsetting the origin point of the line")]
    [SerializeField]
    private Vector3 _worldSpaceOriginOffset = new Vector3(0, 0, -2);

    #endregion

    /// <summary>
    ///  A support sound handler to trigger sound effects for opening and closing the line
    /// </summary>
    private AbilitySoundHandler _soundHandler;

    /// <summary>
    /// The current target of the bezier controller
    /// </summary>
    private Transform _bezierTarget;

    /// <summary>
    /// The target of the bezier controller
    /// </summary>
    public Transform BezierTarget
    {
        get { return _bezierTarget; }
        set { _bezierTarget = value; }
    }

    /// <summary>
    /// A modifier representing whether self to target distance should be applied according to the animations -->makeshift FSM
    /// </summary>
    private float _selfToTargetModifier;

    /// <summary>
    /// A coroutine hanging throughout the modification of self to target distance by the animations
    /// </summary>
    private Coroutine _targetModifyCoroutine;

    /// <summary>
    /// The last known position of the bezier target
    /// </summary>
    private Vector3 _lastBezierTargetPosition;

    /// <summary>
    /// The original color of the start of the renderer
    /// </summary>
    private Color _originalStartColor;

    /// <summary>
    /// The original color of the end of the renderer
    /// </summary>
    private Color _originalEndColor;

    /// <summary>
    /// On awake find the line renderer and other required objects
    /// </summary>
    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        _soundHandler = GetComponent<AbilitySoundHandler>();
        _originalStartColor = _lineRenderer.startColor;
        _originalEndColor = _lineRenderer.endColor;
    }

    /// <summary>
    /// Update the current line
    /// </summary>
    private void Update()
    {
        UpdateLine();
    }

    /// <summary>
    /// Updates the line bezier according to the current properties and targets.
    /// </summary>
    private void UpdateLine()
    {
        if (!_lineRenderer.enabled)
        {
            return;
        }

        // When the target is lost, the line keeps aiming at the last known position.
        if (_bezierTarget != null)
        {
            _lastBezierTargetPosition = _bezierTarget.position;
        }

        _lineRenderer.positionCount = _numberOfNodes;

        var startPos = transform.position + _worldSpaceOriginOffset;

        // Determine the middle control point          
        var controlPoint = Vector3.Lerp(startPos, _lastBezierTargetPosition, _selfToTargetModifier);

        controlPoint.y += _targetYOffset;

        // Determine the weighted direction from us to target and add forward magnitude in the direction of our forward
        var weightedDirection = Vector3.Lerp(transform.forward, Vector3.Normalize(_lastBezierTargetPosition - startPos), _targetBias) * _forwardMagnitude;

        var t = 0f;
        Vector3 B = new Vector3(0, 0, 0);

        for (int i = 0; i < _numberOfNodes; i++)
        {
            // t runs from 0 to 1, so the last node lands on the control point.
            t = (float)i / (float)Mathf.Max(1, _numberOfNodes - 1);

            B.x = Degree2Bezier(startPos.x, weightedDirection.x, controlPoint.x, t);
            B.y = Degree2Bezier(startPos.y, weightedDirection.y, controlPoint.y, t);
            B.z = Degree2Bezier(startPos.z, weightedDirection.z, controlPoint.z, t);
            _lineRenderer.SetPosition(i, B);
        }

        var currentStartColor = _originalStartColor;
        // The alpha is the cube of the modifier, so at half open it is 0.125 and the line fades in
        // late.
        currentStartColor.a = Mathf.Pow(_selfToTargetModifier, 3);

        _lineRenderer.startColor = currentStartColor;

        var currentEndColor = _originalEndColor;
        currentEndColor.a = Mathf.Pow(_selfToTargetModifier, 3);
        _lineRenderer.endColor = currentEndColor;
    }

    // Bezier curve two control point calc.
    private float Degree2Bezier(float p0, float p1, float p2, float t)
    {
        // Evaluated relative to p0, so the curve starts exactly at p0.
        return p0 + (
            2 * (1 - t) * t * p1 + Mathf.Pow(t, 2f) * (p2 - p0));
    }

    /// <summary>
    /// Animates opening and closing the line
    /// </summary>
    /// <param name="open"> Is the line opening.</param>
    public void AnimateOpenCloseLine(bool open)
    {
        // The running tween is stopped so two tweens never write the modifier at once.
        if (_targetModifyCoroutine != null)
        {
            StopCoroutine(_targetModifyCoroutine);
        }

        if (_soundHandler != null)
        {
            if (open)
            {
                _soundHandler.StartLoopSequence();
            }
            else
            {
                _soundHandler.StopLoopSequence();
            }
        }

        // Coroutines cannot run on an inactive object, so the final state is applied at once.
        if (!gameObject.activeInHierarchy)
        {
            _selfToTargetModifier = open ? 1 : 0;
            _lineRenderer.enabled = open;
            return;
        }

        if (open)
        {
            _lineRenderer.enabled = true;
        }

        _targetModifyCoroutine =
            StartCoroutine(FastTween.Tween(_selfToTargetModifier, open ? 1 : 0, _openCloseAnimationDuration,
                f => { _selfToTargetModifier = f; }, TweenEases.EaseType.easeInOutCubic,
                () => { _lineRenderer.enabled = open; }));
    }
}
