using Assets.Scripts.Abilities;
using Assets.Scripts.Utils;

namespace Utils
{
    /// <summary>
    /// Helpers for the bots' behaviour trees.
    /// </summary>
    public static class BotUtil
    {
        /// <summary>
        /// Bots close in a little nearer than an ability reaches, so a target that steps back
        /// between the check and the shot is still hit.
        /// </summary>
        private const float BOT_RANGE_FACTOR = 0.9f;

        public static float GetBotAbilityRange(BaseAbility ability)
        {
            return ability == null ? 0f : AbilityUtil.GetAbilityRange(ability) * BOT_RANGE_FACTOR;
        }
    }
}
