using System.Collections.Generic;

namespace EvviVan
{
    /* IAnalyticsStore
     - Description
     Generic interface to allow to send analytic data to any analytic library.
    */
    public interface IAnalyticsStore
    {
        /// <summary>
        /// Shortcut for a single parameter. The dictionary overload sends several parameters with
        /// one event.
        /// </summary>
        void RecordEvent(string eventName, string parameterName, string parameterValue);
        void RecordEvent(string eventName, Dictionary<string, string> parameters);
    }
}
