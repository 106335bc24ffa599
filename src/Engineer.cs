/*
 * Humanoid unit that always faces its auto-aim direction and moves the camera view point according
 * to input; its serialization defers to the base.
 */
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[Skip, JsonObject(MemberSerialization.OptIn)]
public class Engineer : BaseHumanoidUnit
{
    [JsonProperty, SerializeField]
    private float _movementCameraForwardingStrength = 0.5f;

    protected override bool ShouldFaceAutoAimDirection { get { return true; } }

    /// <summary>
    /// While firing, the view sits ahead along the unit's facing, nudged by movement at the
    /// forwarding strength; otherwise it follows the movement direction only. For example, forward
    /// (0,0,1), movement (1,0,0), strength 0.5 and multiplier 4 give an offset of (2,0,4) before
    /// the camera delta.
    /// </summary>
    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        return input.IsFire1
            ? transform.position + 
                ((transform.forward +
                 (input.MovementDirection * _movementCameraForwardingStrength))
                 * CameraFollowDistanceMultiplier)
                + OriginalCameraFollowDelta
            : transform.position + (input.MovementDirection * CameraFollowDistanceMultiplier) + OriginalCameraFollowDelta;
    }

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        var dirty = false;
        var retVal = base.OnSerialize(writer, forceAll);

        return dirty | retVal;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);

    }
}
