/*
 * Packs the shared blackboard values into one input message on every tick and passes it to the
 * unit as bot input, so the task runs forever. The same message object is reused on every tick.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class InputAction : UnitAction<BaseUnit>
{
    public SharedBoolArray IsFiring;
    public SharedVector2 MovementDirection;
    public SharedShort Rotation;
    public SharedVector2 Target;

    private readonly PlayerInputCommandInput _msg = new PlayerInputCommandInput();

    public override TaskStatus OnUpdate()
    {
        _msg.MovementAngle = MovementDirection.Value.AsShortAngle();
        _msg.Rotation = Rotation.Value;
        // No extra commands are sent. The three fire flags come from the first three IsFiring
        // entries, so that array needs at least three elements.
        _msg.Commands = 0;
        _msg.IsFire1 = IsFiring.Value[0];
        _msg.IsFire2 = IsFiring.Value[1];
        _msg.IsFire3 = IsFiring.Value[2];
        _msg.Target = Target.Value;
        // Any non-zero target counts as a tap.
        _msg.DidTap = _msg.Target != Vector2Util.Zero;
        _unit.HandleInput(_msg, true);
        return TaskStatus.Running;
    }
}
