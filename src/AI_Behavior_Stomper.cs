/// <summary>
/// Plays one timed stomp. Update shows "Hit" while elapsed time is within attackTime, returns false
/// as soon as attackTime is exceeded, and bombs once when elapsed time first passes impactTime.
/// Start records the start time and re-arms the bomb. If impactTime is not below attackTime, the
/// bomb never fires.
/// </summary>
public class AI_Behavior_Stomper : AI_Behavior
{
	private float _behaviorStartTime;
	private float attackTime;
	private float impactTime;
	private bool damageApplied;

	public AI_Behavior_Stomper(float attackTime, float impactTime)
	{
		this.attackTime = attackTime;
		this.impactTime = impactTime;
	}

	public override void Start(AIProcessData aiData, float startTime, string[] args)
	{
		_behaviorStartTime = startTime;
		LogFacade.debug("Stomper.Start startTime=" + startTime);
		damageApplied = false;
	}

	public override bool Update(AIProcessData aiData, float clockTime)
	{
		float dt = clockTime - _behaviorStartTime;
		if (dt >= 0f && dt <= attackTime)
		{
			aiData.Intern_AnimName = "Hit";
		}
		else if (dt > attackTime)
		{
			return false;
		}
		if (dt > impactTime && !damageApplied)
		{
			damageApplied = true;
			aiData.services.bomb(aiData.Intern_Dir);
		}
		return true;
	}

	public override void Stop(AIProcessData aiData)
	{
	}
}
