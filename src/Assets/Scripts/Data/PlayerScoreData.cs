using Assets.Scripts.Units;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// One line of a round's results: the unit a player mostly played, the score and the name.
    /// </summary>
    public struct PlayerScoreData
    {
        public UnitType UnitType;

        public uint Score;

        public string Name;

        public PlayerScoreData(UnitType unitType, uint score, string name)
        {
            UnitType = unitType;
            Score = score;
            Name = name;
        }

        /// <summary>
        /// A default line (no player behind it) has no name.
        /// </summary>
        public bool IsNull
        {
            get { return Name == null; }
        }
    }
}
