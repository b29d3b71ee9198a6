/*
 * Patrols an enemy between two offsets around its position. Start collapses offsets that lie on
 * the same side, then derives a signed travel span and a leg duration. From these it builds an
 * AI_State_Patrol that alternates idle pauses and move legs. Each frame, Execute follows the
 * state's position through a critically damped spring and copies the state's direction into the
 * enemy controller. It also keeps the idle or patrol clip in step with the current event. Level
 * data supplies a position through SetOtherParams, and gizmos draw the offsets in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Characters/Controllers/States/AIStatePatrol")]
public class AIStatePatrol : AIState
{
	[MQ] public Vector2 Patrol1;
	[MQ] public Vector2 Patrol2;

	[MQConstant] public int SinusPathNbHalfPeriod;
	[MQConstant] public float MovementSpeed;
	[MQConstant] public float IdleDurationAtTurnAround;
	[MQConstant] public float DetectionRange; 
	[MQConstant] public float MinimumRange;
	[MQConstant] public float MinimumTimeBeforeDetection;
	[MQConstant] public float MaximumYDifferenceOnDetection;
	[MQConstant] public bool RayCastDetection;
	[MQConstant] public bool DetectOnlyInPatrolZone;
	[MQConstant] public float PatrolZoneSizeOffset;
	
	public AnimationClip PatrolAnim;
	public AnimationClip IdleAnim;

	private vector3 _dampingVelocity = new vector3(0, 0, 0);

	public AI_State_Patrol State { get { return (AI_State_Patrol)_state; } }

	public override void Start()
	{
		base.Start();

		// If both x offsets lie on the same side of zero, only the farther one is kept and the
		// other is zeroed. For example, 3 and 5 become 5 and 0.
		if ((Patrol1.x > 0 && Patrol2.x > 0) ||
			(Patrol1.x < 0 && Patrol2.x < 0))
		{
			Patrol1.x = (Patrol1.x > 0 ? Mathf.Max(Patrol1.x, Patrol2.x) : Mathf.Min(Patrol1.x, Patrol2.x));
			Patrol2.x = 0;
		}

		if ((Patrol1.y > 0 && Patrol2.y > 0) ||
			(Patrol1.y < 0 && Patrol2.y < 0))
		{
			Patrol1.y = (Patrol1.y > 0 ? Mathf.Max(Patrol1.y, Patrol2.y) : Mathf.Min(Patrol1.y, Patrol2.y));
			Patrol2.y = 0;
		}

		// After collapsing, the offsets sit on opposite sides or one is zero, so their absolute
		// values add up to the span. The sign is positive when Patrol1 is larger. For example, 4
		// and -2 give +6.
		float dirX = (Mathf.Abs(Patrol1.x) + Mathf.Abs(Patrol2.x)) * (Patrol1.x > Patrol2.x ? 1 : -1);
		float dirY = (Mathf.Abs(Patrol1.y) + Mathf.Abs(Patrol2.y)) * (Patrol1.y > Patrol2.y ? 1 : -1);
		// Seconds per move leg. For example, a span of (6, 8) has length 10, which takes 2 s at
		// speed 5. A MovementSpeed of zero makes the float division give infinity, or NaN when the
		// span is also zero.
		float time = new Vector2(dirX, dirY).magnitude / MovementSpeed;

		// Two idle pauses alternate with two move legs of equal length. The closing event is named
		// Attack and has zero duration.
		_state = new AI_State_Patrol(new AIDataEvent[]
		{
			new AIDataEvent(IdleDurationAtTurnAround, "Idle"),
			new AIDataEvent(time, "Move"),
			new AIDataEvent(IdleDurationAtTurnAround, "Idle2"),
			new AIDataEvent(time, "Move2"),
			new AIDataEvent(0, "Attack")
		}, dirX, dirY, SinusPathNbHalfPeriod);
		State.Observers.Add(this);

		_animationController.AddAnim(PatrolAnim, "Patrol", WrapMode.Loop);
		_animationController.AddAnim(IdleAnim, "Idle", WrapMode.Loop);
		// The idle clip is shown first, matching the first event.
		_animationController.CrossFade("Idle", 0.1f);
	}

	public override void Execute()
	{
		vector3 oldPos = new vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
		vector3 newPos = State.GetCurrentPosition();
		vector3 targetPos = new vector3(0.0f, 0.0f, 0.0f);
		float omega = 200.0f;
		MathUtils.CriticallyDampedSpring1D(omega, oldPos.x, newPos.x, ref _dampingVelocity.x, ref targetPos.x, Time.deltaTime);
		MathUtils.CriticallyDampedSpring1D(omega, oldPos.y, newPos.y, ref _dampingVelocity.y, ref targetPos.y, Time.deltaTime);
		MathUtils.CriticallyDampedSpring1D(omega, oldPos.z, newPos.z, ref _dampingVelocity.z, ref targetPos.z, Time.deltaTime);
		gameObject.transform.position = new Vector3(targetPos.x, targetPos.y, targetPos.z);

		// The state's direction overwrites the enemy's facing on every frame.
		_enemyController.ForceDirectionX = State.GetDirection();

		ManageAnimation();
	}

	protected virtual void ManageAnimation()
	{
		// It cross-fades only when the wanted clip isn't already playing, so calling this every
		// frame doesn't restart the fade. Events not listed here, such as Attack, leave the
		// current clip untouched.
		switch (State.CurrentEventName)
		{
			case "Idle":
			case "Idle2":
				{
					if (!_animationController.IsPlaying("Idle"))
						_animationController.CrossFade("Idle", 0.1f);
				}
				break;
			case "Move":
			case "Move2":
				{
					if (!_animationController.IsPlaying("Patrol"))
						_animationController.CrossFade("Patrol", 0.1f);
				}
				break;
		}
	}

	// given by the level data
	public override void SetOtherParams(List<string> args)
	{
		// Only the first three entries are read. With fewer entries, Init is not called.
		if (args.Count >= 3)
		{
			State.Init(new vector3(BundledXML.ParseFloat(args[0]), BundledXML.ParseFloat(args[1]), BundledXML.ParseFloat(args[2])));
		}
	}

	/// <summary>
	/// Draws the patrol segment and each offset from the current position, using the values after
	/// Start's collapsing.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.color = new Color(0.5f, 0.5f, 1.0f);
		Gizmos.DrawLine(transform.position + new Vector3(Patrol1.x, Patrol1.y), transform.position + new Vector3(Patrol2.x, Patrol2.y));
		Gizmos.color = new Color(0.25f, 0.25f, 1.0f);
		Gizmos.DrawLine(transform.position, transform.position + new Vector3(Patrol1.x, Patrol1.y));
		Gizmos.color = new Color(0.0f, 0.0f, 0.75f);
		Gizmos.DrawLine(transform.position, transform.position + new Vector3(Patrol2.x, Patrol2.y));
	}
}
