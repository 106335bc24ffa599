using System;
using AI.Tutorial;
using BehaviorDesigner.Runtime;
using Pathfinding;
using UnityEngine;

/// <summary>
/// The tutorial's scripted monster. A phase puts it into a state (idle, go to a point, follow an
/// object, attack a unit); the monster's behaviour tree acts the state out from the tree's
/// variables, and this reports once the state's goal is met.
/// </summary>
[RequireComponent(typeof(BehaviorTree))]
public class TutorialAI : MonoBehaviour
{
    public static class State
    {
        public const int Idle = TutorialAiState.Idle;
        public const int GoTo = TutorialAiState.GoToTarget;
        public const int Follow = TutorialAiState.FollowTarget;
        public const int Attack = TutorialAiState.AttackTarget;
    }

    /// <summary>
    /// How a state ended, as StateResolved reports it.
    /// </summary>
    public enum AI_State
    {
        Idle,
        ReachedTarget,
        ReachedFollowTarget,
        Damaged,
        Kill
    }

    [SerializeField, Tooltip("How near the go-to point counts as reached")]
    private float _reachedTargetDistance = 1f;

    [SerializeField, Tooltip("Node size of the tutorial's path graph")]
    private float _graphNodeSize = 1f;

    [SerializeField, Tooltip("Erosion of the tutorial's path graph around obstacles")]
    private int _graphErodeIterations;

    [SerializeField, Tooltip("What blocks the tutorial's path graph")]
    private LayerMask _graphLayerMask;

    private GridGraph _graph;

    private BehaviorTree _behaviorTree;
    private int _state = State.Idle;
    private bool _isStateResolved = true;
    private Vector3 _target;
    private GameObject _followTarget;
    private float _followMinimumDistance;
    private BaseUnit _attackTarget;
    private float _attackTargetHealth;

    /// <summary>
    /// Raised once per state, with the AI_State it ended in.
    /// </summary>
    public event Action<int> StateResolved;

    /// <summary>
    /// The tutorial's one path graph, which the monster's path tasks search; made over the
    /// influence maps' bounds the first time it is asked for.
    /// </summary>
    public GridGraph Graph
    {
        get
        {
            if (_graph == null)
            {
                _graph = InfluenceMapManager.instance.GetGraph(_graphNodeSize, _graphErodeIterations, _graphLayerMask, NumNeighbours.Eight);
            }
            return _graph;
        }
    }

    private void Awake()
    {
        _behaviorTree = GetComponent<BehaviorTree>();
    }

    public void SetTarget(Vector3 target)
    {
        _target = target;
        SetTreeVariable("Target", target);
        SetTreeVariable("TargetReset", true);
    }

    public void SetFollowTarget(GameObject followTarget, float minimumDistance)
    {
        _followTarget = followTarget;
        _followMinimumDistance = minimumDistance;
        SetTreeVariable("FollowTarget", followTarget);
        SetTreeVariable("MinDistance", minimumDistance);
    }

    /// <summary>
    /// The attack ends once the target is down to the given health ratio, or dead.
    /// </summary>
    public void SetAttackTarget(BaseUnit target, float targetHealth)
    {
        _attackTarget = target;
        _attackTargetHealth = targetHealth;
        SetTreeVariable("Unit", target);
    }

    public void SetBehaviorState(int state)
    {
        _state = state;
        _isStateResolved = state == State.Idle;
        SetTreeVariable("State", state);
        _behaviorTree.EnableBehavior();
    }

    private void SetTreeVariable(string variableName, object value)
    {
        SharedVariable variable = _behaviorTree.GetVariable(variableName);
        if (variable != null)
        {
            variable.SetValue(value);
        }
    }

    private void Update()
    {
        if (_isStateResolved)
        {
            return;
        }

        AI_State? resolvedState = CheckStateGoal();
        if (!resolvedState.HasValue)
        {
            return;
        }

        _isStateResolved = true;
        if (StateResolved != null)
        {
            StateResolved((int)resolvedState.Value);
        }
    }

    private AI_State? CheckStateGoal()
    {
        switch (_state)
        {
            case State.GoTo:
                return Vector3.Distance(transform.position, _target) <= _reachedTargetDistance ? AI_State.ReachedTarget : (AI_State?)null;
            case State.Follow:
                return _followTarget != null && Vector3.Distance(transform.position, _followTarget.transform.position) <= _followMinimumDistance ? AI_State.ReachedFollowTarget : (AI_State?)null;
            case State.Attack:
                if (_attackTarget == null || !_attackTarget.Damageable.IsAlive)
                {
                    return AI_State.Kill;
                }
                return _attackTarget.Damageable.LifeRatio <= _attackTargetHealth ? AI_State.Damaged : (AI_State?)null;
            default:
                return null;
        }
    }
}
