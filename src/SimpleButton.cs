/*
 * Runs one of three actions when the object is clicked: it fires a UnityEvent, opens a prefilled
 * mailto link or opens a web URL. buttonFunction selects which one.
 */
using UnityEngine;

public class SimpleButton : MonoBehaviour
{
    public enum Button_Function
    {
        APP_MESSAGE = 0,
        EMAIL = 1,
        WEB_URL = -1,
    }

    public UnityEngine.Events.UnityEvent myUnityEvent;
    public Button_Function buttonFunction;
    public string emailToAddress    = "hello@studio.example";
    public string emailSubject      = "HoloTats";
    public string emailBody         = "Your message here:";
    public string webURL            = "http://www.app.example";

	private void OnMouseDown()
	{
		switch (buttonFunction)
		{
			case Button_Function.APP_MESSAGE:
				if (null != myUnityEvent)
					myUnityEvent.Invoke();
				break;

			case Button_Function.EMAIL:
				// The subject and body are escaped; the address is inserted as it is.
				Application.OpenURL ("mailto:" + emailToAddress + "?subject=" + MyEscapeURL(emailSubject) + "&body=" + MyEscapeURL(emailBody));
				break;

			case Button_Function.WEB_URL:
				Application.OpenURL(webURL);
				break;
		}
	}

	private string MyEscapeURL (string url) {
		return WWW.EscapeURL(url).Replace("+","%20");
	}
}
