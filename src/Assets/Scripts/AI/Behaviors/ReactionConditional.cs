/*
 * Base for conditions that hold back a success for a per-bot reaction time. A positive result is
 * first recorded in a shared ConditionalCounter, and it turns into Success only once the reaction
 * time has passed since that record. From then on this condition is the counter's current one and
 * succeeds at once on each positive tick. A negative result drops the record and gives up current
 * status. Subclasses pass their raw result to Reaction, and disableReactionDelay skips the whole
 * mechanism.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Utils;

namespace Assets.Scripts.AI.Behaviors
{
    public class ReactionConditional : Conditional
    {
        public SharedBool disableReactionDelay;

        private ConditionalCounter _counter;
        protected BaseUnit _unit;
        
        private float _reactionTime;

        public override void OnAwake()
        {
            base.OnAwake();

            _unit = GetComponent<BaseUnit>();

            if (disableReactionDelay.Value)
            {
                return;
            }

            _counter = GetComponent<ConditionalCounter>();
            // The reaction time comes from the bot parameters for this unit type and its player's
            // arena.
            _reactionTime = AiTools.GetBotParameters(_unit.Type, _unit.PlayerController.ServerController.PlayerArena).Reaction;
        }

        private bool CalculateReaction(bool success)
        {
            if (success)
            {
                if (_counter.IsCurrent(this))
                {
                    return true;
                }

                var value = _counter.Get(this);
                    
                // A value of -1 is treated as no record yet, so this tick starts the wait and
                // fails.
                if (value == -1f)
                {
                    _counter.Add(this);
                    return false;
                }

                // Example: recorded at 10.0 s with a reaction time of 0.3, the condition fails
                // until 10.3 s. It then clears every other record and becomes current.
                if (UnityEngine.Time.time >= _reactionTime + value)
                {
                    _counter.Clear();
                    _counter.SetCurrent(this);
                    return true;
                }
            }
            else
            {
                if (_counter.IsCurrent(this))
                {
                    _counter.SetCurrent(null);

                }

                _counter.Remove(this);
            }

            return false;
        }

        protected TaskStatus Reaction(bool success)
        {
            if (disableReactionDelay.Value)
            {
                return success ? TaskStatus.Success : TaskStatus.Failure;
            }

            return CalculateReaction(success) ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
