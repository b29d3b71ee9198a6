using UnityEngine;

// The mouse over the level editor's map in one frame: the tile under it (-1 when off the map) and the left button.
public class MQLevelEditorGUIMouseStatus
{
	public int TileX = -1;
	public int TileY = -1;
	public bool MouseButton0Down;
	public bool MouseButton0Pressed;
	public bool MouseButton0Released;
}
