/*
 * Empty subclass binding VF_TargetTracker to the ITargetTracker interface; adds no members.
 */
using EvviVan;

namespace EvviVan
{
    public class TargetTracker : VF_TargetTracker, ITargetTracker
    {

    }
}
