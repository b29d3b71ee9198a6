// The start: the trigger objects that the level bundles place (their prefabs, by resource path), built as
// the enemy's prefab is in Scenes.Play.cs.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// A cutscene trigger box: entering it starts the cutscene that the object holds (one keyframe, no actions).
	static void AddTriggerPrefabs()
	{
		Player.AddResource("Level/TRG_Cutscene", Player.CreatePrefab("TRG_Cutscene", go =>
		{
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1f, 3f, 4f);
			go.AddComponent<CutsceneTrigger>();
			go.AddComponent<Cutscene>().Timeline = new Timeline(new List<Keyframe> { new Keyframe(0f, 1f, new List<CutsceneAction>()) }, 1f);
			PrefabLevelEditorInfo info = go.AddComponent<PrefabLevelEditorInfo>();
			info.Name = "Cutscene trigger";
			info.Tribe = TribeFilters.TribeType.General;
		}));
	}
}
