/*
 * Names three zoom levels valued 0 to 2, and Count equals 3.
 */
using UnityEngine;

namespace HouseEditCamDefines {
	public enum HouseEditCamModes
	{
		Zoom_Level01,
		Zoom_Level02,
		Zoom_Level03,
		Count
	}
}
