/*
 * Shows onGameObject while the attached Toggle is on and offGameObject while it is off; either may
 * be left empty.
 */
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleController : MonoBehaviour
    {
        public GameObject onGameObject;
        public GameObject offGameObject;

        private Toggle _toggle;

        private void OnEnable()
        {
            if(_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }

            // Applied at once so the objects match the toggle even if it never changes while
            // enabled.
            OnToggle(_toggle.isOn);

            if (_toggle != null)
            {
                _toggle.onValueChanged.AddListener(OnToggle);
            }
        }

        private void OnDisable()
        {
            if(_toggle != null)
            {
                // Paired with the add in OnEnable so enable/disable cycles never attach OnToggle
                // twice.
                _toggle.onValueChanged.RemoveListener(OnToggle);
            }
        }

        private void OnToggle(bool enable)
        {
            if(onGameObject != null)
            {
                onGameObject.SetActive(enable);
            }

            if (offGameObject != null)
            {
                offGameObject.SetActive(!enable);
            }
        }
    }
}
