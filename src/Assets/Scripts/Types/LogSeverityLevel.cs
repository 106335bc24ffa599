namespace Assets.Scripts.Types
{
    /// <summary>
    /// Severity of a log sent to SQS. Ordered: messages below the configured minimum are dropped.
    /// </summary>
    public enum LogSeverityLevel
    {
        Debug = 0,
        Warning = 1,
        Error = 2
    }
}
