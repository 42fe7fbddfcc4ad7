/*
 * Feeds a box-shaped clip volume to the materials of this object's MeshRenderers and UI Graphics,
 * but only those that expose a _Clip_X property. ResetComponents caches the box's transform and
 * BoxCollider and gathers the targets. CalculateGoal builds _clipMatrix, which maps world space
 * into the box's unit space. UpdateClipAxes writes the per-axis floats and shader keywords, and
 * UpdateClipMatrix writes the matrix. LateUpdate rebuilds the matrix each frame but writes to
 * materials only when the matrix or an axis flag differs from the cached values. Disabling turns
 * the flags and keywords off again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ModelClipper : MonoBehaviour {
    public bool clipChildrenRecursively = true;
    public bool executeInEditMode       = true;
    [Space(15f, order = 0)][Header("Clipping Settings")]
    public GameObject clipBox;

    [Space(15f, order = 0)][Header("Clipping Axes")]
    public bool clipXAxis               = true;
    public bool clipYAxis               = true;
    public bool clipZAxis               = true;

    // Private Components
    private Transform       _modelTransform;
    /// <summary>
    /// The renderer and graphic lists are built only on enable and when clipBox changes, so
    /// renderers added later are not updated until then.
    /// </summary>
    private MeshRenderer[]  _modelRenderers;
    private UnityEngine.UI.Graphic[]    _modelGraphics;

    /// <summary>
    /// Both are read by CalculateGoal, so they must be cached before it runs.
    /// </summary>
    private Transform       _clipTransform;
    private BoxCollider     _clipCollider;

    // Private Working Data
    private Matrix4x4       _clipMatrix;

    /// <summary>
    /// These are the values last written to materials; LateUpdate compares against them to skip
    /// frames where nothing changed.
    /// </summary>
    private GameObject      _prevClipBox;
    private Matrix4x4       _prevClipMatrix;
    private bool            _prevClipXAxis  = false;
    private bool            _prevClipYAxis  = false;
    private bool            _prevClipZAxis  = false;

    void OnEnable() {
        _modelTransform = GetComponent<Transform>(); // don't get this from parent!
        // ResetComponents must come before CalculateGoal, which reads the cached collider and
        // transform.
        ResetComponents();
        CalculateGoal();
        UpdateClipAxes(_modelTransform);
        UpdateClipMatrix(_modelTransform);
    }

    void OnDisable() {
        // Materials keep their clip settings unless cleared here.
        RemoveClip(_modelTransform);
        _prevClipBox    = null;
        // With the cache cleared, the first LateUpdate after re-enabling compares a real matrix
        // against zero and writes again.
        _prevClipMatrix = Matrix4x4.zero;
        _prevClipXAxis  = false;
        _prevClipYAxis  = false;
        _prevClipZAxis  = false;
    }

    private void ResetComponents() {
        if (clipBox != null) {
            _clipTransform = clipBox.GetComponent<Transform>();
            _clipCollider  = clipBox.GetComponent<BoxCollider>();
            if (_clipCollider == null) {
                // Adds a BoxCollider when the box has none, because the collider's center and size
                // define the clip extents.
                _clipCollider = clipBox.AddComponent<BoxCollider>();
            }
        }
        if (clipChildrenRecursively) {
            _modelRenderers = _modelTransform.GetComponentsInChildren<MeshRenderer>();
            _modelGraphics  = _modelTransform.GetComponentsInChildren<UnityEngine.UI.Graphic>();
        } else {
            // GetComponent returns null when this object lacks the component; the update loops
            // skip such null entries.
            _modelRenderers = new MeshRenderer[] { _modelTransform.GetComponent<MeshRenderer>() };
            _modelGraphics  = new UnityEngine.UI.Graphic[] { _modelTransform.GetComponent<UnityEngine.UI.Graphic>() };
        }
    }

    void LateUpdate() {
        // Does nothing without a box, and nothing in the editor while executeInEditMode is off.
        if (clipBox == null || (!Application.isPlaying && !executeInEditMode)) {
            return;
        }
        if (clipBox != _prevClipBox) {
            // A new box needs its transform and collider cached again before the matrix is built.
            ResetComponents();
        }
        CalculateGoal();

        // Any change to the matrix or to an axis flag rewrites both the axis settings and the
        // matrix.
        if (_prevClipMatrix != _clipMatrix
         || _prevClipXAxis  != clipXAxis
         || _prevClipYAxis  != clipYAxis
         || _prevClipZAxis  != clipZAxis
        ) {
            UpdateClipAxes(_modelTransform);
            UpdateClipMatrix(_modelTransform);
            _prevClipBox    = clipBox;
            _prevClipMatrix = _clipMatrix;
            _prevClipXAxis  = clipXAxis;
            _prevClipYAxis  = clipYAxis;
            _prevClipZAxis  = clipZAxis;
        }
    }

    private void CalculateGoal() {
        // Starts from zero so the matrix is zero whenever the guard below returns early.
        _clipMatrix = Matrix4x4.zero;
        if (clipBox == null || (!Application.isPlaying && !executeInEditMode)) {
            return;
        }
        
        // Maps world space into the box's local space and then into collider units. For an
        // unscaled box at the origin with collider center zero and size (2,4,2), world point
        // (1,0,0) becomes (0.5,0,0), so the box faces sit at ±0.5.
        _clipMatrix = Matrix4x4.TRS(_clipCollider.center, Quaternion.identity, _clipCollider.size).inverse * _clipTransform.worldToLocalMatrix;
    }

    private void UpdateClipAxes(Transform trans) {
        if (clipBox == null || (!Application.isPlaying && !executeInEditMode)) {
            return;
        }

        for (int i = 0; i < _modelRenderers.Length; i++) {
            if (_modelRenderers[i] == null) {
                continue;
            }
            Material[] materials = new Material[] { };
            // In play mode, Renderer.materials gives per-renderer copies. In the editor,
            // sharedMaterials is changed directly, which affects every renderer using that
            // material.
            if (Application.isPlaying) {
                materials = _modelRenderers[i].materials;
            } else {
                materials = _modelRenderers[i].sharedMaterials;
            }
            foreach (Material material in materials) {
                // A _Clip_X property marks a material as supporting clipping; materials without it
                // are left alone.
                if (material.HasProperty("_Clip_X")) {
                    // The float and the keyword are always set together, so both stay in step for
                    // each axis.
                    if (clipXAxis) {
                        material.SetFloat("_Clip_X", 1f);
                        material.EnableKeyword("_CLIP_X_ON");
                    } else {
                        material.SetFloat("_Clip_X", 0f);
                        material.DisableKeyword("_CLIP_X_ON");
                    }

                    if (clipYAxis) {
                        material.SetFloat("_Clip_Y", 1f);
                        material.EnableKeyword("_CLIP_Y_ON");
                    } else {
                        material.SetFloat("_Clip_Y", 0f);
                        material.DisableKeyword("_CLIP_Y_ON");
                    }
                    if (clipZAxis) {
                        material.SetFloat("_Clip_Z", 1f);
                        material.EnableKeyword("_CLIP_Z_ON");
                    } else {
                        material.SetFloat("_Clip_Z", 0f);
                        material.DisableKeyword("_CLIP_Z_ON");
                    }
                }
            }
        }
        // UI graphics get the same per-axis settings through their single material.
        for (int i = 0; i < _modelGraphics.Length; i++) {
            if (_modelGraphics[i] == null) {
                continue;
            }
            Material material = _modelGraphics[i].material;
            if (material.HasProperty("_Clip_X")) {
                if (clipXAxis) {
                    material.SetFloat("_Clip_X", 1f);
                    material.EnableKeyword("_CLIP_X_ON");
                } else {
                    material.SetFloat("_Clip_X", 0f);
                    material.DisableKeyword("_CLIP_X_ON");
                }

                if (clipYAxis) {
                    material.SetFloat("_Clip_Y", 1f);
                    material.EnableKeyword("_CLIP_Y_ON");
                } else {
                    material.SetFloat("_Clip_Y", 0f);
                    material.DisableKeyword("_CLIP_Y_ON");
                }
                if (clipZAxis) {
                    material.SetFloat("_Clip_Z", 1f);
                    material.EnableKeyword("_CLIP_Z_ON");
                } else {
                    material.SetFloat("_Clip_Z", 0f);
                    material.DisableKeyword("_CLIP_Z_ON");
                }
            }
        }
    }

    private void UpdateClipMatrix(Transform trans) {
        if (clipBox == null || (!Application.isPlaying && !executeInEditMode)) {
            return;
        }

        for (int i = 0; i < _modelRenderers.Length; i++) {
            if (_modelRenderers[i] == null) {
                continue;
            }
            Material[] materials = new Material[] { };
            if (Application.isPlaying) {
                materials = _modelRenderers[i].materials;
            } else {
                materials = _modelRenderers[i].sharedMaterials;
            }
            foreach (Material material in materials) {
                if (material.HasProperty("_Clip_X")) {
                    // Only materials that carry the _Clip_X marker receive the matrix.
                    material.SetMatrix("_clipMatrix", _clipMatrix);
                }
            }
        }
        for (int i = 0; i < _modelGraphics.Length; i++) {
            if (_modelGraphics[i] == null) {
                continue;
            }
                Material material = _modelGraphics[i].material;
                if (material.HasProperty("_Clip_X")) {
                    material.SetMatrix("_clipMatrix", _clipMatrix);
                }
        }
    }

    /// <summary>
    /// Unlike the update methods, this has no clipBox or edit-mode guard, so disabling always
    /// clears the flags on the gathered materials.
    /// </summary>
    private void RemoveClip(Transform trans) {

        for (int i = 0; i < _modelRenderers.Length; i++) {
            if (_modelRenderers[i] == null) {
                continue;
            }
            Material[] materials = new Material[] { };
            if (Application.isPlaying) {
                materials = _modelRenderers[i].materials;
            } else {
                materials = _modelRenderers[i].sharedMaterials;
            }
            foreach (Material material in materials) {
                if (material.HasProperty("_Clip_X")) {
                    material.SetFloat("_Clip_X", 0f);
                    material.DisableKeyword("_CLIP_X_ON");
                    material.SetFloat("_Clip_Y", 0f);
                    material.DisableKeyword("_CLIP_Y_ON");
                    material.SetFloat("_Clip_Z", 0f);
                    material.DisableKeyword("_CLIP_Z_ON");
                }
            }
        }
        for (int i = 0; i < _modelGraphics.Length; i++) {
            if (_modelGraphics[i] == null) {
                continue;
            }
            Material material = _modelGraphics[i].material;
            if (material.HasProperty("_Clip_X")) {
                material.SetFloat("_Clip_X", 0f);
                material.DisableKeyword("_CLIP_X_ON");
                material.SetFloat("_Clip_Y", 0f);
                material.DisableKeyword("_CLIP_Y_ON");
                material.SetFloat("_Clip_Z", 0f);
                material.DisableKeyword("_CLIP_Z_ON");
            }
        }
    }

    public void SetClipBox(GameObject newClipBox) {
        // Only stores the box; the next LateUpdate sees that it differs from _prevClipBox, caches
        // it again and rewrites the materials.
        clipBox = newClipBox;
    }
}
