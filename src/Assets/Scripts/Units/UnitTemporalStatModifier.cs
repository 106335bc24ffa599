using Assets.Scripts.Networking.V2.Interfaces;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Assets.Scripts.Units
{
    /// <summary>
    /// Temporal stat modifier.
    /// </summary>
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    [System.Serializable]
    public struct UnitTemporalStatModifier : ICobraNetworkSerializedObject
    {
        /// <summary>
        /// The duration of the modifier
        /// </summary>
        [JsonProperty]
        public float Duration;

        /// <summary>
        /// The type of the modifier
        /// </summary>
        [JsonProperty]
        public TemporalStatModifierType StatModifierType;

        /// <summary>
        /// The modifier's value
        /// </summary>
        [JsonProperty]
        public float Modifier;

        /// <summary>
        /// Equality
        /// </summary>
        /// <param name="other">The object to compare to</param>
        /// <returns>True of equal, otherwise false</returns>
        public bool Equals(UnitTemporalStatModifier other)
        {
            // Exact float comparison: a modifier whose Duration has ticked down by any amount no
            // longer equals its original.
            return Duration.Equals(other.Duration) && StatModifierType == other.StatModifierType && Modifier.Equals(other.Modifier);
        }

        /// <summary>
        /// Write the object onto the network stream
        /// </summary>
        /// <param name="writer">The stream writer to write to</param>
        public void Write(NetworkWriter writer)
        {
            // The wire order is type, modifier, duration, while the fields are declared duration,
            // type, modifier; Read must keep this same order.
            writer.Write((byte)StatModifierType);
            writer.Write(Modifier);
            writer.Write(Duration);
        }

        /// <summary>
        /// Read the object from the network stream
        /// </summary>
        /// <param name="reader">The stream reader to read from</param>
        public void Read(NetworkReader reader)
        {
            // The type travels as a single byte, so the enum must stay within 0..255 for the cast
            // to round-trip.
            StatModifierType = (TemporalStatModifierType)reader.ReadByte();
            Modifier = reader.ReadSingle();
            // Read overwrites every field, so the state of the struct before the call does not
            // matter.
            Duration = reader.ReadSingle();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            // Meant for logs; float formatting follows the current culture.
            return string.Format("Duration: {0}, StatModifierType: {1}, Modifier: {2}", Duration, StatModifierType, Modifier);
        }
    }
}
