// The start: the scene of level play, ServerPlay (the objects it holds, with their inspector values),
// the in-game HUD that the init scene keeps for every level, and the prefabs that the level bundles of
// the server stand-in's www/Bundles name by resource path (the level's XML, its enemy).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// The avatar parts shared by the local player's avatar and the others' (slave) avatars.
	static readonly Comp[] AvatarParts = { C("Animation"), C("AnimationController"), C("StateMachine"), C("InterObjStatus"), C("SoundController"), C("ParticlesController"), C("CharacterController") };

	// The local player's avatar (RoomManager.monkeyAvatarPrefab): PlayerController finds its State components by type; its box is the
	// controller's (2 high), which MovingPlatformClient checks against the platform it stands on. Its visual (rig and joints) is a
	// prefab of its own, as a slave avatar's is: the controller keeps it on the avatar, the party portraits and the profiler clone it.
	static GameObject MasterAvatar()
	{
		string[] states = { "StateSpawn", "StateIdle", "StateWalk", "StateJump", "StateFall", "StateLand", "StateHurt", "StateKnockBack", "StateBounce", "StateBouncer",
			"StateActEmote", "StateZipDown", "StateChargeAttack", "StateInLauncher", "StateSwing", "StateShimmy", "StateHold", "StateClimb",
			"StateClimbUp", "StateCrawl", "StateUse", "StateDash", "StateCrossBridge", "StateDead" };
		GameObject avatar = Tree("MonkeyAvatar", O("MonkeyAvatar", AvatarParts.Concat(states.Select(StateComp)).Concat(new[] { C("StateGrapplingHook", "GrapplingHookPrefab", O("GrapplingHook", C("GrapplingHookController"))),
			C("BoxCollider", "size", new Vector3(1f, 2f, 1f)), C("MovingPlatformClient"), C("PlayerInputController"), C("PlayerStatus"), C("AvatarSyncEventGenerator"),
			C("PlayerController", "AvatarVisualPrefab", Avatar("MonkeyAvatarVisual", new[] { C("Animation") })) }).ToArray()));
		avatar.tag = "Player";   // the trigger zones know the local player by its tag
		return avatar;
	}

	// An avatar prefab or visual: its own object is its visual (no art), with the rig nodes the controllers find by name, the joints that CustomAvatarController names
	// and the body's skinned mesh on the rig's character node (as TriggerRace finds it), which the combiner fills and AvatarController shows and hides.
	static GameObject Avatar(string name, IEnumerable<Comp> comps)
	{
		string rig = name + "/Monkey_REF:Monkey1", pelvis = rig + "/Monkey_REF:joint_Char/Monkey_REF:joint_Pelvis";
		string[] joints = { "ProjectileHandJoint", "LeftHandJoint", "RightHandJoint", "RightThumbJoint", "LeftThumbJoint", "CollectionJoint", "ChatBubbleJoint" };
		Comp custom = C("CustomAvatarController", joints.SelectMany(j => new object[] { j, "@" + pelvis + "/" + j }).ToArray());
		return Tree(name, new[] { O(name, comps.Concat(new[] { C("SkinnedMeshCombiner"), custom }).ToArray()), O(rig), O(rig + "/Monkey_REF:joint_Char", C("SkinnedMeshRenderer")) }.Concat(joints.Select(j => O(pelvis + "/" + j))).ToArray());
	}

	// Another player's avatar, and the local player's own slave (RoomManager.slaveAvatarPrefab), played from sync events; its visual
	// (rig and joints) is a prefab of its own, which the controller instantiates and destroys with it.
	// Its sounds and particles (those SlaveController plays) are the dependencies that the level waits for before it closes the loading screen.
	static GameObject SlaveAvatar()
	{
		return Tree("SlaveAvatar", O("SlaveAvatar", AvatarParts.Concat(new[] { C("SoundController", "SoundName", SlaveSounds.ToList()), C("ParticlesController", "PrefabParticles", new List<string> { "FX_SwimBubble" }),
			C("AvatarSyncEventReceiver"), C("AvatarInterpolator"), C("SlaveTutorial"), C("SlaveController", "AvatarVisualPrefab", Avatar("SlaveAvatarVisual", new[] { C("Animation") })) }).ToArray()));
	}
	static readonly string[] SlaveSounds = { "PF_FX_Swing", "PF_FX_Hook_Loop", "PF_FX_Zipline_Slide", "PF_FX_Water_Dive", "PF_FX_Water_Surface", "PF_FX_Spin", "PF_SFX_Hit_Generic", "PF_FX_Stomp", "PF_VO_Squeezed", "PF_FX_Wpn_Relic_Attack" };

	// The HUD that RoomManager, ServerManager and the avatar states reach through GameFlow.HUDWindow (kept across levels: GlobalHud moves to the kept UI folder).
	// It is hidden until a play level's loading screen closes (GameFlow.EnableLoadingScreen shows the HUD for play levels only).
	static readonly Obj[] Hud = new[]
	{
		O("GlobalHud", C("GlobalHud")),
		O("GlobalHud/FadeOutScreen", W("UIContainer", 0, 0, 800, 600, "Display", false)),
		O("GlobalHud/HUD", W("UIContainer", 0, 0, 800, 600, "Depth", 2, "TriggerTooltip", false, "Display", false), C("UIInputController"), C("HUDWindow", "InputController", "@GlobalHud/HUD", "GroupParty", "@GlobalHud/HUD/GroupParty",
			"InGameUIPlane0", "@GlobalHud/HUD/InGameUIPlane0", "InGameUIPlane1", "@GlobalHud/HUD/InGameUIPlane1", "FullScreenButtonHud", "@GlobalHud/HUD/FullScreenButton")),
		O("GlobalHud/HUD/9_loginInfoTemp", W("UILabel", 0, 580, 800, 20)),
		O("GlobalHud/HUD/ChatManager", C("ChatManager")),   // the chat log: the avatar's spawn starts its zone
		O("GlobalHud/HUD/GroupParty", W("UIContainer", 0, 40, 200, 200), C("UIParty")),
		// the HUD and the planes of the in-game labels cover the screen: the mouse over them is no tooltip, so what lies under them takes the clicks
		O("GlobalHud/HUD/InGameUIPlane0", W("UIContainer", 0, 0, 800, 600, "TriggerTooltip", false)),
		O("GlobalHud/HUD/InGameUIPlane1", W("UIContainer", 0, 0, 800, 600, "Display", false, "TriggerTooltip", false)),
		// the slash-command line (SlashCommands: its text field, inside the "SlashCommands" container that it finds by name), kept with the HUD
		O("GlobalHud/HUD/SlashCommands", W("UIContainer", 0, 560, 800, 30, "Display", false)),
		O("GlobalHud/HUD/SlashCommands/CommandLine", W("UITextField", 0, 0, 800, 30), C("SlashCommands")),
		// the window/full-screen switch: its icons by state (0 windowed, 1 full screen)
		O("GlobalHud/HUD/FullScreenButton", W("FullScreenButton", 680, 10, 30, 30, "NormalTexture", Icons(), "OnClickTexture", Icons(), "OnHoverTexture", Icons(), "InspectTexture", Icons())),
	}.Concat(Enumerable.Range(1, 4).SelectMany(PartyMember)).Concat(HudParts()).ToArray();

	static Texture2D[] Icons() { return new[] { new Texture2D(1, 1), new Texture2D(1, 1) }; }

	// One zone of the party panel (UIParty finds PlayerZone_1..4; UIPartyMember finds its parts by name, its number is the name's last digit).
	// Its first status texture is the render target of the member's portrait (UIParty.TakeSnapShot).
	static IEnumerable<Obj> PartyMember(int i)
	{
		string zone = "GlobalHud/HUD/GroupParty/PlayerZone_" + i + "/";
		yield return O(zone.TrimEnd('/'), W("UIContainer", 0, 50 * (i - 1), 200, 50), C("UIPartyMember", "PartyMemberStatusTextures", new Texture[] { new RenderTexture(128, 128, 16), new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) }));
		yield return O(zone + "1_FaceEdgeIcon" + i, W("UIButton", 0, 0, 40, 40));
		foreach (string label in new[] { "0_Bucket", "2_StatusIcon", "3_PlayerName", "4_HealthPoints" }) yield return O(zone + label, W("UILabel", 40, 0, 160, 20));
		yield return O(zone + "5_HealthMeterOff", W("UILabel", 40, 20, 160, 10), C("UITransitionHandler"));
		foreach (string texture in new[] { "6_PlayerIconSnapShot", "8_PlayerStatus" }) yield return O(zone + texture, W("UITexture", 0, 0, 40, 40));
		yield return O(zone + "7_StatusEffectZone", W("UIContainer", 40, 30, 160, 20), C("UIStatusEffectZone"));
	}

	static void AddPlayScenes(Dictionary<string, Obj[]> scenes)
	{
		AddPlayLibrary();
		// the HUD is there before the first level loads (ServerManager.LoadPlayLevel reaches it before ServerPlay), once the
		// connection's handlers exist (HUDWindow's toasters subscribe to them as it is made): it comes with the avatar editor
		scenes["MQGameAvatarEditor"] = scenes["MQGameAvatarEditor"].Concat(Hud).ToArray();
		scenes.Add("ServerPlay", new[]
		{
			// RoomManager joins the level's room, spawns the avatars from character.data and queues the sync events; SceneBuilder builds the level data
			O("RoomManager", C("RoomManager", "monkeyAvatarPrefab", MasterAvatar(), "slaveAvatarPrefab", Clickable(SlaveAvatar()))),
			O("SceneBuilder", C("SceneBuilder")),
			// the sync manager hands the queued sync events to their objects; it lives in the level folder, so each level brings its own
			O("SyncManager", C("SyncManager")),
			// the hoop groups of the level (HoopController registers with it)
			O("HoopsManager", C("HoopsManager")),
		}.Concat(PaperDoll()).ToArray());
	}

	// The level bundle's main asset (a LevelXMLBundle holding the level's XML) and the one enemy it places.
	static void AddPlayLibrary()
	{
		// the animation banks that SceneData has the AnimationBankManager load (placeholders; play waits for _Main and _Use): their clips
		// (the profiler clones' idle, the avatar states' clips) are empty clips (Prefabs.Animations.cs)
		foreach (string bank in new[] { "AnimationBank_Main", "AnimationBank_Use", "AnimationBank_EmoteBase", "AnimationBank_Emote1", "AnimationBank_Emote_Chicken01" })
			Player.AddResource("Animation/" + bank, Player.CreatePrefab(bank, go => go.AddComponent<picoLib.AnimationBank>().Animations = BankClips(bank)));
		Player.AddResource("Levels/LV_CRS_townsquare01", Player.CreatePrefab("LV_CRS_townsquare01", go =>
		{
			LevelXMLBundle level = go.AddComponent<LevelXMLBundle>();
			level.XML = Resources.Load<TextAsset>("LevelXML/LV_CRS_townsquare01");   // run/Resources/LevelXML
			level.UsedPrefabs = new List<string> { "Spawn point", "TerrainCubeGrass", "ENM_Hamster", "TRG_Cutscene", "TRG_Companion", "NPC_Elder", "COL_LostBanana", "PF_Portal", "SOC_GlobalEvent" }.Concat(LevelObjectPrefabs).ToList();
		}));
		// what every level loads besides its own objects (SceneBuilder: projectile and status-effect visuals, the icon banks; an enemy's life bar): placeholders
		foreach (string name in new[] { "COL_PRJ_DamageProjectile", "DamageSELV1", "FrozenSELV1", "ToxicSELV1", "StunSELV1", "SlowingSELV1", "EnemyLifeBar" })
			Player.AddResource("Level/" + name, Player.CreatePrefab(name, go => { }));
		foreach (string bank in new[] { "IconBank_Main", "IconBank_VGMT", "IconBank_Pets", "IconBank_Achievements" })
			Player.AddResource("Icons/" + bank, Player.CreatePrefab(bank, go => go.AddComponent<IconBank>().Name = bank));
		// the sounds and particles that a slave avatar plays (silent, blank placeholders) and the zone title menu that the HUD opens by name
		foreach (string sound in SlaveSounds) Player.AddResource("Sounds/" + sound, Tree(sound, Voice(sound)));
		Player.AddResource("Particles/FX_SwimBubble", Tree("FX_SwimBubble", O("FX_SwimBubble", C("ParticleScript"))));
		Player.AddResource("HUD/ZoneTitle", Tree("ZoneTitle", O("ZoneTitle", W("UIContainer", 0, 0, 800, 600)), O("ZoneTitle/Title", W("UITitle", 0, 40, 800, 60, "Content", new GUIContent()), C("UITransitionHandler", "Fade", true, "Duration", 3f))));
		// an enemy whose AIState components the server's AIState sync events enter and leave
		Player.AddResource("Level/ENM_Hamster", Player.CreatePrefab("ENM_Hamster", go =>
		{
			foreach (Comp c in AvatarParts.Concat(new[] { C("EnemyController", "onBounceDamageSound", ""), C("AIStateIdle"), C("AIStateMove", "MovementSpeed", 2f), C("AIStateWait"), C("AIStateHamsterAttack", "InTime", 0.2f, "LoopTime", 0.3f, "OutTime", 0.2f), C("HamsterController") }))
			{
				Component added = Add(go, c, "prefab ENM_Hamster");
				if (added != null) Set(added, c.Values, null);
			}
			PrefabLevelEditorInfo info = go.AddComponent<PrefabLevelEditorInfo>();
			info.Name = "Hamster";
			info.Tribe = TribeFilters.TribeType.General;
		}));
		AddTriggerPrefabs();
		AddQuestPrefabs();
		AddLevelObjectPrefabs();
		AddTravelPrefabs();
		AddSocialEventPrefab();
	}
}
