// The start: the scene of the Monkey Blast minigame, MonkeyBlaster (the portal's interaction loads it):
// the game's manager and the scene's objects that it and the states find (the monkey and its states, the
// cannon, the ground blocks that the level creator moves ahead of the camera, the follow camera), and the
// object that opens the game's HUD menu (MonkeyBlastHud, built with the menus).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	// The monkey's animations that the states play and time (placeholder clips: no curves, only their length).
	static AnimationClip[] MonkeyBlastClips()
	{
		var lengths = new Dictionary<string, float> { ["Idle02"] = 1f, ["LauncherIN01"] = 0.5f, ["LauncherLoop01"] = 1f, ["LauncherSplat01"] = 0.5f,
			["MiniGameBestScore"] = 1f, ["LauncherStop01_OUT"] = 1f, ["LauncherSlide01_OUT"] = 1f, ["Jetpack01"] = 1f };
		return lengths.Select(l => new AnimationClip { name = l.Key, length = l.Value, wrapMode = WrapMode.Once }).ToArray();
	}

	// A ground block: 25 long, its top at y = 0; the monkey bounces on it (the ground keeps part of the speed of each impact).
	static Obj GroundBlock(string name, float x)
	{
		return O("Ground/" + name, C("BoxCollider", "size", new Vector3(25f, 2f, 10f), "center", new Vector3(0f, -1f, 0f)),
			C("GroundController", "_horizontalBoostVelocityMultiplier", 0.8f, "_verticalBoostVelocityMultiplier", 0.3f), C("Transform", "position", new Vector3(x, 0f, 0f)));
	}

	static void AddMonkeyBlasterScenes(Dictionary<string, Obj[]> scenes)
	{
		// the camera manager of the init scene (kept with the managers): its follow camera is the level's camera, which a portal's label
		// is placed by and which the portal to the game turns off as the game's scene loads; the house editor's camera, which the housing editor asks for
		scenes["ServerInit"] = scenes["ServerInit"].Concat(new[] { O("CameraManager", C("CameraManager", "FollowCamPrefab", Tree("FollowCam",
			O("FollowCam", C("Camera"), C("AudioListener"), C("GlowEffect"), C("ShockwaveFX"), C("FollowCam")), O("FollowCam/ObjectiveTracker", C("SkinnedMeshRenderer")), O("FollowCam/ObjectiveTracker/PlanePointerJoint"),
			O("FollowCam/CompasMeter", C("MeshRenderer"))), "HouseEditCamPrefab", Tree("HouseEditCam", O("HouseEditCam", C("Camera"), C("HouseEditCam"))))) }).ToArray();
		const float z = 1.48f;   // the plane the monkey flies in (MonkeyManager keeps it there)
		scenes.Add("MonkeyBlaster", new[]
		{
			O("MonkeyBlastManager", C("MonkeyBlastManager", "Monkey", "@Monkey", "Cannon", "@Cannon", "Jetpack", "@Monkey/Jetpack", "DynamicGroundCreator", "@Ground", "followCamera", "@FollowCam",
				"MonkeyFX", new[] { Tree("FX_JetPack", O("FX_JetPack")), Tree("FX_JetBoost", O("FX_JetBoost")), Tree("FX_JetPackOff", O("FX_JetPackOff")) })),
			O("MonkeyBlastInitUI", C("MonkeyBlastInitUI")),
			O("FollowCam", C("Camera"), C("AudioListener"), C("FollowCamScript", "InitialCameraPosition", new Vector3(0f, 2f, -10f))),
			O("Cannon", C("MinigameStateMachine"), C("CannonInputController", "CannonJointTransform", "@Cannon/Joint"), C("Transform", "position", new Vector3(0f, 0f, z))),
			O("Cannon/Joint"),
			O("Cannon/Joint/Tip", C("Transform", "localPosition", new Vector3(0f, 1.5f, 0f))),
			O("Monkey", C("Rigidbody"), C("BoxCollider", "size", new Vector3(0.5f, 1f, 0.5f), "center", new Vector3(0f, 0.5f, 0f)), C("Animation", "m_Animations", MonkeyBlastClips()),
				C("MinigameStateMachine"), C("MonkeyManager"),
				C("StateMonkeyIdle", "InitialPositionOfMonkey", new Vector3(-3f, 0f, z), "CannonJoint", "@Cannon/Joint", "FollowCamScript", "@FollowCam"),
				C("StateMonkeyJumpIntoCannon", "TipOfCannon", "@Cannon/Joint/Tip"), C("StateMonkeyReadyForLaunch", "TipOfCannon", "@Cannon/Joint/Tip"),
				C("StateMonkeyLaunched"), C("StateMonkeyJetpackActivate", "JetPackAnimationToPlay", "Jetpack01"), C("StateMonkeyFacePlant"), C("StateMonkeyHalted")),
			O("Monkey/Jetpack"),
			O("Ground", C("DynamicLevelCreator", "DefaultTemplatePrefab", "@Ground/Block0", "LibraryOfTemplatePrefabs", new object[] { "@Ground/Block1", "@Ground/Block2" }, "FollowCamTransform", "@FollowCam")),
			GroundBlock("Block0", 0f), GroundBlock("Block1", 25f), GroundBlock("Block2", 50f),
		});
	}
}
