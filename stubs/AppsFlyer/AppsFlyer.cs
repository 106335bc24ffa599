// Stand-in for the AppsFlyer attribution SDK, written from this project's callers: an analytics
// service, so tracked events go nowhere.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }
}
