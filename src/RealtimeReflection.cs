/*
 * Moves this reflection probe to the camera's position mirrored through the reflection plane and
 * re-renders it every other frame. This imitates a planar reflection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RealtimeReflection : MonoBehaviour {
    public  Transform       reflectionPlaneTransform;

    private ReflectionProbe probe;
    private Transform       probeTransform;
    private Transform       cameraTransform;
    public  bool            updateReflection = true;

    void Awake() {
        probe           = GetComponent<ReflectionProbe>();
        probeTransform  = GetComponent<Transform>();
        cameraTransform = Camera.main != null ? Camera.main.transform : null;

        // The loop starts only if all four references resolve at Awake. A missing main camera
        // means no updates.
        if (probe != null && probeTransform != null && cameraTransform != null && reflectionPlaneTransform != null) {
            StartCoroutine(UpdateProbeCoroutine());
        }
    }
    
    void UpdateProbe() {
        // update the probeTransform's position
        Vector3 reflectionPlaneRelative = reflectionPlaneTransform.worldToLocalMatrix.MultiplyPoint3x4(cameraTransform.position);
        // Negating the plane-space height mirrors the point; a camera 2 units above the plane puts
        // the probe 2 units below.
        reflectionPlaneRelative.y *= -1;
        Vector3 probeWorldPosition = reflectionPlaneTransform.localToWorldMatrix.MultiplyPoint3x4(reflectionPlaneRelative);
        probeTransform.position = probeWorldPosition;
        probe.RenderProbe();
    }

    IEnumerator UpdateProbeCoroutine() {
        // Once updateReflection becomes false the coroutine ends, and setting it true again does
        // not restart it.
        while (updateReflection) {
            UpdateProbe();
            yield return null;
            // The two yields make it render on every second frame.
            yield return null;
        }
    }
}
