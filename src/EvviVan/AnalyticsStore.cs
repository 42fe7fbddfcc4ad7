/*
 * Concrete, empty subclass that makes the abstract GA_Analytics usable as a component.
 */
using EvviVan;

namespace EvviVan
{
    public class AnalyticsStore  : GA_Analytics, IAnalyticsStore
    {

    }
}
