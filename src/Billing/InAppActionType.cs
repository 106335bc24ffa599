namespace Billing
{
    /// <summary>
    /// The steps of a real-money purchase that analytics reports.
    /// </summary>
    public enum InAppActionType
    {
        Open,
        Approve,
        Cancel,
        Fail
    }
}
