/*
 * Defines a unit whose camera view area is simply its own world position, with no forward lead or
 * input-driven offset.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Units.Army
{
    [JsonObject(MemberSerialization.OptIn), Skip]
    public class Mech : BaseUnit 
    {
        protected override Vector3 GetViewArea(PlayerInputCommandInput input)
        {
            return transform.position;
        }
    }
}
