/*
 * Resets the running game. On Awake it sends DestroyAllBundles to every object named SceneData,
 * then disables every other behaviour and destroys each root object once. Start then resets the
 * global connection and loads the ServerInit scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResetManager : MonoBehaviour 
{
	private void Awake () 
	{
		Debug.LogWarning(" ResetManager Awake()");
		
		List<string> MonoBehaviourNames = new List<string>();
		MonoBehaviour[] oMonoBehaviourArray = (MonoBehaviour[]) FindObjectsOfType(typeof(MonoBehaviour));
		for (int i = 0; i < oMonoBehaviourArray.Length; i++) 
		{
			if(oMonoBehaviourArray[i].name == "SceneData")
			{
				GameFlow.LogWarning("=== Destroy SceneData ===");
				oMonoBehaviourArray[i].gameObject.SendMessage("DestroyAllBundles");	// OnDestroy will Unload all downloaded Assets, then Init Scene Asset Unloads any BundleManifest Assets
			}
		}
		
		for (int i = 0; i < oMonoBehaviourArray.Length; i++) 
		{
			// The check is by name, so behaviours on any object that shares this object's name are
			// left running.
			if(oMonoBehaviourArray[i].name != gameObject.name)    // We're the only Awake Script at this point
			{
				oMonoBehaviourArray[i].enabled = false;		// Disable MB...
				// Only root objects are destroyed, and the name list makes sure each root name is
				// handled once; a later root with the same name is only disabled.
				if (oMonoBehaviourArray[i].transform.parent == null && !MonoBehaviourNames.Contains(oMonoBehaviourArray[i].name)) 
				{
					Destroy(oMonoBehaviourArray[i].gameObject);		// ...Destroy
					oMonoBehaviourArray[i].gameObject.active = false;
					MonoBehaviourNames.Add(oMonoBehaviourArray[i].name);
				}
			}
		}
	}
	
	// Use this for initialization
	private void Start () {
		GameGlobals.ConnectionReset();
		Application.LoadLevel("ServerInit" );
	}
}
