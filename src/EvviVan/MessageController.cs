/*
 * Drives a message dialog. Set fills the title, description and button labels from a Message,
 * hides the empty ones, and keeps the Message for later answers. A yes or no answer hides the
 * dialog through AppManager, then either sends a named method, with an optional string argument,
 * to the AppManager object or calls the stored delegate. When the message has no button labels,
 * any left mouse release counts as yes.
 */
using UnityEngine;
using UnityEngine.UI;
using EvviVan;

namespace EvviVan
{
    public class MessageController : MonoBehaviour
    {
        public Text title;
        public Text description;
        public Text yesText;
        public Text noText;
        public GameObject yesButton;
        public GameObject noButton;
        public GameObject buttonBar;
        public GameObject horizontalDivider;
        public GameObject verticalDivider;
        
        private Message _message;
        private bool _hasButtons;

        void Update()
        {
            if(_hasButtons) return;

            // Any release of the left button counts, not just one on the dialog.
            if(Input.GetMouseButtonUp(0))
            {
                OnClickedYes();
            }
        }

        public void OnClickedYes()
        {
            if(_message == null)
            {
                return;
            }
            // The message is kept in a local so that, after the handler runs, the code can tell
            // whether the handler replaced _message.
            Message message = _message;
            AppManager.Instance.HideMessage();
            
            // A named method takes priority, and the delegate runs only when yesMessage is empty.
            // SendMessage calls the method of that name on the AppManager object's components and
            // passes yesArgument only when it is non-empty.
            if(!string.IsNullOrEmpty(_message.yesMessage))
            {
                if(!string.IsNullOrEmpty(_message.yesArgument))
                {
                    AppManager.Instance.gameObject.SendMessage(_message.yesMessage, _message.yesArgument);
                }
                else
                {
                    AppManager.Instance.gameObject.SendMessage(_message.yesMessage);
                }
            }   
            else if(_message.yesAction != null)
            {
                _message.yesAction();
            }
            // The hidden message answers no more taps, unless the answer showed a new one.
            if(_message == message)
            {
                _message = null;
            }
        }

        public void OnClickedNo()
        {
            if(_message == null)
            {
                return;
            }

            // Same flow as OnClickedYes, using the no fields.
            Message message = _message;
            AppManager.Instance.HideMessage();
            
            if(!string.IsNullOrEmpty(_message.noMessage))
            {
                if(!string.IsNullOrEmpty(_message.noArgument))
                {
                    AppManager.Instance.gameObject.SendMessage(_message.noMessage, _message.noArgument);
                }
                else
                {
                    AppManager.Instance.gameObject.SendMessage(_message.noMessage);
                }
            }   
            else if(_message.noAction != null)
            {
                _message.noAction();
            }
            if(_message == message)
            {
                _message = null;
            }
        }

        public void Set(Message message)
        {
            title.text = message.title;
            description.text = message.description;
            yesText.text = message.yesText;
            noText.text = message.noText;

            _message = message;

            // Turn off any blank bits
            title.gameObject.SetActive(!string.IsNullOrEmpty(title.text));
            description.gameObject.SetActive(!string.IsNullOrEmpty(description.text));
            yesButton.gameObject.SetActive(!string.IsNullOrEmpty(yesText.text));
            noButton.gameObject.SetActive(!string.IsNullOrEmpty(noText.text));

            // A divider shows only when the items on both its sides are shown: the horizontal one
            // between title and description, the vertical one between the two buttons.
            horizontalDivider.SetActive(!string.IsNullOrEmpty(title.text) && !string.IsNullOrEmpty(description.text));
            verticalDivider.SetActive(!string.IsNullOrEmpty(yesText.text) && !string.IsNullOrEmpty(noText.text));

            // _hasButtons also tells Update whether a tap anywhere should answer the message.
            _hasButtons = !string.IsNullOrEmpty(yesText.text) || !string.IsNullOrEmpty(noText.text);
            buttonBar.SetActive(_hasButtons);
        }
    }
}
