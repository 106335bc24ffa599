/*
 * Runs the OnEnter and OnExit callbacks of every trigger data whose StateName matches the state
 * that the animator's enter or exit behaviours report. The constructor subscribes to every such
 * behaviour the animator has at that moment. Dispose unsubscribes from those same arrays, and
 * until it is called the behaviours keep calling this controller.
 */
using System;
using System.Linq;
using Assets.Scripts.AnimatorScripts;
using UnityEngine;

namespace Assets.Scripts.Utils.Animation.StateMachineTriggers
{
    /// <summary>
    /// Listens to the animator's enter and exit state behaviours, whose event names are the state
    /// names, and calls the triggers of the state entered or left until disposed.
    /// </summary>
    public class AnimatorTriggersController : IDisposable
    {
        private readonly AnimatorStateTriggerData[] _triggers;
        private readonly OnEnterStateMachineBehaviour[] _enterBehaviours;
        private readonly OnExitStateMachineBehaviour[] _exitBehaviours;

        public AnimatorTriggersController(Animator animator, AnimatorStateTriggerData[] triggers)
        {
            // The array is kept as given, not copied.
            _triggers = triggers;
            _enterBehaviours = animator.GetBehaviours<OnEnterStateMachineBehaviour>();
            _exitBehaviours = animator.GetBehaviours<OnExitStateMachineBehaviour>();

            foreach (var behaviour in _enterBehaviours)
            {
                behaviour.OnStateEnterAction += OnStateEnter;
            }
            foreach (var behaviour in _exitBehaviours)
            {
                behaviour.OnStateExitAction += OnStateExit;
            }
        }

        private void OnStateEnter(string stateName)
        {
            // Every matching entry runs, in array order, so two entries for one state both fire; a
            // null callback is skipped, not called.
            foreach (var trigger in _triggers.Where(trigger => trigger.StateName == stateName && trigger.OnEnter != null))
            {
                trigger.OnEnter();
            }
        }

        private void OnStateExit(string stateName)
        {
            foreach (var trigger in _triggers.Where(trigger => trigger.StateName == stateName && trigger.OnExit != null))
            {
                trigger.OnExit();
            }
        }

        public void Dispose()
        {
            foreach (var behaviour in _enterBehaviours)
            {
                behaviour.OnStateEnterAction -= OnStateEnter;
            }
            foreach (var behaviour in _exitBehaviours)
            {
                behaviour.OnStateExitAction -= OnStateExit;
            }
        }
    }
}
