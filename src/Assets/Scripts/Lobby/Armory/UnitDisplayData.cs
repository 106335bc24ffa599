namespace Assets.Scripts.Lobby.Armory
{
    using Assets.Scripts.Units;

    using UnityEngine;

    /// <summary>
    /// Holds information needed to properly display a unit and its abilities
    /// </summary>
    [System.Serializable]
    public class UnitDisplayData
    {
        /// <summary>
        /// The unit type.
        /// </summary>
        public UnitType UnitType;

        /// <summary>
        /// The position.
        /// </summary>
        public Vector3 Position = Vector3.zero;

        /// <summary>
        /// The rotation.
        /// </summary>
        public Vector3 Rotation = Vector3.zero;

        /// <summary>
        /// The scale.
        /// </summary>
        public Vector3 Scale = Vector3.one;
    }
}
