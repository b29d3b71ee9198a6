// The start: the levels besides the town square that the server stand-in's levels list (their level
// bundles: the level's XML and the objects it places) and the portal that the levels place, built as
// the town square's bundle and enemy are in Scenes.Play.cs.
using System.Collections.Generic;
using System.Linq;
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
				level.UsedPrefabs = new List<string> { "Spawn point", "TerrainCubeGrass", "PF_Portal", "PF_Hoop", "PF_MinigamePortal", "HZD_Deathplane" }.Concat(name == "LV_OUT_House01" ? HousePrefabs : new string[0]).ToList();
			}));
		// a portal: its trigger box shows where it leads, its interaction trigger (a child) sends the portal's use to the server;
		// the plain and the premium look are objects of their own, which PortalController shows by the portal's state
		Player.AddResource("Level/PF_Portal", Tree("PF_Portal",
			O("PF_Portal", C("BoxCollider", "isTrigger", true, "size", new Vector3(1f, 3f, 4f)), C("PortalController", "PortalObject", "@PF_Portal/Portal", "PremiumPortalObject", "@PF_Portal/PremiumPortal"),
				C("PrefabLevelEditorInfo", "Name", "Portal", "Tribe", TribeFilters.TribeType.General)),
			O("PF_Portal/Portal"), O("PF_Portal/PremiumPortal"),
			O("PF_Portal/InteractionKeyTrigger", C("BoxCollider", "isTrigger", true, "size", new Vector3(1f, 3f, 4f)), C("InteractionKeyTrigger"))));
		// the portal to the Monkey Blast game: its interaction is the player's own (no server trip), it loads the game's scene
		Player.AddResource("Level/PF_MinigamePortal", Tree("PF_MinigamePortal",
			O("PF_MinigamePortal", C("BoxCollider", "isTrigger", true, "size", new Vector3(1f, 3f, 4f)),
				C("PortalController", "PortalObject", "@PF_MinigamePortal/Portal", "PremiumPortalObject", "@PF_MinigamePortal/PremiumPortal", "LaunchMinigame", true),
				C("PrefabLevelEditorInfo", "Name", "Minigame portal", "Tribe", TribeFilters.TribeType.General)),
			O("PF_MinigamePortal/Portal"), O("PF_MinigamePortal/PremiumPortal"),
			O("PF_MinigamePortal/InteractionKeyTrigger", C("BoxCollider", "isTrigger", true, "size", new Vector3(1f, 3f, 4f)), C("InteractionKeyTrigger"))));
		// a hoop of the hoops minigame (group 1 of the level): walking through every hoop of the group completes it; its mesh plays
		// the idle and group animations, the group's master plays the progression sounds (silent placeholders)
		Player.AddResource("Level/PF_Hoop", Tree("PF_Hoop",
			O("PF_Hoop", C("BoxCollider", "isTrigger", true, "size", new Vector3(1f, 3f, 4f)), C("SoundController"),
				C("HoopController", "IsMasterController", true, "HoopGroupStringId", "Hoops01", "HoopGroupId", 1, "TimeBeforeReset", 5f, "ProgressionSounds", new List<string> { "PF_FX_Spin" },
					"AnimationIdle", "Idle", "AnimationOnGroupInteract", "GroupDone", "BaseMeshGameObject", "@PF_Hoop/Mesh"),
				C("PrefabLevelEditorInfo", "Name", "Hoop", "Tribe", TribeFilters.TribeType.General)),
			O("PF_Hoop/Mesh", C("MeshRenderer"), C("Animation"))));
		AddHousingPrefabs();
	}
}
