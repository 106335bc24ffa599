using System;
using System.Linq;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// A value for each value of an enum, kept in an array indexed by the enum's numeric value.
    /// </summary>
    public class EnumDictionary<TEnum, TValue> where TEnum : struct, Enum
    {
        private readonly TValue[] _values;

        public EnumDictionary()
        {
            var keys = Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Select(key => Convert.ToInt32(key)).ToArray();
            _values = new TValue[keys.Length == 0 ? 0 : keys.Max() + 1];
        }

        /// <summary>
        /// The value of the enum value with this number; a number no enum value has reads as the default value
        /// and cannot be written.
        /// </summary>
        public TValue this[int key]
        {
            get { return key >= 0 && key < _values.Length ? _values[key] : default(TValue); }
            set
            {
                if (key < 0 || key >= _values.Length)
                {
                    throw new ArgumentOutOfRangeException("key", key, typeof(TEnum).Name + " has no value with this number");
                }
                _values[key] = value;
            }
        }
    }
}
