/*
 * Starts the web player by asking the hosting page for its query_string and passing it to
 * Configuration before loading the next scene. Start sends the request through ExternalEval, waits
 * TimeOutSeconds, and repeats until ReceiveVariable, called back by the page, sets the received
 * flag. In the editor or outside a web player it loads the next scene at once; if every retry
 * fails, it opens the logout URL and quits.
 */
using UnityEngine;
using System.Collections;

public class WebConfigurationLoader : MonoBehaviour {

	private bool _queryStringReceived;
	
	/** Load the scene with this name */
	public string LevelToLoadWhenDone = "ServerInit";
	
	/** How long  to wait for js callback from the browser*/  
	public float TimeOutSeconds = 5.0f;
	
	/** The number of retries incase of failed requests */
	public int NumRetries = 5;
	
	void Awake () {
		LogFacade.debug(LogFacade.Context.WebConfigurationLoader, "=== WebConfigurationLoader.Awake() ===");
	}

	private IEnumerator Start () {
        GameGlobals.Notifier.When = GameError.TNNWCode.When.Config;

        if (Application.isEditor || !Application.isWebPlayer)
        {
        	LogFacade.debug(LogFacade.Context.WebConfigurationLoader, "=== WebConfigurationLoader Application.isEditor) ");
        	ProceedToNextScene();            
        }
        else
        {
			int numFailures = 0;
			// With the defaults this waits up to 5 tries of 5 seconds, 25 seconds in all.
			for (int i = 0; i < NumRetries; i++)
			{
				int retVal = RequestVariable("query_string");
				yield return new WaitForSeconds(this.TimeOutSeconds);
				
				if (_queryStringReceived)
				{
					yield break;
				}
				++numFailures;
				LogFacade.debug(LogFacade.Context.WebConfigurationLoader, "=== WebConfigurationLoader RequestVariable returned " + retVal + " num failures=" + numFailures);
			}	
		
			Debug.LogError("Fatal: Cannot read the java variable  query_string");
			Application.OpenURL(Configuration.LogoutUrl);	
			Application.Quit();	
		}
	}
	
	private void ProceedToNextScene()
	{
		LogFacade.debug(LogFacade.Context.WebConfigurationLoader, "=== Application.LoadLevel("+this.LevelToLoadWhenDone+"); ===");
		Application.LoadLevel(this.LevelToLoadWhenDone);
	}
	
	public int RequestVariable (string name)
	{
   		int retVal = 0;

   		// Builds JavaScript that calls SendMessage on this object's name with ReceiveVariable and
   		// name= followed by the page variable. Page-side errors are swallowed, so only a failed
   		// ExternalEval returns -1.
   		string msg = "try { GetUnity().SendMessage (";
		msg += "\"" + this.gameObject.name +"\",";
		msg += "\"ReceiveVariable\",";
		msg += "\"" + name + "=\"+" + name;
		msg += ");";
		msg += "} catch(e) {}";
		try
		{
			Application.ExternalEval(msg);
		}
		catch (System.Exception e)
		{
			retVal=-1;
			Debug.LogError ("=== WebConfigurationLoader Application.ExternalEval failed:"+ e.Message);
		}
		return retVal;
	}
	
	public int ReceiveVariable (string variable)
	{
		try
		{
			// A split of at most two parts keeps any later = signs in the value; Substring(1) then
			// drops its first character.
			string[] bits = variable.Split(new char[] { '=' }, 2);
			LogFacade.debug(LogFacade.Context.WebConfigurationLoader, this.gameObject.name+" ReceiveVariable: " + bits[0]);
			if (bits[0] == "query_string")
			{
				Configuration.LoadWebPlayerConfig(bits[1].Substring(1));
                Configuration.PostLoadConfig();

				// Load the next scene.
                ProceedToNextScene();
                _queryStringReceived = true;
			} 
			else 
			{
				Debug.LogError("=== WebConfigurationLoader Received  wrong variable: " + bits[0]);
				return -1;
			}
		}
		catch (System.Exception e)
		{
			// A null or malformed argument throws and is logged here, returning 0 as on success,
			// while a wrong variable name returns -1.
			string varName = "null";
			if (variable != null)
			{
				varName = variable;
			}
			Debug.LogError ("ReceiveVariable" + varName  + " " + e.Message);
			return 0;
		}
		return 0;
	}	
}
