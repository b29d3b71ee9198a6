/*
 * Drives an enemy's aggro move. Start builds three events (AggroIn, AggroWait, AggroOut) and hands
 * them, with the in and out speeds, to an AI_State_Aggro. It then registers this component so the
 * state can call back the same-named methods below. SetOtherParams supplies the start and end
 * points. Each frame Execute reads the state's position and eases the transform toward it one axis
 * at a time.
 */
using UnityEngine;

[AddComponentMenu("Characters/Controllers/States/AIStateAggro")]
public class AIStateAggro : AIState
{
	[MQConstant()]
	public float AggroInSpeed;
	[MQConstant()]
	public float AggroOutSpeed;
	[MQConstant()]
	public float AggroWaitTime;
	
	public AnimationClip AggroInAnim;
	public AnimationClip AggroWaitAnim;
	public AnimationClip AggroOutAnim;
	
	public string AggroInSound;
	public string AggroOutSound;
	
	/// <summary>
	/// Per-axis spring velocity, passed by ref to CriticallyDampedSpring1D so it carries over from
	/// one frame to the next.
	/// </summary>
	private vector3 _dampingVelocity = new vector3(0, 0, 0);

	public AI_State_Aggro State
	{
		get
		{
			return (AI_State_Aggro)_state;
		}
	}

	public override void Start()
	{		
		base.Start();
		
		_animationController.AddAnim(AggroInAnim, "AggroIn", WrapMode.Loop);
		_animationController.AddAnim(AggroWaitAnim, "AggroWait", WrapMode.Loop);
		_animationController.AddAnim(AggroOutAnim, "AggroOut", WrapMode.Loop);
		
		// Only the wait step has a nonzero time, AggroWaitTime; the in and out steps are given 0.
		AIDataEvent[] data =
		{
			new AIDataEvent(0, "AggroIn"),
				new AIDataEvent(AggroWaitTime, "AggroWait"),
				new AIDataEvent(0, "AggroOut")
		};
		_state = new AI_State_Aggro(data, AggroInSpeed, AggroOutSpeed);
		
		State.Observers.Add(this);		
	}

	public override void Execute()
	{
		vector3 currentPosition = State.CurrentPosition;

 		// When the state gives no position, the transform and facing are left untouched this
 		// frame.
 		if( currentPosition != null) 
		{
			vector3 oldPosition = new vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
			vector3 targetPosition = new vector3(State.CurrentPosition);
			vector3 newPosition = new vector3(0, 0, 0);
			
			// One fixed smoothing constant, shared by all three axes.
			float smoothTime = 200.0f;
			
			MathUtils.CriticallyDampedSpring1D(smoothTime, oldPosition.x, targetPosition.x, ref _dampingVelocity.x, ref newPosition.x, Time.deltaTime);
			MathUtils.CriticallyDampedSpring1D(smoothTime, oldPosition.y, targetPosition.y, ref _dampingVelocity.y, ref newPosition.y, Time.deltaTime);
			MathUtils.CriticallyDampedSpring1D(smoothTime, oldPosition.z, targetPosition.z, ref _dampingVelocity.z, ref newPosition.z, Time.deltaTime);
			
			gameObject.transform.position = new Vector3(newPosition.x, newPosition.y, newPosition.z);

			_enemyController.ForceDirectionX = State.Direction;
		}
	}

	/**
	 *	OVERRIDE FUNCTIONS
	 **/	

	//args are start vector and end vector to move to

	public override void SetOtherParams(System.Collections.Generic.List<string> args)
	{
		// With fewer than six values this call leaves the state alone, and values past the sixth
		// are ignored. The order is start x, y, z, then end x, y, z.
		if(args.Count >= 6)
		{
			vector3 start_vec = new vector3(BundledXML.ParseFloat(args[0]), BundledXML.ParseFloat(args[1]), BundledXML.ParseFloat(args[2]));
			vector3 end_vec = new vector3(BundledXML.ParseFloat(args[3]), BundledXML.ParseFloat(args[4]), BundledXML.ParseFloat(args[5]));
			State.Init(start_vec, end_vec);
		}
	}

	/**
	 *	AI FUNCTIONS									>>Called in AI_Data_Event's data
	 **/	

	public void AggroIn()
	{
		_animationController.CrossFade("AggroIn", 0.1f);
		_soundController.PlaySound(AggroInSound, transform, -1, true);
	}

	public void AggroWait()
	{
		_animationController.CrossFade("AggroWait", 0.1f);
	}

	public void AggroOut()
	{
		_animationController.CrossFade("AggroOut", 0.1f);
		_soundController.PlaySound(AggroOutSound, transform, -1, true);
	}
}
