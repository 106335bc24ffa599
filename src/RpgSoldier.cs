/*
 * Dual-stick humanoid unit whose camera target leads along the movement input, and leads further
 * ahead while firing.
 */
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn), Skip]
public class RpgSoldier : BaseHumanoidUnit 
{
    [SerializeField, JsonProperty] 
    private float _movementCameraForwardingStrength = .5f;
    
    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        if (input.IsFire1)
        {
            // While firing, the lead is the facing direction plus the movement input scaled by the
            // forwarding strength (0.5 by default), all times the follow multiplier.
            return transform.position + (transform.forward + input.MovementDirection * _movementCameraForwardingStrength) * CameraFollowDistanceMultiplier + OriginalCameraFollowDelta;
        }
        return transform.position + input.MovementDirection * CameraFollowDistanceMultiplier + OriginalCameraFollowDelta;
    }

    public override void SetControlScheme()
    {
        ControlManager.instance.SetDualSticks();
    }
}
