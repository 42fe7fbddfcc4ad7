/*
 * Opens and closes a UI panel, optionally with a transition that collapses its size and fades its
 * CanvasGroup, while an Animator bool mirrors the state. Init records the open sizes, alpha and
 * scale once, and SetWantedValues turns isOn and animatedSize into target values. EnablePanel
 * either snaps to those targets through SetFinalValues or starts EnableCoroutine, which eases from
 * the current values. Size is driven by localScale when useScale is set, otherwise by the
 * LayoutElement when it takes part in layout, otherwise by sizeDelta. A later EnablePanel call
 * with the opposite state ends a running transition on its next frame.
 */
using EvviVan;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class PanelController : MonoBehaviour 
    {
        /// <summary>
        /// Chooses which axes collapse to zero when the panel is off; None keeps the size, so only
        /// the alpha changes.
        /// </summary>
        public enum AnimatedSize
        {
            Height,
            Width,
            Both,
            None
        }

        [Space(10, order = 0)]
        [Header("Animator Settings", order = 1)]
        public Animator animator;
        public string isOnParameter = "isOn";

        [Space(10, order = 2)]
        [Header("Resizor Settings", order = 3)]
        public LayoutElement           layoutElement;
        public RectTransform           rectTransform;
        public AnimatedSize            animatedSize = AnimatedSize.Height;
        public bool                    useScale = false;

        [Space(10, order = 6)]
        [Header("CanvasGroup Settings", order = 7)]
        public CanvasGroup             canvasGroup;
        public bool                    fadeAlpha = true;

        [Space(10, order = 8)]
        [Header("Shared Settings", order = 9)]
        public Easing.EasingType easingTypeOnEnable = Easing.EasingType.easeOutQuad;
        public Easing.EasingType easingTypeOnDisable = Easing.EasingType.easeOutQuad;
        public float transitionDuration = 0.5f;        
        public bool isOn = true;

        /// <summary>
        /// Open-state values captured by Init; the closed state uses zero on the animated axes
        /// instead.
        /// </summary>
        private float _internalMinWidth;
        private float _internalMinHeight;
        private float _internalPreferredWidth;
        private float _internalPreferredHeight;
        private float _internalAlpha = 1f;
        private Vector3 _internalScale = Vector3.one;

        private bool useLayoutElement       = false;
        /// <summary>
        /// Targets for the current isOn, recomputed by SetWantedValues.
        /// </summary>
        private float _wantedMinWidth;
        private float _wantedMinHeight;
        private float _wantedPreferredWidth;
        private float _wantedPreferredHeight;
        private float _wantedAlpha;
        private Vector3 _wantedScale = Vector3.one;

        private bool _initialized = false;
        private Coroutine _coroutine;

        void OnEnable()
        {
            if(!_initialized)
                Init();

            // Flipping isOn first makes EnablePanel see a change, so each enable puts the panel
            // straight into its serialized state without a transition. For example, isOn true
            // becomes false, then EnablePanel(true, false) sets it back to true and applies the
            // open values.
            isOn = !isOn;
            EnablePanel(!isOn, false);
        }

        void Init()
        {
            _initialized = true;

            if(animator == null)
                animator = GetComponent<Animator>();
            if(layoutElement == null)
                layoutElement = GetComponent<LayoutElement>();
            if(canvasGroup == null)
                canvasGroup = GetComponent<CanvasGroup>();
            if(rectTransform == null)
                rectTransform = GetComponent<RectTransform>();

            // The "on" sizes come from the layout element when it takes part in layout, otherwise
            // from the current sizeDelta that they are written back to; these become the open
            // sizes for good, so Init must run while the panel is at full size.
            useLayoutElement    = layoutElement != null && !layoutElement.ignoreLayout;
            _internalMinWidth   = useLayoutElement ? layoutElement.minWidth : rectTransform.sizeDelta.x;
            _internalMinHeight  = useLayoutElement ? layoutElement.minHeight : rectTransform.sizeDelta.y;
            _internalPreferredWidth = useLayoutElement ? layoutElement.preferredWidth : rectTransform.sizeDelta.x;
            _internalPreferredHeight = useLayoutElement ? layoutElement.preferredHeight : rectTransform.sizeDelta.y;
            _internalAlpha      = 1f;
            _internalScale      = rectTransform.localScale;
            
        }

		public void EnablePanel(bool enable)
        {
            EnablePanel(enable, transitionDuration);
        }

        public void EnablePanel(bool enable, bool playTransition)
        {
            // true uses transitionDuration; false passes 0, which snaps.
            if(playTransition)
                EnablePanel(enable, transitionDuration);
            else
                EnablePanel(enable, 0f);
        }

        public void EnablePanel(bool enable, float overrideDuration)
        {
            if(!_initialized) Init();

            // A call that matches the current state does nothing, so repeated calls neither
            // restart a transition nor reset values.
            if(isOn != enable)
            {
                isOn = enable;
                SetWantedValues();

                if(animator != null) 
                    animator.SetBool(isOnParameter, isOn);

                // An inactive panel, or a duration of 0 or less, snaps straight to the final
                // values. A coroutine already running is not stopped here: it sees that isOn has
                // changed and exits without applying its own final values.
                if(overrideDuration > 0 && gameObject.activeInHierarchy)
                {
                    _coroutine = StartCoroutine(EnableCoroutine(enable, overrideDuration));
                }
                else
                {
                    // Stops any running transition before snapping.
                    if(_coroutine != null)
                    {
                        StopCoroutine(_coroutine);
                        _coroutine = null;
                    }

                    SetFinalValues();
                }
            }   
        }

        IEnumerator EnableCoroutine(bool enable, float duration)
        {
            // When opening, input and layout participation switch on before the first frame, so
            // the panel is usable and takes part in layout while it grows. When closing, they stay
            // on until SetFinalValues runs at the end.
            if(canvasGroup != null && isOn)
            {
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
            }

            if(useLayoutElement && isOn)
            {
                layoutElement.ignoreLayout = false;
            }

            // Start values come from the current state rather than from Init, so a transition
            // reversed halfway continues from where the previous one stopped.
            float startMinWidth         = useLayoutElement ? layoutElement.minWidth : rectTransform.sizeDelta.x;
            float startMinHeight        = useLayoutElement ? layoutElement.minHeight : rectTransform.sizeDelta.y;
            float startPreferredWidth   = useLayoutElement ? layoutElement.preferredWidth : rectTransform.sizeDelta.x;
            float startPreferredHeight  = useLayoutElement ? layoutElement.preferredHeight : rectTransform.sizeDelta.y;
            float startAlpha            = canvasGroup != null ? canvasGroup.alpha : 1;
            Vector3 startScale          = rectTransform.localScale;

            float startTime = Time.time;
            float t    = 0f;

            Vector2 startSize = new Vector2(startPreferredWidth, startPreferredHeight);
            Vector2 wantedSize = new Vector2(_wantedPreferredWidth, _wantedPreferredHeight);

            // The loop ends once duration has passed or once another EnablePanel call has set isOn
            // to the opposite state.
            while(Time.time - startTime < duration && isOn == enable)
            {
                // Easing.Ease receives the elapsed time, 0, 1 and the duration, and its result t
                // weights every lerp below.
                t = Easing.Ease(enable ? easingTypeOnEnable : easingTypeOnDisable, Time.time - startTime, 0.0f, 1.0f, duration);
                
                if(animatedSize != AnimatedSize.None)
                {
                    if(useScale)
                    {
                        // Each value is written only while it still differs from its target.
                        if(_wantedScale != rectTransform.localScale)
                        {
                            rectTransform.localScale  = Vector3.Lerp(startScale, _wantedScale, t);
                        }
                    }
                    else if(useLayoutElement)
                    {
                        if(_wantedMinWidth != layoutElement.minWidth)
                        {
                            layoutElement.minWidth = Mathf.Lerp(startMinWidth, _wantedMinWidth, t);
                        }
                        if(_wantedMinHeight != layoutElement.minHeight)
                        {
                            layoutElement.minHeight = Mathf.Lerp(startMinHeight, _wantedMinHeight, t);
                        }
                        if(_wantedPreferredWidth != layoutElement.preferredWidth)
                        {
                            layoutElement.preferredWidth = Mathf.Lerp(startPreferredWidth, _wantedPreferredWidth, t);
                        }
                        if(_wantedPreferredHeight != layoutElement.preferredHeight)
                        {
                            layoutElement.preferredHeight = Mathf.Lerp(startPreferredHeight, _wantedPreferredHeight, t);
                        }
                    }
                    else if(rectTransform != null && startSize != wantedSize)
                    {
                        // Without a layout element only the preferred sizes are lerped, since in
                        // that mode Init read both min and preferred sizes from sizeDelta.
                        rectTransform.sizeDelta = Vector2.Lerp(startSize, wantedSize, t);
                    }
                }

                if(canvasGroup != null && fadeAlpha && _wantedAlpha != canvasGroup.alpha)
                {
                    canvasGroup.alpha = Mathf.Lerp(startAlpha, _wantedAlpha, t);
                }

                yield return null;
            }

            // Only a transition that still matches isOn applies the exact final values. This
            // replaces the last partial step, switches input off after closing and takes a closed
            // panel out of layout.
            if(isOn == enable) SetFinalValues();
        }

        private void SetWantedValues()
        {
            // An axis keeps its open value when the panel is on or when that axis is not animated,
            // and becomes 0 otherwise. With Height and the panel off, width stays
            // _internalPreferredWidth and height becomes 0; with Both, both become 0.
            _wantedMinWidth             = ((animatedSize == AnimatedSize.None || animatedSize == AnimatedSize.Height) || isOn) ? _internalMinWidth : 0;
            _wantedMinHeight            = ((animatedSize == AnimatedSize.None || animatedSize == AnimatedSize.Width) || isOn) ? _internalMinHeight : 0;
            _wantedPreferredWidth       = ((animatedSize == AnimatedSize.None || animatedSize == AnimatedSize.Height) || isOn) ? _internalPreferredWidth : 0;
            _wantedPreferredHeight      = ((animatedSize == AnimatedSize.None || animatedSize == AnimatedSize.Width) || isOn) ? _internalPreferredHeight : 0;
            // Alpha drops to 0 only when fading is enabled; the scale's z component keeps its open
            // value.
            _wantedAlpha                = (!fadeAlpha || isOn) ? _internalAlpha : 0;
            _wantedScale                = new Vector3( ((animatedSize == AnimatedSize.None || animatedSize == AnimatedSize.Height) || isOn) ? _internalScale.x : 0, ((animatedSize == AnimatedSize.None || animatedSize == AnimatedSize.Width) || isOn) ? _internalScale.y : 0, _internalScale.z);
        }

        private void SetFinalValues()
        {
            // Targets are recomputed here so that settings changed since the last call take
            // effect.
            SetWantedValues();

            if(animatedSize != AnimatedSize.None)
            {
                if(useScale)
                {
                    rectTransform.localScale = _wantedScale;
                }
                else if(useLayoutElement)
                {
                    // ignoreLayout takes a closed panel out of the layout entirely, not just down
                    // to zero size.
                    layoutElement.ignoreLayout      = !isOn;
                    layoutElement.minWidth          = _wantedMinWidth;
                    layoutElement.minHeight         = _wantedMinHeight;
                    layoutElement.preferredWidth    = _wantedPreferredWidth;
                    layoutElement.preferredHeight   = _wantedPreferredHeight;
                }
                else
                {
                    rectTransform.sizeDelta = new Vector2(_wantedPreferredWidth, _wantedPreferredHeight);
                }
            }
            
            // Alpha is set even when fadeAlpha is off, in which case _wantedAlpha is 1; raycasts
            // and interactivity follow isOn.
            if(canvasGroup != null)
            {
                canvasGroup.alpha           = _wantedAlpha;
                canvasGroup.blocksRaycasts  = isOn;
                canvasGroup.interactable    = isOn;
            }
        }
    }
}
