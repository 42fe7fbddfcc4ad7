/*
 * Tracker contract built around CollectionInstance groups and TrackableInstance entries. It
 * exposes state flags, separate lists of all, enabled, tracked and centered items, and settable
 * callbacks raised per collection or per trackable. Callers pass it AppData through Initialize,
 * switch it with EnableTracker, and look trackables up either by GameObject or by name.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace EvviVan
{
    public interface ITargetTracker
    {
        bool IsTrackerEnabled { get; }
        bool IsTrackingTarget { get; }
        bool IsTrackableEnabled { get; }
        bool Initialized { get; }

        List<CollectionInstance> AllCollections { get; }
        List<CollectionInstance> EnabledCollections { get; }
        List<TrackableInstance> AllTrackables { get; }
        List<TrackableInstance> EnabledTrackables { get; }
        List<TrackableInstance> TrackedTrackables { get; }
        List<TrackableInstance> CenteredTrackables { get; }

        UnityAction<bool> OnTrackerEnabled { get; set; }
        UnityAction<CollectionInstance> OnCollectionEnabled { get; set; }
        UnityAction<CollectionInstance> OnCollectionDisabled { get; set; }
        UnityAction<TrackableInstance> OnTrackableEnabled { get; set; }
        UnityAction<TrackableInstance> OnTrackableDisabled { get; set; }
        UnityAction<TrackableInstance> OnTrackableCentered { get; set; }
        UnityAction OnTrackerStateChanged { get; set; }

        void Initialize(AppData appData);
        /// <summary>
        /// clearTrackables defaults to true, so a call that passes only the enable flag asks for
        /// clearing; pass false explicitly to ask for the trackables to be kept.
        /// </summary>
        void EnableTracker(bool enable, bool clearTrackables = true);
        TrackableInstance GetTrackableInstance(GameObject trackableGO);
        TrackableInstance GetTrackableInstance(string trackableName);
    }
}
