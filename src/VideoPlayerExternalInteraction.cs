using UnityEngine;

public class VideoPlayerExternalInteraction : MonoBehaviour
{
	/// <summary>
	/// Calls the JS Intro Video Player to check if an intro video should be played, and at what time it should play it.
	/// The times are saved on the client user account preferences.
	/// </summary>
	public static void ShowIntroVideoAfterNameSelection()
	{       
	    // A standalone build has no hosting page, so nothing is called.
	    if (Configuration.IsStandalone)
	    {
	        return;
	    }
	    
		// The page is given the video name, the object to call back and the callback method.
		string[] args = new string[3] {"intro", "HUDWindow", "OnVideoComplete"};
		Application.ExternalCall("mq.client.video.launch", args);
	}
}
