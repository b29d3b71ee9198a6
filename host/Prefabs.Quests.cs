// The start: the quest giver and vendor NPC that the level bundle places (its prefab, by resource path), the effects
// that NPCs and quest turn-ins download by name, and the NPC status icons of the HUD (blank placeholders).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// Elder Kiko: NPCController (its animation, emotion and sound parts, the icon it wears), QuestNPCController, and the
	// interaction key trigger in a child (InteractionKeyTrigger sends the interaction for its parent's object id).
	static void AddQuestPrefabs()
	{
		// (the level camera keeps its default view while the elder talks: CameraMode Default)
		Player.AddResource("Level/NPC_Elder", Tree("NPC_Elder",
			O("NPC_Elder", C("Animation"), C("AnimationController"), C("SoundController"), C("ParticlesController"), C("EmotionController", "OverHeadIconOffset", 2f),
				C("NPCController", "CameraMode", "Default"), C("QuestNPCController"), C("PrefabLevelEditorInfo", "Name", "Elder Kiko", "Tribe", "General")),
			O("NPC_Elder/InteractionTrigger", C("BoxCollider", "isTrigger", true, "size", new Vector3(1.6f, 3f, 4f)), C("InteractionKeyTrigger"))));
		// the lost banana that the first quest asks for: the interaction key in front of it, standing still, starts a gather whose end sends
		// its Trigger (QuestCollectibleController), which the server counts; its ambient effect (PrefabParticles[0], read as it is active) is an
		// empty slot, which no download asks for (a particle dependency resets the downloader's file count to its own one file)
		Player.AddResource("Level/COL_LostBanana", Tree("COL_LostBanana", O("COL_LostBanana", C("BoxCollider", "isTrigger", true, "size", new Vector3(1f, 3f, 4f)),
			C("ParticlesController", "PrefabParticles", new List<string> { "" }), C("SoundController"), C("QuestCollectibleController"), C("PrefabLevelEditorInfo", "Name", "Lost banana", "Tribe", "General"))));
		// the quest turn-in's fireworks and the NPC's quest-completed effect, the reputation orb (HUDWindow.TribeOrb)
		foreach (string fx in new[] { "FX_QuestCompleted", "FX_NPC_QuestCompleted", "FX_TribeOrb" })
			Player.AddResource("Particles/" + fx, Player.CreatePrefab(fx, go => { }));
	}

	// NPCController.OnNpcStatus picks HUDWindow.NPCIconList[status + 4] (NPCStatus from QuestUnavailable -4 to Unknown).
	static GameObject[] NpcIcons()
	{
		return Enumerable.Range(0, 21).Select(i => Player.CreatePrefab("NPC_Icon" + i, go => { })).ToArray();
	}
}
