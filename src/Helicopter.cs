/*
 * Specializes an air unit as a player-steered helicopter. Input adds to the velocity, scaled by
 * speed, freeze and input-lock modifiers, before the base input handling runs. The camera target
 * follows the velocity and leans forward while firing. Non-server clients discard the Rigidbody.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Newtonsoft.Json;
using UnityEngine;

[Beebyte.Obfuscator.Skip, JsonObject(MemberSerialization.OptIn)]
public class Helicopter : AirUnit
{
    protected override bool ShouldFaceAutoAimDirection { get { return true; } }

    [SerializeField]
    [JsonProperty]
    private float _fireCameraForwardingStrength = 0.05f;

    public override void OnStartClient()
    {
        base.OnStartClient();
        if (!isServer)
        {
            // A pure client removes the Rigidbody. A host, which is also the server, keeps it.
            Destroy(GetComponent<Rigidbody>());
        }
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        if (input.IsFire1)
        {
            // Example: forward (0,0,1), movement direction (1,0,0), strength 0.05 and zero
            // velocity give a lean of (0.05,0,1), which is then scaled by the follow multiplier.
            return Model.position + (transform.forward + input.MovementDirection*_fireCameraForwardingStrength + Velocity.AsVector3())*CameraFollowDistanceMultiplier + OriginalCameraFollowDelta;
        }
        return Model.position + Velocity.AsVector3()*CameraFollowDistanceMultiplier + OriginalCameraFollowDelta;
    }

    public override void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
    {
        TryControlGameBoundaries(input, isFirstExecution);

        // Any nonzero MovementInputLock value blocks steering. Boundary control still runs first.
        if (TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.MovementInputLock) == 0)
        {
            var movementDirection = input.MovementDirection;
            // Freeze scales the input down linearly: Freeze 0.5 halves the added velocity and
            // Freeze 1 cancels it.
            var movementVector = movementDirection*CalculatedMovementSpeed*TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed) * (1 - TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze));
            Velocity += movementVector.ToVector2();
        }

        base.HandleInput(input, isFirstExecution);
    }
}
