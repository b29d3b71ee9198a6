// The start: the pets' prefabs and the pet masters' arena. A pet item's prefab (its PetInformation to follow its owner in a
// level, its PetBattleInformation to fight in the arena) builds itself from the pets' banks: the animation bank (no clips)
// and the skin mesh bank (a mesh with its renderer). The arena level (its XML in run/Resources/LevelXML) places the pet
// spawn points, the two sides' turn highlights, the AI opponent (an NPC with its emotes) and the arena camera. The
// init scene holds the bank managers that these reach. No art: blank placeholders.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	const string PetAnimationBank = "AnimationBank_Pet", PetSkinMeshBank = "SkinMeshBank_Pet", PetSkinMesh = "SM_Pet";
	static readonly string[] PetPrefabs = { "PET_Sparkbug", "PET_Sparkbeetle", "PET_Stormbeetle", "PET_Pebble", "PET_Boulder", "PET_Mountain" };

	// a skinned mesh's renderer with its (placeholder) material: the battle flashes a hit pet red through it
	static Comp Skin() { return C("SkinnedMeshRenderer", "sharedMaterial", new Material((Shader)null)); }

	static void AddPetPrefabs()
	{
		// the banks: one animation bank for the pets' own animations and their battle animations, one skin mesh
		Player.AddResource("Animation/" + PetAnimationBank, Player.CreatePrefab(PetAnimationBank, go => { go.AddComponent<PetAnimationBank>(); go.AddComponent<PetBattleAnimationBank>(); }));
		GameObject mesh = Tree(PetSkinMesh, O(PetSkinMesh), O(PetSkinMesh + "/Body", Skin()));
		Player.AddResource("SkinMesh/" + PetSkinMeshBank, Player.CreatePrefab(PetSkinMeshBank, go =>
			go.AddComponent<SkinMeshBank>().SkinMeshs = new List<SkinMeshInfo> { new SkinMeshInfo { Name = PetSkinMesh, PrefabObject = mesh } }));
		foreach (string pet in PetPrefabs)
			LevelPrefab(pet, pet, C("PetAbility"), C("PetInformation", "AnimBankNameGlobal", PetAnimationBank, "AnimBankNameSpecific", PetAnimationBank, "SkinMeshBankName", PetSkinMeshBank, "SkinMeshName", PetSkinMesh),
				C("PetBattleInformation", "AnimBankNameGlobal", PetAnimationBank, "SkinMeshBankName", PetSkinMeshBank, "SkinMeshName", PetSkinMesh));

		// the arena
		Player.AddResource("Levels/LV_PetMastersArena", Player.CreatePrefab("LV_PetMastersArena", go =>
		{
			LevelXMLBundle level = go.AddComponent<LevelXMLBundle>();
			level.XML = Resources.Load<TextAsset>("LevelXML/LV_PetMastersArena");
			level.UsedPrefabs = new List<string> { "Spawn point", "TerrainCubeGrass", "PetSpawnPoint", "PF_GE_FX_PetArena_PlayerHighlight01", "PF_GE_FX_PetArena_PlayerHighlight02", "NPC_PetMaster", "PetArenaCamera" };
		}));
		// a pet's place: the selection drops a dragged pet on the place its collider (layer 27, PET_RAYCAST_DRAGOFF_MASK) takes,
		// from the ground up past the "Drag a Pet Here" label above it
		LevelPrefab("PetSpawnPoint", "Pet spawn point", C("BoxCollider", "isTrigger", true, "size", new Vector3(2f, 5f, 0.5f), "center", new Vector3(0f, 1.5f, 0f), "gameObject.layer", 27));
		LevelPrefab("PF_GE_FX_PetArena_PlayerHighlight01", "Arena highlight 1");
		LevelPrefab("PF_GE_FX_PetArena_PlayerHighlight02", "Arena highlight 2");
		// the AI opponent: its visual's renderer shows in battles against the AI, its emotes play as the battle goes
		Player.AddResource("Level/NPC_PetMaster", Tree("NPC_PetMaster", O("NPC_PetMaster", C("Animation"), C("AnimationController"), C("SoundController"), C("EmotionController")),
			O("NPC_PetMaster/Body", Skin())));
		// the arena's camera: the scene camera while the arena is loaded; it looks at the arena from the front
		LevelPrefab("PetArenaCamera", "Arena camera", C("Camera"), C("PetBattleArenaLevelLoaded"));
	}

	// The init scene's managers that the pets and the arena reach: the skin mesh, VFX and SFX banks, the invisibility
	// material (the camera manager, whose follow camera the arena turns off, comes with the Monkey Blast scenes).
	static IEnumerable<Obj> PetManagers()
	{
		yield return O("SkinMeshBankManager", C("SkinMeshBankManager"));
		yield return O("VFXBankManager", C("VFXBankManager"));
		yield return O("SFXBankManager", C("SFXBankManager"));
		yield return O("InvisibilityManager", C("InvisibilityManager", "InvisibilityMaterial", new Material((Shader)null)));   // a hidden pet wears its material
	}
}
