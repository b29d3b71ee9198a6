// Settings shared by the game's parts.
public static class GlobalSettings
{
	// The values of HUDWindow.PrefabMode: with "full" every item prefab is downloaded; the other
	// modes (set from the debug tools) leave hotkey and pet items out.
	public static class PrefabModes
	{
		public const int full = 0;
	}
}
