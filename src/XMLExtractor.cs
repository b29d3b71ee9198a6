/*
 * A MonoBehaviour tool whose OnGUI draws text fields for a bundle URL and a destination folder and
 * a button that starts a coroutine. The coroutine downloads the bundle with WWW and, when its main
 * asset is a TextAsset, writes the text as an .xml file into the destination folder, then unloads
 * the bundle. The _extracting flag blocks a second run until the current one ends.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Extracts a local xml from a unity3d bundle.
/// </summary>
class XMLExtractor : MonoBehaviour
{
    private bool _extracting = false;
	
	public string BundlePath = "file:///Z:/Work/qadb/livefix/FromLive/ItemCatalog.1770.unity3d";

	public string DestPath = "Z:/Work/qadb/livefix/FromLive";
	
	private string _status = "status:";

	public void OnGUI()
	{
		GUI.Label(new Rect(50, 50, 160, 30), ".unity3d to Extract: ");
		// TextField returns the edited text, so assigning it back keeps the user's edits across
		// GUI calls.
		BundlePath = GUI.TextField(new Rect(220, 50, 500, 30), BundlePath);
		
		GUI.Label(new Rect(50, 100, 160, 30), ".xml extract destination:");
		DestPath = GUI.TextField(new Rect(220, 100, 500, 30), DestPath);
		
		// The label follows the flag, and clicks during a run are ignored.
		if(GUI.Button(new Rect(200, 160, 75, 30), _extracting ? "Extracting..." : "Extract!"))
		{
            if (!_extracting)
            {
                _extracting = true;

                StartCoroutine(ExtractXMLBundle(BundlePath));
            }
		}

		GUI.Label(new Rect(50, 200, 600, 50), _status);
	}
	
	private System.Collections.IEnumerator ExtractXMLBundle(string path)
	{
		WWW www = new WWW(path);
	
		yield return www;
	
		if (www.error == null)
		{
			Object objAsset = www.assetBundle.mainAsset;
			if(objAsset is TextAsset)
			{
				TextAsset textAsset = (TextAsset)objAsset;
				// The name comes from the BundlePath field as it reads when the download ends, not
				// from the path argument; "Items.unity3d" becomes "Items.xml".
				string filename = System.IO.Path.GetFileNameWithoutExtension(BundlePath);
				filename += ".xml";
			
				LogFacade.debug(LogFacade.Context.XMLExtractor, "filename=" + filename);

				string fullDestPath = Path.Combine(DestPath, filename);
				LogFacade.debug(LogFacade.Context.XMLExtractor, "fullDestPath=" + fullDestPath);
				System.IO.StreamWriter file = new System.IO.StreamWriter(fullDestPath);
				file.Write(textAsset.text);
				file.Close();
			
				// Status changes only on a successful text extraction; download errors go to the
				// console instead.
				_status = "Extracted " + BundlePath + " to " + fullDestPath;
				LogFacade.debug(LogFacade.Context.XMLExtractor, _status);
			}
			
			LogFacade.debug(LogFacade.Context.XMLExtractor, objAsset.GetType().ToString());
			// Unload(false) frees the bundle but keeps the already loaded TextAsset.
			www.assetBundle.Unload(false);
		}
		else 
		{
			Debug.LogError(www.error);
		}

        // Reset after both branches so the button can start another run.
        _extracting = false;
	}

}
