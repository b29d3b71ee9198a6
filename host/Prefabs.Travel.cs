// The start: the levels besides the town square that the server stand-in's levels list (their level
// bundles: the level's XML and the objects it places) and the portal that the levels place, built as
// the town square's bundle and enemy are in Scenes.Play.cs.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	static void AddTravelPrefabs()
	{
		foreach (string name in new[] { "LV_CRS_highway01", "LV_WLD_highway01", "LV_OUT_House01" })
			Player.AddResource("Levels/" + name, Player.CreatePrefab(name, go =>
			{
				LevelXMLBundle level = go.AddComponent<LevelXMLBundle>();
				level.XML = Resources.Load<TextAsset>("LevelXML/" + name);   // run/Resources/LevelXML
				level.UsedPrefabs = new List<string> { "Spawn point", "TerrainCubeGrass", "PF_Portal" };
			}));
		// a portal: its trigger box shows where it leads, its interaction trigger (a child) sends the portal's use to the server;
		// the plain and the premium look are objects of their own, which PortalController shows by the portal's state
		Player.AddResource("Level/PF_Portal", Tree("PF_Portal",
			O("PF_Portal", C("BoxCollider", "isTrigger", true, "size", new Vector3(1f, 3f, 4f)), C("PortalController", "PortalObject", "@PF_Portal/Portal", "PremiumPortalObject", "@PF_Portal/PremiumPortal"),
				C("PrefabLevelEditorInfo", "Name", "Portal", "Tribe", TribeFilters.TribeType.General)),
			O("PF_Portal/Portal"), O("PF_Portal/PremiumPortal"),
			O("PF_Portal/InteractionKeyTrigger", C("BoxCollider", "isTrigger", true, "size", new Vector3(1f, 3f, 4f)), C("InteractionKeyTrigger"))));
	}
}
