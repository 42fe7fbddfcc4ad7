/*
 * Shows or hides an object's content according to the tracking state of the TrackableBehaviour on
 * the same GameObject. Start looks that behaviour up and registers this handler with it. Each
 * status change then goes through OnTrackableStateChanged: DETECTED or TRACKED enables every
 * Renderer, Collider and WireframeBehaviour under the object, and any other status disables them.
 * Only the components' enabled flags change, so the GameObjects themselves stay active throughout.
 */
using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// A custom handler that implements the ITrackableEventHandler interface.
    /// </summary>
    public class WireframeTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        #region PRIVATE_MEMBER_VARIABLES

        /// <summary>
        /// Assigned once in Start; it stays null if the GameObject has no TrackableBehaviour, and
        /// in that case the handler is never registered.
        /// </summary>
        private TrackableBehaviour mTrackableBehaviour;

        #endregion // PRIVATE_MEMBER_VARIABLES

        #region UNTIY_MONOBEHAVIOUR_METHODS

        private void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            // Unity's implicit bool conversion is false both for a missing component and for a
            // destroyed one, so registration is skipped in either case.
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }

        #endregion // UNTIY_MONOBEHAVIOUR_METHODS

        #region PUBLIC_METHODS

        /// <summary>
        /// Implementation of the ITrackableEventHandler function called when the
        /// tracking state changes.
        /// </summary>
        public void OnTrackableStateChanged(
            TrackableBehaviour.Status previousStatus,
            TrackableBehaviour.Status newStatus)
        {
            // Only these two statuses count as found; every other status value, including any not
            // listed here, falls through to OnTrackingLost.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED)
            {
                OnTrackingFound();
            }
            else
            {
                OnTrackingLost();
            }
        }

        #endregion // PUBLIC_METHODS

        #region PRIVATE_METHODS

        private void OnTrackingFound()
        {
            // Passing true includes components on inactive children. GetComponentsInChildren also
            // returns the object's own components, so the tracked object itself is toggled too.
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframeComponents = GetComponentsInChildren<WireframeBehaviour>(true);

            // Enable rendering:
            foreach (Renderer component in rendererComponents)
            {
                component.enabled = true;
            }

            // Enable colliders:
            foreach (Collider component in colliderComponents)
            {
                component.enabled = true;
            }

            // Enable Wireframe Mesh:
            foreach (WireframeBehaviour behaviour in wireframeComponents)
            {
                behaviour.enabled = true;
            }

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        }

        /// <summary>
        /// Mirror of OnTrackingFound, applying false to the same three component sets so that found
        /// and lost leave the flags in opposite states.
        /// </summary>
        private void OnTrackingLost()
        {
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframeComponents = GetComponentsInChildren<WireframeBehaviour>(true);

            // Disable rendering:
            foreach (Renderer component in rendererComponents)
            {
                component.enabled = false;
            }

            // Disable colliders:
            foreach (Collider component in colliderComponents)
            {
                component.enabled = false;
            }

            // Disable Wireframe Mesh:
            foreach (WireframeBehaviour behaviour in wireframeComponents)
            {
                behaviour.enabled = false;
            }

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        }

        #endregion // PRIVATE_METHODS
    }
}
