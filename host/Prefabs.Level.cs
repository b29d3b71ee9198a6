// The start: the level objects that the level bundles place (collectible, chest, breakable, moving
// platform, trigger zone, co-op switch, checkpoint, hazard, kill zone), their prefabs by resource
// path, built as the enemy's prefab is in Scenes.Play.cs: the components and inspector values that
// their controllers read, no art.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// The prefabs' names as the level data and the level bundle's UsedPrefabs name them.
	static readonly string[] LevelObjectPrefabs = { "COL_Banana", "CHS_Chest", "BRK_Crate", "PLT_Linear", "TRG_Zone", "TRG_CoopSwitch", "TRG_Checkpoint", "HZD_Spikes", "HZD_Deathplane", "SPN_Hamster" };

	static Comp Box(float x, float y, bool trigger) { return C("BoxCollider", "isTrigger", trigger, "size", new Vector3(x, y, 4f)); }

	static void LevelPrefab(string name, string editorName, params Comp[] comps)
	{
		Player.AddResource("Level/" + name, Player.CreatePrefab(name, go =>
		{
			foreach (Comp c in comps)
			{
				Component added = Add(go, c, "prefab " + name);
				if (added != null) Set(added, c.Values, null);
			}
			PrefabLevelEditorInfo info = go.AddComponent<PrefabLevelEditorInfo>();
			info.Name = editorName;
			info.Tribe = TribeFilters.TribeType.General;
		}));
	}

	static void AddLevelObjectPrefabs()
	{
		// a banana: walking into it asks the server, whose answer flies it to the collector
		LevelPrefab("COL_Banana", "Banana", Box(1f, 3f, true), C("ParticlesController"), C("SoundController"), C("GenericCollectible", "FxOnCollect", ""));
		// a chest: the interaction key held for its gather time asks the server to open it
		LevelPrefab("CHS_Chest", "Chest", Box(1f, 3f, true), C("AnimationController"), C("ParticlesController"), C("SoundController"), C("ChestController", "GatherTime", 0.5f));
		// a crate that the server's hits break (its health comes as AiHealth events)
		LevelPrefab("BRK_Crate", "Crate", Box(1f, 1f, false), C("AnimationController"), C("ParticlesController"), C("SoundController"), C("BreakableEventController"), C("BreakableObjStatus"));
		// a platform moving on its path (the level data gives the distance), ridden by the avatars standing on it
		LevelPrefab("PLT_Linear", "Moving platform", Box(4f, 0.5f, false), C("SoundController"), C("LinearPlatform", "DistanceTime", 3f, "WaitTime", 1f));
		// a trigger zone: each entry and exit goes to the server, which answers with the zone's state
		LevelPrefab("TRG_Zone", "Trigger zone", Box(1f, 3f, true), C("AnimationController"), C("ParticlesController"), C("SoundController"), C("TriggerCoopController", "TriggerOnPressed", true, "TimerSound", "", "TimerEndSound", ""));
		// a co-op switch: the server activates it once as many players as it needs stand on it
		LevelPrefab("TRG_CoopSwitch", "Co-op switch", Box(1f, 3f, true), C("AnimationController"), C("ParticlesController"), C("SoundController"),
			C("TriggerCoopController", "TriggerOnPressed", true, "NbInteractionsNeeded", 2, "TimerSound", "", "TimerEndSound", ""));
		// a checkpoint: once the server activates it, the avatar respawns at the spawn point of its index
		LevelPrefab("TRG_Checkpoint", "Checkpoint", Box(1f, 3f, true), C("AnimationController"), C("ParticlesController"), C("SoundController"),
			C("CheckpointController", "TriggerOnPressed", true, "DisabledAfterActivation", true, "TimerSound", "", "TimerEndSound", ""));
		// a hazard that hurts the avatars the server finds in it, and the kill zone under the level (a death plane)
		LevelPrefab("HZD_Spikes", "Spikes", Box(1f, 3f, true), C("AnimationController"), C("ParticlesController"), C("SoundController"), C("HazardController", "HealthRatioDamage", 0.1f));
		// an enemy spawner: the server's Spawn event makes a hamster here (named spawner id _ count), then plays it as the level's own enemies
		foreach (string fx in new[] { "FX_UniversalSpawner_Release", "FX_ArenaAltar01_Energy" })   // the spawner's own effects (it loads them as it wakes): placeholders
			Player.AddResource("Level/" + fx, Player.CreatePrefab(fx, go => { }));
		LevelPrefab("SPN_Hamster", "Hamster spawner", C("Animation"), C("AnimationController"), C("SoundController"), C("BaseSpawnerController", "PrefabNameToSpawn1", "ENM_Hamster", "CreateFXOnSpawn", false));
		LevelPrefab("HZD_Deathplane", "Kill zone", Box(80f, 2f, true), C("AnimationController"), C("ParticlesController"), C("SoundController"), C("HazardController", "DeathPlane", true, "HealthRatioDamage", 0.1f));
	}
}
