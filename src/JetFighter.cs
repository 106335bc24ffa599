/*
 * Flies an air unit along its forward axis, turning toward the input direction at a capped rate
 * and steering away from the game bounds. Start derives a turn radius from movement speed and turn
 * rate. Each rotation step, unless TryControlGameBoundaries handles the bounds,
 * HandleInputRotation passes every edge through CheckBoundAndCorrect. That method may rewrite the
 * input's movement angle to aim one radius inside the edge before the jet rotates. Move advances
 * the jet along its forward axis, scaled by booster, speed and freeze modifiers, and non-server
 * clients drop the Rigidbody.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;

[JsonObject(MemberSerialization.OptIn), Skip]
public class JetFighter : AirUnit 
{
    [SerializeField, JsonProperty]
    private float _rotationSpeed = 2f;
    /// <summary>
    /// Same turn rate in radians, set in Start and used to cap each fixed step's rotation.
    /// </summary>
    private float _rotationSpeedRadians;
    public float RotationSpeed 
    {
        get { return _rotationSpeed; }
    }
    /// <summary>
    /// Radius of the circle the jet flies at full turn rate, enlarged by EdgeSafetyBuffer so edge
    /// corrections start earlier.
    /// </summary>
    private float _turnRadius;

    // Break out sides, hide complexity
    private readonly MoveDirection[] _edgeDirectionCheckMatrix = new[]
    {
        MoveDirection.Up,
        MoveDirection.Left,
        MoveDirection.Right,
        MoveDirection.Down
    };

    private const float EdgeSafetyBuffer= 1.2f;
 

    protected override void Start()
    {
        base.Start();
        _rotationSpeedRadians = _rotationSpeed* Mathf.Deg2Rad;
        // Speed divided by angular speed gives the turn radius. For example, speed 10 and 2 deg/s
        // (0.0349 rad/s) give about 286.5, times 1.2 is about 343.8. It uses the speed read at
        // Start only, and a zero rotation speed yields infinity.
        _turnRadius = CalculatedMovementSpeed/ _rotationSpeedRadians * EdgeSafetyBuffer;
    }

    protected override bool ShouldFaceAutoAimDirection { get { return false; } }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        // The follow offset is transformed into world space, so the view point rotates with the
        // jet's heading.
        return transform.TransformPoint(OriginalCameraFollowDelta);
    }

    public override void OnStartClient ()
    {
        base.OnStartClient ();
        // Only the server instance keeps a Rigidbody, so physics bodies exist solely on the
        // server.
        if (!isServer) 
        {
            Destroy (GetComponent<Rigidbody> ());
        }
    }

    protected override void HandleInputRotation(PlayerInputCommandInput input, bool isFirstExecution)
    {
        // Any nonzero rotation lock skips all turning, including boundary steering.
        if (TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.RotationLock) != 0)
            return;

        var speed = TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed);
         
        if (speed <= 0)
            return;

        if (!TryControlGameBoundaries(input, isFirstExecution))
        {
            // Forward after one fixed step of turning toward the requested direction, used only to
            // see which edges the jet would head toward.
            var predictedNewForward = Vector3.RotateTowards(transform.forward, input.MovementDirection, _rotationSpeedRadians * Time.fixedDeltaTime, 0f);
            
            var position = transform.position.ToVector2();
            var gameBounds = NetworkedSegmentManager.Instance.ActiveGameBounds;
                
            // Edges are checked Up, Left, Right, Down, and the results are ignored, so a later
            // matching edge overwrites an angle set by an earlier one.
            for (int i = 0; i < _edgeDirectionCheckMatrix.Length; i++)
            {
                var sideDirection = _edgeDirectionCheckMatrix[i];
                CheckBoundAndCorrect(input, position, gameBounds, _turnRadius, predictedNewForward, sideDirection);
            }
        }

        // Recomputed instead of reusing predictedNewForward so it reflects the input as left by
        // the edge checks.
        var nextForward = Vector3.RotateTowards(transform.forward, input.MovementDirection, _rotationSpeedRadians * Time.fixedDeltaTime, 0f);
        transform.forward = nextForward;
    }

    /// <summary>
    /// Returns true and rewrites input.MovementAngle when the jet is within radius of the given
    /// edge and would face it. The 2D y of position is compared against the bounds' z, mapping
    /// world x/z to 2D x/y.
    /// </summary>
    private static bool CheckBoundAndCorrect(
        PlayerInputCommandInput input,
        Vector2 position,
        Bounds gameBounds,
        float radius,
        Vector3 predictedNewForward, 
        MoveDirection direction) 
    {
        Vector2 startPos;
        Vector2 endPos;

        switch (direction) 
        {
            case MoveDirection.Left:
                // Example: with min.x -100 and radius 20, x -85 is close enough to check, while x
                // -70 returns false.
                if (position.x > gameBounds.min.x + radius || !GeometryUtils.IsFacingDirection(predictedNewForward.ToVector2(), Vector2.left))
                    return false;
                // Two points on the edge line, at y -1 and 1, define the line the heading ray is
                // intersected with.
                startPos = new Vector2 (gameBounds.min.x, -1);
                endPos = new Vector2 (gameBounds.min.x, 1);
                break;
            case MoveDirection.Up:
                if (position.y < gameBounds.max.z - radius || !GeometryUtils.IsFacingDirection(predictedNewForward.ToVector2(), Vector2.up))
                    return false;
                startPos = new Vector2 (-1, gameBounds.max.z);
                endPos = new Vector2 (1, gameBounds.max.z);
                break; 
            case MoveDirection.Right:
                if (position.x < gameBounds.max.x - radius || !GeometryUtils.IsFacingDirection(predictedNewForward.ToVector2(), Vector2.right))
                    return false;
                startPos = new Vector2 (gameBounds.max.x, -1);
                endPos = new Vector2 (gameBounds.max.x, 1);
                break;
            case MoveDirection.Down:
                if (position.y > gameBounds.min.z + radius || !GeometryUtils.IsFacingDirection(predictedNewForward.ToVector2(), Vector2.down))
                    return false;
                startPos = new Vector2 (-1, gameBounds.min.z);
                endPos = new Vector2 (1, gameBounds.min.z);
                break;
            default:
                throw new ArgumentOutOfRangeException("direction", direction, null);
        }
            
        var intersectionPoint = GeometryUtils.GetLineIntersectionPoint(
            position, position + predictedNewForward.ToVector2(), // Line on jet's transform
            startPos, endPos);                              // Line along the bound edge
        
        // No intersection point, for example a heading parallel to the edge, leaves the input
        // unchanged.
        if (intersectionPoint == null)
            return false;
        
        var correctedIntersection = intersectionPoint.Value;
        // Pulls the hit point inward by the radius perpendicular to the edge while keeping its
        // coordinate along the edge. For example, a left-edge hit at (-100, 30) with radius 20
        // becomes (-80, 30).
        switch (direction)
        {
            case MoveDirection.Left:
                correctedIntersection.x = gameBounds.min.x + radius;
                break;
            case MoveDirection.Up:
                correctedIntersection.y = gameBounds.max.z - radius;
                break;
            case MoveDirection.Right:
                correctedIntersection.x = gameBounds.max.x - radius;
                break;
            case MoveDirection.Down:
                correctedIntersection.y = gameBounds.min.z + radius;
                break;
            default:
                throw new ArgumentOutOfRangeException("direction", direction, null);
        }
        
        // The new heading points from the jet to the inset point.
        input.MovementAngle = (correctedIntersection - position).normalized.AsVector3().AsShortAngle();
        return true;
    }

    protected override void Move(PlayerInputCommandInput input)
    {
        // Distance is speed × (1 + boosters) × speed modifier × (1 − freeze) × dt. For example, 10
        // × 1.5 × 1 × 0.75 × 0.02 gives 0.225 units, and a freeze of 1 stops the jet.
        transform.position += transform.forward * CalculatedMovementSpeed * (1 + TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.ForwardBoosters)) * TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed) * (1 - TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze)) * Time.fixedDeltaTime;
    }
}
