using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// A yes/no setting kept in the player prefs under its key; it reads as its default until first set.
    /// </summary>
    public class BooleanPlayerPrefField
    {
        private readonly string _key;
        private readonly bool _defaultValue;

        public BooleanPlayerPrefField(string key, bool defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        public bool Value
        {
            get { return PlayerPrefs.GetInt(_key, _defaultValue ? 1 : 0) != 0; }
            set
            {
                PlayerPrefs.SetInt(_key, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public static implicit operator bool(BooleanPlayerPrefField field)
        {
            return field.Value;
        }
    }
}
