/*
 * Base movement task that turns an A* path into shared movement and rotation values for the unit
 * or, in artillery mode, for its crosshair. Subclasses call SeekTarget to request a path
 * restricted to the influence map's graph or the tutorial graph. The path callback replaces Path
 * and restarts at node 0. OnUpdate then advances along that path each tick and reports arrival
 * through ReachedTargetTrigger.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.Units.Monster;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using UnityEngine;
using Utils;

public class GoToTarget : UnitAction<BaseUnit>
{
    public SharedVector2 MovementDirection;
    public SharedShort Rotation;
    public SharedQuaternion RealRotation;
    public SharedFloat PathTileLock;
    public SharedFloat MinDistance;
    public SharedBool LockRotation;
    public SharedBool NeverSucceed;
    public SharedBool ReachedTargetTrigger;
    public SharedBool FailOnNoPath;
    protected InfluenceMapDirectives Directives;
    protected Seeker PathSeeker;
    protected Path Path;
    private int _currentNode;
    private Transform _currentTransform;

    private float _lastTimeScanned;
    private const float MIN_STOPPING_DISTANCE_SQUARED = 0.2f * 0.2f;
    private const float MIN_PATHFINDING_SCAN_INTERVAL = 0.15f;
    private GridGraph _tutorialGraph;

    public override void OnAwake()
    {
        base.OnAwake();

        if (_unit.IsMinion)
        {
            // Minions share their parent monster's directives rather than having their own.
            Directives = (_unit as BaseMinion).ParentMonster.MinionInflunceDirectives;
        }
        else
        {
            Directives = GetComponent<InfluenceMapDirectives>();
        }

        // Need this check because tutorial AI only have one type of map.
        if (Directives == null)
        {
            _tutorialGraph = GetComponent<TutorialAI>().Graph;
        }

        PathSeeker = GetComponent<Seeker>();
    }

    public override void OnStart()
    {
        // Path starts and all distance checks use this transform.
        _currentTransform = _unit.IsArtilleryMode ? _unit.Crosshair.transform : transform;
    }

    protected void SeekTarget(Vector3 target)
    {
        if (PathSeeker == null)
        {
            PathSeeker = GetComponent<Seeker>();

            if (PathSeeker == null)
            {
                return;
            }
        }

        if (!PathSeeker.IsDone())
        {
            return;
        }

        // Requests are throttled to one per 0.15 s of fixed time, and because _lastTimeScanned
        // starts at 0, calls in the first 0.15 s are skipped.
        var timeDelta = Time.fixedTime - _lastTimeScanned;
        if (timeDelta < MIN_PATHFINDING_SCAN_INTERVAL)
        {
            return;
        }

        _lastTimeScanned = Time.fixedTime;

        var graphIndex = (int) (Directives == null && _tutorialGraph != null ? _tutorialGraph.graphIndex : Directives.InfluenceMap.Graph.graphIndex);
        // The mask 1 << graphIndex limits the search to that graph; for example, index 2 gives 4.
        PathSeeker.StartPath(_currentTransform.position, target, path =>
        {
            Path = path;
            _currentNode = 0;
        }, 1 << graphIndex);
    }

    public override TaskStatus OnUpdate()
    {
        if (Path == null)
        {
            // Having no path yet counts as success unless NeverSucceed or FailOnNoPath is set.
            return NeverSucceed.Value || FailOnNoPath.Value ? TaskStatus.Failure : TaskStatus.Success;
        }
        
        var nodes = Path.path;
        if (nodes.Count == 0)
        {
            return TaskStatus.Failure;
        }

        var currentPosition = _currentTransform.position;
        var minLength = ((Vector3) nodes[_currentNode].position - currentPosition).sqrMagnitude;
        var nodeCount = nodes.Count;
        for (var nodeIndex = _currentNode + 1; nodeIndex < nodeCount ; nodeIndex++)
        {
            var deltaLength = ((Vector3) nodes[nodeIndex].position - currentPosition).sqrMagnitude;
            // PathTileLock is compared with squared distances. Example with lock 1 and squared
            // distances 0.5, 2 and 3 from node 0: node 0 is within the lock, so node 1 is taken.
            // Node 2 is then farther away and node 1 exceeds the lock, so node 1 becomes the
            // target.
            if (deltaLength >= minLength && minLength >= PathTileLock.Value)
            {
                break;
            }
            minLength = deltaLength;
            _currentNode = nodeIndex;
        }
        
        var delta = (Vector3) nodes[_currentNode].position - currentPosition;
        var distance = Vector3.Distance((Vector3) nodes[nodeCount - 1].position, currentPosition);

        // The unit arrives at the last node within 0.2 units, or when the final node is no farther
        // than MinDistance. A kept Path keeps returning this result until it is replaced.
        if ( (_currentNode == nodeCount - 1 && delta.sqrMagnitude <= MIN_STOPPING_DISTANCE_SQUARED) || MinDistance.Value >= distance)
        {
            MovementDirection.SetValue(Vector2.zero);
            ReachedTargetTrigger.SetValue(true);
            return NeverSucceed.Value ? TaskStatus.Running : TaskStatus.Success;
        }

        // The direction is not normalized. RealRotation always follows it, while Rotation follows
        // it only when not locked.
        MovementDirection.SetValue(delta.ToVector2());
        RealRotation.SetValue(Quaternion.Euler(0, delta.normalized.AsShortAngle(), 0));

        if (!LockRotation.Value)
        {
            Rotation.SetValue(delta.normalized.AsShortAngle());
        }

        return TaskStatus.Running;
    }
}
