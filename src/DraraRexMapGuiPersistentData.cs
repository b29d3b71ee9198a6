/*
 * Holds a grid offset, zoom factor and plane ID, defaulting to origin, zoom 1 and plane 0.
 */
using UnityEngine;
using System;

public class DraraRexMapGuiPersistentData 
{
	public ScenePosition GridOffset;
	public float ZoomFactor;
	public Int32 PlaneID;
	
	public DraraRexMapGuiPersistentData()
	{
		ZoomFactor = 1;
		GridOffset = new ScenePosition(0,0);
		PlaneID = 0;
	}
}
