/*
 * Binds a reusable row of optional UI slots (background, images, raw images, texts, buttons,
 * toggles) to a CollectionInstance, a TrackableInstance or plain values. Each setter ignores an
 * unassigned slot, so a prefab can wire only the slots it uses. The button and toggle setters drop
 * earlier code-added listeners before adding one, so a reused element can be rebound without
 * stacking callbacks. Image paths are fetched relative to DataStore.serverUrl in a coroutine, and
 * the image is applied only when the request succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.IO;
using Vuforia;

namespace EvviVan
{
    public class UIElement : MonoBehaviour
    {
        public Image background;
        public Image image1;
        public Image image2;
        public RawImage rawImage1;
        public RawImage rawImage2;
        public Text text1;
        public Text text2;
        public Text text3;
        public Button button1;
        public Button button2;
        public Toggle toggle1;
        public Toggle toggle2;

        public Image onIcon;
        public Image offIcon;

        /// <summary>
        /// Set once SetTarget has bound the preview image and button. It is never reset, so later
        /// SetTarget calls on this element only refresh the name text.
        /// </summary>
        bool _isSet = false;

        private void OnEnable()
        {
        }

        private void Update()
        {
        }

        public void SetCollection(CollectionInstance item)
        {
            SetText(text1, item.collection.PrettyName);
            SetText(text2, item.collection.Description);

            // A reused element's old listener is removed and isOn set before the new listener is
            // attached, so this assignment calls EnableCollection or DisableCollection for no item.
            toggle1.onValueChanged.RemoveAllListeners();
            toggle1.isOn = item.isLoaded;
            // toggle2 only mirrors the loaded state. It gets no listener here and is kept in step
            // by toggle1's handler below.
            toggle2.isOn = item.isLoaded;

            // From here on, a user change to toggle1 loads or unloads the collection.
            SetToggle(toggle1, (enable) =>
            {
                toggle2.isOn = enable;
                if (enable)
                {
                    item.EnableCollection();
                }
                else
                {
                    item.DisableCollection();
                }
            });
        }

        public void SetTarget(TrackableInstance item)
        {
            SetText(text1, item.target.PrettyName);

            // A target flagged HideUntilSeen gets no image or button until everTracked is true.
            // Other targets are bound on the first call.
            if (!item.target.HideUntilSeen || item.everTracked)
            {
                if (!_isSet && !item.target.isVuMark) // We'll set this in a different way
                {
                    _isSet = true;
                    // For example, a collection Name "Cars" and a target Name "Van" request
                    // targets/Cars/Van_scaled.jpg relative to the server URL.
                    SetRawImage(rawImage1, "targets/" + item.collection.collection.Name + "/" + item.target.Name + "_scaled.jpg");
                    SetButton(button1, () =>
                    {
                        AppManager.Instance.OnShowMenuUIToggled(false);
                        item.CenterTrackable();
                    });
                }
            }
        }

        public void SetText1(string text)
        {
            SetText(text1, text);
        }

        public void SetText2(string text)
        {
            SetText(text2, text);
        }

        public void SetText3(string text)
        {
            SetText(text3, text);
        }

        public void SetRawImage1(Texture texture)
        {
            SetRawImage(rawImage1, texture);
        }

        public void SetRawImage1(string path)
        {
            SetRawImage(rawImage1, path);
        }

        public void SetRawImage2(Texture texture)
        {
            SetRawImage(rawImage2, texture);
        }

        public void SetRawImage2(string path)
        {
            SetRawImage(rawImage2, path);
        }

        public void SetText(Text textElement, string text)
        {
            if (textElement != null)
            {
                textElement.text = text;
            }
        }

        public void SetImage(Image imageElement, Sprite sprite)
        {
            if (imageElement != null)
            {
                imageElement.sprite = sprite;
            }
        }

        public void SetRawImage(RawImage imageElement, Texture texture)
        {
            if (imageElement != null)
            {
                imageElement.texture = texture;
            }
        }

        public void SetRawImage(RawImage imageElement, string path)
        {
            // The coroutine runs on this MonoBehaviour, so the download stops if the element's
            // GameObject is deactivated or destroyed before it finishes.
            StartCoroutine(SetRawImageCoroutine(imageElement, path));
        }

        private System.Collections.IEnumerator SetRawImageCoroutine(RawImage imageElement, string path)
        {
            if (imageElement == null)
                yield break;

            string remotePath = Path.Combine(DataStore.serverUrl, path);
            DebugManager.LogWarning("[UIElement] Gettng RawImage at: " + remotePath);
            WWWRequest request = new WWWRequest(remotePath, true, 4f, false, true);
            // Polls once per frame until the request is done. On failure, the slot keeps whatever
            // texture it already had.
            while (!request.isDone)
                yield return null;

            if (request.succeeded)
            {
                imageElement.texture = request.result.texture;
            }
        }

        public void SetButton(Button buttonElement, UnityAction onClickAction)
        {
            if (buttonElement != null)
            {
                // Removes only listeners added from code. Handlers wired in the Inspector remain
                // and still fire.
                buttonElement.onClick.RemoveAllListeners();
                buttonElement.onClick.AddListener(onClickAction);
            }
        }

        public void SetToggle(Toggle toggleElement, UnityAction<bool> onValueChanged)
        {
            if (toggleElement != null)
            {
                toggleElement.onValueChanged.RemoveAllListeners();
                toggleElement.onValueChanged.AddListener(onValueChanged);
            }
        }

        public void SetToggle(Toggle toggleElement, bool isOn, Image onElement = null, Image offElement = null)
        {
            // The on and off images are shown opposite each other. Either may be null and is then
            // skipped.
            if (onElement != null)
            {
                onElement.gameObject.SetActive(isOn);
            }

            if (offElement != null)
            {
                offElement.gameObject.SetActive(!isOn);
            }

            // Assigns only on a real change. When the value differs, the toggle's current
            // onValueChanged listeners run.
            if (toggleElement != null && toggleElement.isOn != isOn)
            {
                toggleElement.isOn = isOn;
            }
        }
    }
}
