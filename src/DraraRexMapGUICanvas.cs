/*
 * Declares a map canvas type that is built from a scene size and exposes a Flush method.
 */
using SmartFoxClientAPI;
using SmartFoxClientAPI.Data;
using UnityEngine;

public class DraraRexMapGUICanvas
{
	public DraraRexMapGUICanvas (ScenePosition size)
	{
	}
	
	public void Flush ()
	{
	}
}
