/*
 * On start, asks the hosting web page for a path through Application.ExternalCall, then draws
 * whatever string OnSetURL last stored in an on-screen box.
 */
using UnityEngine;

class BrowserCommunicationTest : MonoBehaviour
{
	string browserstring = "not-initialized";

	public void Start()
	{
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform; // make it persist

		GetBrowserURL();
	}

	public void GetBrowserURL()
	{
		Application.ExternalCall("GetBundlesServerPath");
	}

	public void OnSetURL( string url )
	{
		browserstring = url;
	}

	public void OnGUI()
	{
		GUI.Box( new Rect(250, 400, 200, 40 ), "URL from browser=" + browserstring );
	}
}
