namespace Assets.Scripts.Notifications
{
    /// <summary>
    /// The kinds of local notifications; one scheduled notification of each kind at a time.
    /// </summary>
    public enum NotificationEventType
    {
        ArmyChest,
        DailyReminder,
        FreeChest,
        MonsterChest,
        MutationChest
    }
}
