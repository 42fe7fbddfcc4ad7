/*
 * Tells a tap from a press-and-hold on a selectable button. Pointer down starts the Hold coroutine
 * and pointer up clears _pressed. The coroutine fires m_OnClick when the press is released within
 * half a second; a longer press fires m_OnStartHold and, on release, m_OnEndHold.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using EvviVan;

namespace UnityEngine.UI
{
	public class CameraButton : Selectable, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private UnityEvent m_OnClick;
		[SerializeField] private UnityEvent m_OnDoubleClick;
		[SerializeField] private UnityEvent m_OnStartHold;
		[SerializeField] private UnityEvent m_OnEndHold;

		private bool _pressed = false;
		private bool _working = false;
		private float _timeHeld;

		private float _timeToStartHold = 0.5f;

		public override void OnPointerDown(PointerEventData eventData)
		{
			DebugManager.LogWarning("OnPointerDown");

			// _working stays true until the coroutine ends, so a press while a coroutine runs
			// starts nothing.
			if(_pressed || _working)
			{	
				return;
			}

			// The coroutine runs up to its first yield right away, so _pressed is already set when
			// this call returns.
			StartCoroutine( Hold(eventData) );
		}

		public override void OnPointerUp( PointerEventData eventData )
		{
			DebugManager.LogWarning("OnPointerUp");
			
			_pressed = false;
		}

		private IEnumerator Hold(PointerEventData eventData)
		{
			if(!IsActive() || !IsInteractable())
			{
				_working = false;
				yield break;
			}

			_timeHeld = 0;
			_working = true;
			_pressed = true;
			
			// hold timer
			while(_pressed && _timeHeld < _timeToStartHold)
			{
				_timeHeld += Time.deltaTime;
				yield return null;
			}

			if(_pressed)
			{
				DebugManager.Log("[CameraButton] OnPointerHeld");
				m_OnStartHold.Invoke();

				while(_pressed)
				{
					yield return null;
				}

				m_OnEndHold.Invoke();
			}
			else
			{
				DebugManager.Log("[CameraButton] OnPointerClicked");
				m_OnClick.Invoke();
			}

			_working = false;
		}

		void Update()
		{
			if(_pressed)
			{
			}
		}
	}
}
