using UnityEngine;

namespace FollowCamDefines {
	/// <summary>
	/// Ordered from Lowest (0) to Highest (4), so priorities can be compared numerically.
	/// </summary>
	public enum FollowCamPriority
	{
		Lowest,
		Low,
		Medium,
		High,
		Highest
	}
	
	public enum FollowCamModes
	{
		Default,
		ZipDown,
		CrossBridge,
		Focused,
		InLauncher,
		CustomZone,
		CustomZoneInterp,
		NPC,
		NPCFAR,
		NPCTurnIn,
		Death,
		Idle,
		CrossBridgeClose,
		Benchmark,
		JumpUp,
		JumpDown,
		BalanceBalk,
		Sloping,
		Metamorphosis,
		Flying,
		Flying2,
		Flying3,
		Key,
		CannonBall,
		CutSceneCam,
		/// <summary>
		/// Count must stay last so it equals the number of modes, 25 here.
		/// </summary>
		Count
	}
}
