/*
 * Humanoid unit that only changes one thing from its base: it does not turn to face the auto-aim
 * direction.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Units.Army
{
    [Skip, JsonObject(MemberSerialization.OptIn)]
    public class Medic : BaseHumanoidUnit 
    {
        protected override bool ShouldFaceAutoAimDirection { get { return false; } }
    }
}
