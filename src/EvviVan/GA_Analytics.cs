/*
 * Sends analytics events as event hits through GoogleUniversalAnalytics, logging each one through
 * DebugManager first. Every hit carries -1 as its numeric value. The dictionary overload sends one
 * hit per entry, all under the same event name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvviVan
{
    public abstract class GA_Analytics : MonoBehaviour, IAnalyticsStore
    {
        private string appName;
        private string appVersion;
        private string trackingId;

        void Start()
        {
        }

        public void RecordEvent(string eventName, string parameterName, string parameterValue)
        {
            DebugManager.Log("[GA_Analytics] RecordEvent: " + eventName + " : " + parameterName + " : " + parameterValue);
            GoogleUniversalAnalytics.Instance.sendEventHit(eventName, parameterName, parameterValue, -1);
        }

        public void RecordEvent(string eventName, Dictionary<string, string> parameters)
        {
            // Three entries send three separate hits. An empty dictionary sends nothing.
            foreach (KeyValuePair<string, string> entry in parameters)
                RecordEvent(eventName, entry.Key, entry.Value);
        }
    }
}
