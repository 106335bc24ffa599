using Types;

namespace Analytics.Events.Objects
{
    /// <summary>
    /// What led to a store visit or a purchase, with the data that names it (a promotional popup's id, a store
    /// item ...), as the analytics events report it.
    /// </summary>
    public class TriggeredByData
    {
        public TriggeredByData(TriggeredByType triggeredByType, string data)
        {
            TriggeredByType = triggeredByType;
            Data = data;
        }

        public TriggeredByType TriggeredByType { get; private set; }

        public string Data { get; private set; }
    }
}
