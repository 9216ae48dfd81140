using UnityEngine;

namespace Lib
{
    /// <summary>
    /// Analytics is a service: an event is only written to the log.
    /// </summary>
    public static class AnalyticsHelper
    {
        public static void Send(string eventName)
        {
            Debug.Log("analytics: " + eventName);
        }
    }
}
