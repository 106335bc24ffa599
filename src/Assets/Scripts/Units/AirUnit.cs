/*
 * Abstract base for air units that adds no state of its own: serialization and deserialization
 * defer entirely to BaseUnit, and the dirty result is whatever the base reports.
 */
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Assets.Scripts.Units
{
    [Skip, JsonObject(MemberSerialization.OptIn)]
    public abstract class AirUnit : BaseUnit
    {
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
}
