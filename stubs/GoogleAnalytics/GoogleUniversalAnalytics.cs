// Stand-in for the Google Universal Analytics plug-in: plain, records and prints each event hit; no network.
using System.Collections.Generic;
using UnityEngine;

public class GoogleUniversalAnalytics
{
    public class EventHit
    {
        public string category, action, label;
        public int value;
    }

    private static GoogleUniversalAnalytics s_Instance;
    public static GoogleUniversalAnalytics Instance { get { return s_Instance ?? (s_Instance = new GoogleUniversalAnalytics()); } }

    public readonly List<EventHit> hits = new List<EventHit>();

    public void sendEventHit(string category, string action, string label, int value)
    {
        hits.Add(new EventHit { category = category, action = action, label = label, value = value });
        Debug.Log("[Analytics] event " + category + " " + action + " " + label + " " + value);
    }
}
