using System.Collections.Generic;

namespace Assets.Scripts.AI.Prediction
{
    /// <summary>
    /// Keeps, per unit, what the bots need to predict where it goes: a path seeker and a
    /// speedometer, added to the unit the first time it is asked about.
    /// </summary>
    public class PredictionManager : MonoSingleton<PredictionManager>
    {
        private readonly Dictionary<BaseUnit, PredictionPack> _packs = new Dictionary<BaseUnit, PredictionPack>();

        /// <summary>
        /// The unit's prediction pack, or null for no unit.
        /// </summary>
        public PredictionPack GetPredictionPack(BaseUnit unit)
        {
            if (unit == null)
            {
                return null;
            }

            PredictionPack pack;
            if (!_packs.TryGetValue(unit, out pack))
            {
                pack = new PredictionPack(unit.gameObject.AddComponent<PredictionSeeker>(), unit.gameObject.AddComponent<Speedometer>());
                _packs[unit] = pack;
            }
            return pack;
        }
    }
}
