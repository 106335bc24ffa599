/*
 * Shared notification logic for daily bonus chests whose display name comes from the subclass.
 * Resolve picks at most one reminder based on the chest state, then adds a ready notification if
 * an unlock time is pending.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Notifications.Events
{
    public abstract class BaseDailyChestBonusNotificationEvent : BaseNotificationEvent
    {
        /// <summary>
        /// Seconds after CreationTime until the next chest can be earned; zero or less adds
        /// nothing.
        /// </summary>
        private readonly float _chestEarnUnlockIn;
        private readonly DailyChestStateType _dailyChestState;

        protected BaseDailyChestBonusNotificationEvent(DailyChestStateType dailyChestState, float chestEarnUnlockIn)
        {
            _dailyChestState = dailyChestState;
            _chestEarnUnlockIn = chestEarnUnlockIn;
        }

        protected abstract string ChestName { get; }

        public override List<NotificationData> Resolve()
        {
            var result = new List<NotificationData>();
            
            // Available gives a one-minute reminder (Number 1), NeedMorePoints a one-hour reminder
            // (Number 2), and TimerRefresh nothing; any other state only logs a warning.
            switch (_dailyChestState)
            {
                case DailyChestStateType.Available:
                    result.Add(new NotificationData(ForgotToOpenChestRemainderDelay, "Oops!",
                        string.Format("You forgot to open your {0}!",ChestName.ToLower()), EventType, 1));
                    break;
                case DailyChestStateType.NeedMorePoints:
                    result.Add(new NotificationData(UnearnedChestRemainderDelay, ChestName + " waiting!",
                        String.Format("You can still earn a {0}!",ChestName.ToLower()), EventType, 2));
                    break;
                case DailyChestStateType.TimerRefresh:
                    break;
                default:
                    Debug.LogWarningFormat("Invalid _dailyChestState: {0}!", _dailyChestState);
                    break;
            }

            // Runs regardless of the switch. For example, NeedMorePoints with 7200 seconds yields
            // two notifications: one an hour after Resolve runs and one two hours after creation.
            if (_chestEarnUnlockIn > 0)
            {
                result.Add(new NotificationData(CreationTime.AddSeconds(_chestEarnUnlockIn), ChestName + " ready!",
                    "New " +ChestName.ToLower()+ " waiting for you!", EventType, 3));
            }

            return result;
        }
    }
}
