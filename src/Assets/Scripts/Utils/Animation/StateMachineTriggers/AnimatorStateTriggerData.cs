using System;

namespace Assets.Scripts.Utils.Animation.StateMachineTriggers
{
    /// <summary>
    /// Callbacks for entering and leaving one animator state; either may be null.
    /// </summary>
    public class AnimatorStateTriggerData
    {
        public AnimatorStateTriggerData(string stateName, Action onEnter, Action onExit)
        {
            StateName = stateName;
            OnEnter = onEnter;
            OnExit = onExit;
        }

        public string StateName { get; private set; }

        public Action OnEnter { get; private set; }

        public Action OnExit { get; private set; }
    }
}
