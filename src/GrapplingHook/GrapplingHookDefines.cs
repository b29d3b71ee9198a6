using UnityEngine;

namespace GrapplingHook {
	/// The client cannot differentiate between the inactive and the deploy
	/// transitions. The possibility that one get deleted before the other
	/// can be visible on the client exists, if latency is present.
	/// We add an intermediary state to treat it right away.
	public enum GrapplingHookStatus {
       /// <summary>
       /// Values are set explicitly so DEPLOY_PENDING (1) can sit between INACTIVE and DEPLOY (3)
       /// without moving the others.
       /// </summary>
       GRAPPLING_STATUS_INACTIVE = 0,
		GRAPPLING_STATUS_DEPLOY_PENDING = 1,
		GRAPPLING_STATUS_SWING = 2,
        GRAPPLING_STATUS_DEPLOY = 3,
        GRAPPLING_STATUS_RETRACT = 4
    }
	
	/// <summary>
	/// Explicit values 0 to 2; keep them fixed if other code stores or compares the raw number.
	/// </summary>
	public enum HookHitStatus{
	 	HOOK_HIT_NOTHING = 0,
        HOOK_HIT_INVALID = 1,
        HOOK_HIT_VALID = 2
    }
}
