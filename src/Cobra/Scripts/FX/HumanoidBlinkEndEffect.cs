/*
 * Declares the blink-end effect, which adds nothing to BaseEffect's behaviour.
 */
using Assets.Scripts.FX;

namespace Cobra.Scripts.FX {
    public class HumanoidBlinkEndEffect : BaseEffect {
    }
}
