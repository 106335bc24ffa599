/*
 * Humanoid unit that turns to face the auto-aim direction and places its camera target ahead along
 * movement input, adding its facing direction while firing.
 */
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn), Skip]
public class Soldier : BaseHumanoidUnit 
{
    [SerializeField, JsonProperty]
    private float _movementCameraForwardingStrength = .5f;
    
    protected override bool ShouldFaceAutoAimDirection { get { return true; } }
    
    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        if (input.IsFire1)
        {
            // While firing, the facing direction dominates and the movement input adds only the
            // forwarding-strength share, 0.5 by default.
            return transform.position + (transform.forward + input.MovementDirection * _movementCameraForwardingStrength) * CameraFollowDistanceMultiplier + OriginalCameraFollowDelta;
        }
        // When not firing, the lead follows the movement input alone, with no facing term.
        return transform.position + input.MovementDirection * CameraFollowDistanceMultiplier + OriginalCameraFollowDelta;
    }
}
