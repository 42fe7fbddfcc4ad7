/*
 * Uniformly scales and repositions this model so a bounds box, measured by its BoxCollider size
 * times its localScale, matches goalSize on the chosen axes. CalculateGoals derives one scale
 * factor and a local offset. UpdateSize writes them to the model's localPosition and localScale.
 * LateUpdate recomputes the goals every frame but applies them only when the box placement, the
 * results or the axis flags change. Disabling resets the model to zero position and unit scale,
 * and it also runs in the editor unless executeInEditMode is off.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ModelResizer : MonoBehaviour {
    /// <summary>
    /// Fit keeps the box inside goalSize, Fill makes it cover goalSize, and Average matches the
    /// summed sizes of the fitted axes.
    /// </summary>
    public enum ResizeMode {
        ScaleToFit,
        ScaleToFill,
        Average,
    }

    public bool       executeInEditMode = true;
    public ResizeMode resizeMode        = ResizeMode.Average;
    [Space(15f, order = 0)][Header("Bounds Settings")]
    public GameObject boundsBox;

    public bool       fitToXAxis        = true;
    public bool       fitToYAxis        = true;
    public bool       fitToZAxis        = true;
    [Space(15f, order = 0)][Header("Goal Size Axes")]
    public Vector3    goalSize;

    // private components
    private Transform    _modelTransform;
    private Transform    _modelParentTransform;
    private Transform    _boundsTransform;
    private BoxCollider  _boundsCollider;

    // private working data
    private Matrix4x4    _boundsMatrix     = Matrix4x4.identity;
    private Vector3      _modelOffset      = Vector3.zero;
    private Vector3      _modelScale       = Vector3.one;
    
    private GameObject   _prevBoundsBox;
    private Matrix4x4    _prevBoundsMatrix;
    private bool         _prevFitToXAxis   = false;
    private bool         _prevFitToYAxis   = false;
    private bool         _prevFitToZAxis   = false;
    private Vector3      _prevModelOffset;
    private Vector3      _prevModelScale;

    void OnEnable() {
        _modelTransform       = GetComponent<Transform>(); // not our parent
        _modelParentTransform = _modelTransform.parent;
        // The cached collider and transform must exist before CalculateGoals reads them.
        ResetComponents();
        CalculateGoals();
        UpdateSize();
    }

    void OnDisable() {
        // ResetSize goes through UpdateSize, so it only restores the transform while a box is set
        // and the edit-mode guard passes.
        ResetSize();
        _prevBoundsBox    = null;
        _prevBoundsMatrix = Matrix4x4.identity;
        _prevFitToXAxis   = false;
        _prevFitToYAxis   = false;
        _prevFitToZAxis   = false;
    }

    private void ResetComponents() {
        if (boundsBox != null) {
            _boundsTransform = boundsBox.GetComponent<Transform  >();
            _boundsCollider  = boundsBox.GetComponent<BoxCollider>();
            if (_boundsCollider == null) {
                // Adds a BoxCollider when the box has none, because its size and center are what
                // get measured.
                _boundsCollider = boundsBox.AddComponent<BoxCollider>();
            }
        }
    }
    
    void LateUpdate () {
        // Does nothing without a box, and nothing in the editor while executeInEditMode is off.
        if (boundsBox == null || (!Application.isPlaying && !executeInEditMode)) {
            return;
        }
        if (boundsBox != _prevBoundsBox) {
            ResetComponents();
        }
        CalculateGoals();

        // _boundsMatrix tracks the box's placement and collider, so moving or resizing the box
        // also triggers an update.
        if (_prevBoundsMatrix != _boundsMatrix
         || _prevModelOffset  != _modelOffset
         || _prevModelScale   != _modelScale
         || _prevFitToXAxis   != fitToXAxis
         || _prevFitToYAxis   != fitToYAxis
         || _prevFitToZAxis   != fitToZAxis
        ) {
            UpdateSize();
            _prevBoundsBox    = boundsBox;
            _prevBoundsMatrix = _boundsMatrix;
            _prevFitToXAxis   = fitToXAxis;
            _prevFitToYAxis   = fitToYAxis;
            _prevFitToZAxis   = fitToZAxis;
            _prevModelOffset  = _modelOffset;
            _prevModelScale   = _modelScale;
        }
    }

    private void CalculateGoals() {
        // These defaults are what an early return leaves in place: no offset and unit scale.
        _modelOffset = Vector3.zero;
        _modelScale  = Vector3.one;

        if (boundsBox == null || (!Application.isPlaying && !executeInEditMode)) {
            return;
        }

        //--calculate the goal scale
        float scale = 1f;
        // With no axis selected, scale stays 1 and every offset component below is zeroed.
        if (fitToXAxis || fitToYAxis || fitToZAxis) {
            switch (resizeMode) {
            case ResizeMode.ScaleToFit:
                // Takes the smallest per-axis ratio. With goalSize (1,1,1) and a box measuring
                // (2,4,1), the ratios are 0.5, 0.25 and 1, so Fit picks 0.25.
                scale = float.PositiveInfinity;
                scale = fitToXAxis ? Mathf.Min(scale, goalSize.x / (_boundsTransform.localScale.x * _boundsCollider.size.x)) : scale;
                scale = fitToYAxis ? Mathf.Min(scale, goalSize.y / (_boundsTransform.localScale.y * _boundsCollider.size.y)) : scale;
                scale = fitToZAxis ? Mathf.Min(scale, goalSize.z / (_boundsTransform.localScale.z * _boundsCollider.size.z)) : scale;
                break;
            case ResizeMode.ScaleToFill:
                // Takes the largest ratio; for the same box, Fill picks 1.
                scale = 0f;
                scale = fitToXAxis ? Mathf.Max(scale, goalSize.x / (_boundsTransform.localScale.x * _boundsCollider.size.x)) : scale;
                scale = fitToYAxis ? Mathf.Max(scale, goalSize.y / (_boundsTransform.localScale.y * _boundsCollider.size.y)) : scale;
                scale = fitToZAxis ? Mathf.Max(scale, goalSize.z / (_boundsTransform.localScale.z * _boundsCollider.size.z)) : scale;
                break;
            case ResizeMode.Average:
                float totalDesired = 0f;
                float totalActual  = 0f;
                
                totalDesired += fitToXAxis ? goalSize.x : 0f;
                totalDesired += fitToYAxis ? goalSize.y : 0f;
                totalDesired += fitToZAxis ? goalSize.z : 0f;

                totalActual  += fitToXAxis ? _boundsTransform.localScale.x * _boundsCollider.size.x : 0f;
                totalActual  += fitToYAxis ? _boundsTransform.localScale.y * _boundsCollider.size.y : 0f;
                totalActual  += fitToZAxis ? _boundsTransform.localScale.z * _boundsCollider.size.z : 0f;

                // For the same box, the sums give 3 / 7, about 0.43.
                scale = totalDesired / totalActual;
                break;
            }
        }

        //--calculate bounds transform matrix
        _boundsMatrix = Matrix4x4.TRS(_boundsCollider.center, Quaternion.identity, _boundsCollider.size).inverse * _boundsTransform.worldToLocalMatrix;
       
        //--calculate model scale
        _modelScale = Vector3.one * scale;

        //-- bounds center in the box's own space; TransformPoint applies the box's scale
        Vector3 localSpaceCenter = _boundsCollider.center;
        //-- convert local offset to world point 'center'
        Vector3 worldSpaceCenter = _boundsTransform.TransformPoint(localSpaceCenter);

        //-- determine world offset of the model due to scale
        Vector3 modelSpaceCenter =  _modelTransform.InverseTransformPoint(worldSpaceCenter);
        // Rotates the model-local center into the parent's orientation, matching how localPosition
        // is applied.
        modelSpaceCenter = _modelTransform.localRotation * modelSpaceCenter;
        // For a model at unit scale with no rotation and the center at model-local (0,1,0), scale
        // 0.5 gives offset (0,-0.5,0). This places that point on the parent's origin.
        _modelOffset = -scale * modelSpaceCenter;
        // Axes that are not fitted keep the model at the parent's origin on that axis.
        _modelOffset.x = fitToXAxis ? _modelOffset.x : 0f;
        _modelOffset.y = fitToYAxis ? _modelOffset.y : 0f;
        _modelOffset.z = fitToZAxis ? _modelOffset.z : 0f;
    }

    private void UpdateSize() {
        if (boundsBox == null || (!Application.isPlaying && !executeInEditMode)) {
            return;
        }
        // The scale is uniform on all three axes even when only some axes are fitted.
        _modelTransform.localPosition = _modelOffset;
        _modelTransform.localScale    = _modelScale;
    }

    private void ResetSize() {
        // Zero offset and unit scale put the model back at the parent's origin at its natural
        // size.
        _modelOffset = Vector3.zero;
        _modelScale  = Vector3.one;
        UpdateSize();
    }

    public void SetBoundsBox(GameObject newBoundsBox) {
        // Only stores the box; the next LateUpdate sees the change, caches the box again and
        // resizes the model.
        boundsBox = newBoundsBox;
    }
}
