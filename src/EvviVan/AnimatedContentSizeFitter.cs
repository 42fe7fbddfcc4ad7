using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EvviVan
{
	[RequireComponent(typeof (RectTransform))]
	public class AnimatedContentSizeFitter : UIBehaviour, ILayoutSelfController, ILayoutController
	{
		[SerializeField] protected FitMode m_HorizontalFit;

		[SerializeField] protected FitMode m_VerticalFit;

		private bool _isAnimating = false;
		private float _lerpSpeed = 5f;

		[NonSerialized]
		private RectTransform m_Rect;

		private DrivenRectTransformTracker m_Tracker;

		protected AnimatedContentSizeFitter()
		{ }

		public FitMode horizontalFit { get { return m_HorizontalFit; } set { if (SetPropertyUtility.SetStruct(ref m_HorizontalFit, value)) SetDirty(); } }
		public FitMode verticalFit { get { return m_VerticalFit; } set { if (SetPropertyUtility.SetStruct(ref m_VerticalFit, value)) SetDirty(); } }

		private RectTransform rectTransform
		{
			get
			{
				if (m_Rect == null)
					m_Rect = GetComponent<RectTransform>();
				return m_Rect;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetDirty();
		}

		protected override void OnDisable()
		{
			m_Tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

	#if UNITY_EDITOR
		protected override void Reset()
		{
			SetDirty();
		}
	#endif

		protected override void OnRectTransformDimensionsChange()
		{
			SetDirty();
		}

		private void Update()
		{
			if (_isAnimating)
			{
				_isAnimating = false;
				SetLayoutHorizontal();
				SetLayoutVertical();
			}
		}

		private void HandleSelfFittingAlongAxis(int axis)
		{
			FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);
			if (fitting == FitMode.Unconstrained)
			{
				// Keep a reference to the tracked transform, but don't control its properties:
				m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None);
				return;
			}

			m_Tracker.Add(this, rectTransform, (axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY));

			// Set size to min or preferred size
			if (fitting == FitMode.MinSize)
			{
				if (Application.isPlaying)
				{
					float currentValue = axis == 0 ? rectTransform.sizeDelta.x : rectTransform.sizeDelta.y;
					float wantedValue = LayoutUtility.GetMinSize(m_Rect, axis);
					if (Mathf.Abs(currentValue - wantedValue) > 0.01f)
					{
						_isAnimating = true;
						rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis) axis, Mathf.Lerp(currentValue, wantedValue, Time.deltaTime * _lerpSpeed));
					}
					else
					{
						rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis) axis, LayoutUtility.GetMinSize(m_Rect, axis));
					}
				}
				else
					rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis) axis, LayoutUtility.GetMinSize(m_Rect, axis));
			}
			else
			{
				if (Application.isPlaying)
				{
					float currentValue = axis == 0 ? rectTransform.sizeDelta.x : rectTransform.sizeDelta.y;
					float wantedValue = LayoutUtility.GetPreferredSize(m_Rect, axis);
					if (Mathf.Abs(currentValue - wantedValue) > 0.01f)
					{
						_isAnimating = true;
						rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis) axis, Mathf.Lerp(currentValue, wantedValue, Time.deltaTime * _lerpSpeed));
					}
					else
					{
						rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis) axis, LayoutUtility.GetPreferredSize(m_Rect, axis));
					}
				}
				else
					rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis) axis, LayoutUtility.GetPreferredSize(m_Rect, axis));
			}
		}

		/// <summary>
		/// Method called by the layout system. Not meant to be called manually.
		/// </summary>
		public virtual void SetLayoutHorizontal()
		{
			m_Tracker.Clear();
			HandleSelfFittingAlongAxis(0);
		}

		/// <summary>
		/// Method called by the layout system. Not meant to be called manually.
		/// </summary>
		public virtual void SetLayoutVertical()
		{
			HandleSelfFittingAlongAxis(1);
		}

		/// <summary>
		/// Mark the AnimatedContentSizeFitter as dirty.
		/// </summary>
		protected void SetDirty()
		{
			if (!IsActive())
				return;
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}

		/// <summary>
		/// How the size should be fit.
		/// </summary>
		public enum FitMode
		{
			/// <summary>
			/// Don't perform any resizing.
			/// </summary>
			Unconstrained,

			/// <summary>
			/// Resize to the minimum size of the content.
			/// </summary>
			MinSize,

			/// <summary>
			/// Resize to the preferred size of the content.
			/// </summary>
			PreferredSize,
		}
	}

	internal static class SetPropertyUtility
	{
		public static bool SetColor(ref Color currentValue, Color newValue)
		{
			if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
				return false;

			currentValue = newValue;
			return true;
		}

		public static bool SetEquatableStruct<T>(ref T currentValue, T newValue) where T : System.IEquatable<T>
		{
			if (currentValue.Equals(newValue))
				return false;

			currentValue = newValue;
			return true;
		}

		public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
		{
			if (currentValue.Equals(newValue))
				return false;

			currentValue = newValue;
			return true;
		}

		public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
		{
			if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
				return false;

			currentValue = newValue;
			return true;
		}
	}
}
