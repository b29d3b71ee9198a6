/*
 * Monkey state while it sits in the cannon and the player charges the shot. Execute slides the
 * monkey onto the cannon tip and keeps it turned with the cannon joint. Holding Space charges a
 * power value along a sine curve shown in the HUD; releasing it records a perfect launch if the
 * power is near the maximum and queues StateMonkeyLaunched. Out turns the charged power and the
 * cannon angle into the rigidbody velocity, starts music and the launch sound, and spends a play
 * token.
 */
using UnityEngine;

public class StateMonkeyReadyForLaunch : MonkeyBlastState
{
	[SerializeField]
	private float _minimumVelocity										= 1f;
	
	[SerializeField]
	private float _maximumVelocity										= 35f;
	
	[SerializeField]
	private float _velocityMultiper										= 0.5f;
	
	public Transform TipOfCannon;
	
	[UnityEngine.SerializeField]
	private bool _alwaysUseMaxVelocity									= false;
	
	/// <summary>
	/// Launch speed set by charging; it is 20 until the first charge and is replaced by the maximum
	/// when _alwaysUseMaxVelocity is set.
	/// </summary>
	private float _hypotenuse											= 20f;

	public SfxVfxPair smallVelocityFx;
	public SfxVfxPair mediumVelocityFx;
	public SfxVfxPair maxVelocityFx;
	
	public float perfectLaunchTolerance = 0.05f;
	private bool _reachedHighestVelocity								= false;
	private Animation _animation;
	private float _finalInterp;
	private Vector3 _fromPosition;

    private float _startPowerUpTime;

	private CannonInputController cannonInputController					= null;
	
	public override void In ()
	{
		base.In();
		
		_animation = GetComponent<UnityEngine.Animation>();
		_animation.wrapMode = WrapMode.Loop;
		// Zero marks the start of both the slide and the charge, so both restart each time the
		// state is entered.
		_finalInterp = 0.0f;
		_startPowerUpTime = 0.0f;
	
		cannonInputController = MonkeyBlastManager.Instance.Cannon.GetComponent<CannonInputController>();
		
		if (MonkeyBlastManager.MonkeyBlastHUDWindow != null)
		{
			MonkeyBlastManager.MonkeyBlastHUDWindow.UpdatePowerMeter(0f, 0f, 0f);
			MonkeyBlastManager.MonkeyBlastHUDWindow.DisplayReadyForLaunchUI();
		}
		
		MonkeyBlastManager.Instance.ShutdownJetpack();
	}
	
	public override void Execute ()
	{
		if (_finalInterp == 0.0f)
		{
			_fromPosition = transform.position;
		}
		// Moves 5 × deltaTime of the way from the position captured at entry toward the cannon
		// tip. At 60 frames per second each step adds about 0.083, so the monkey reaches the tip
		// after 12 frames and follows it afterwards.
		_finalInterp += 5.0f * Time.deltaTime;
		if (_finalInterp > 1.0f)
		{
			_finalInterp = 1.0f;
		}
		Vector3 newPos = _finalInterp * TipOfCannon.position + (1.0f - _finalInterp) * _fromPosition;
		transform.position = newPos;
		
		if (Input.GetKey(KeyCode.Space) || 
			Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)
		{			
            if (_startPowerUpTime == 0.0f)
            {
                _startPowerUpTime = Time.time;
            }
            // The seconds held since charging began feed calcVelocity, so the value rises and
            // falls while Space stays down.
            float x = Time.time - _startPowerUpTime;
            _hypotenuse = calcVelocity(x, _velocityMultiper, _minimumVelocity, _maximumVelocity);
			
			if (MonkeyBlastManager.MonkeyBlastHUDWindow != null)
			{
				MonkeyBlastManager.MonkeyBlastHUDWindow.UpdatePowerMeter(_hypotenuse, _maximumVelocity, _minimumVelocity);
			}

			RotateProjectileWithCannon();
		}
		else if (Input.GetKeyUp(KeyCode.Space) || 
			Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)
		{
            // With the default maximum of 35 and a tolerance of 0.05, any release at 34.95 or more
            // counts as perfect; this check runs before the test-mode override.
            if (_hypotenuse >= _maximumVelocity-perfectLaunchTolerance)
			{
				MonkeyBlastManager.Instance.ReportPerfectLaunch();
			}

			if (GameGlobals.MonkeyBlastTest > 0)
			{
                // go 100% if we are in testing mode
                _hypotenuse = _maximumVelocity;
				GameGlobals.MonkeyBlastTest_CannonBoostTimer = GameGlobals.MonkeyBlastTest_CannonBoostTime;
			}
			
            Debug.Log("Launching with a velocity of " + _hypotenuse + ", max=" + _maximumVelocity + ", maxWithTolerance=" + (_maximumVelocity-perfectLaunchTolerance));
			GetSM().ChangeState(typeof(StateMonkeyLaunched));			
		}
		else
		{
			RotateProjectileWithCannon();
		}
	}
	
	public override void Out ()
	{
		// Runs whenever the state is left, so leaving it fires the monkey with the current charge
		// and spends a play token.
		Transform cannonAxisTransform = cannonInputController.CannonJointTransform;
		
		float angleInRadians = cannonAxisTransform.rotation.eulerAngles.z * Mathf.Deg2Rad;

		if (_alwaysUseMaxVelocity)
		{
			_hypotenuse = _maximumVelocity;
		}

		// The angle is measured from straight up: 0 degrees fires vertically and 90 degrees along
		// +x. For example, 20 at 30 degrees gives vx 10 and vy about 17.3.
		float vx = _hypotenuse * Mathf.Sin(angleInRadians);
		float vy = _hypotenuse * Mathf.Cos(angleInRadians);

		rigidbody.velocity = new Vector3(vx, vy, 0);
		
		RotateProjectileWithCannon();
		MonkeyBlastManager.Instance.PlayMusic();
		PlayCannonFx( _hypotenuse );
		
		Analytics.MiniGame.OnRaceStart();
		MonkeyBlastManager.Instance.UseLimitedGamePlayToken();
	}
	
	private void PlayCannonFx( float velocity )
	{
		//Calculate where we are in the spectrum
		//Below max
		float ONE_THIRD = _maximumVelocity / 3f;
		float TWO_THIRD = ONE_THIRD * 2f;
		
		SfxVfxPair pair;
		
		//Play MAX FX
		if ( velocity > TWO_THIRD )
		{
			pair = maxVelocityFx;
		}
		//MEDIUM FX
		else if ( velocity > ONE_THIRD )
		{
			pair = mediumVelocityFx;
		}
		//SMALL FX
		else
		{
			pair = smallVelocityFx;
		}
		
		if ( pair == null ) 
			return;
			
		if ( pair.sfx != null )
		{
			PlaySound( pair.sfx, pair.volume );
		}
	}
	
	private void RotateProjectileWithCannon()
	{
		Transform cannonAxisTransform = cannonInputController.CannonJointTransform;
		
		// Sets the monkey's z angle to the negative of the cannon joint's z angle.
		transform.rotation = Quaternion.Euler(0f, 0f, +(-cannonAxisTransform.rotation.eulerAngles.z));
	}
	
	/// <summary>
	/// Alternative stepper that moves the charge by _velocityMultiper per call and reverses
	/// direction at either bound.
	/// </summary>
	private float calcVelocityOld()
	{
		float freq = _velocityMultiper;
		
		if (_hypotenuse >= _maximumVelocity)
		{
			_reachedHighestVelocity = true;
		}
		else if (_hypotenuse <= _minimumVelocity)
		{
			_reachedHighestVelocity = false;
		}
		
		if (_reachedHighestVelocity)
		{
			freq = -_velocityMultiper;
		}
		else
		{
			freq = _velocityMultiper;
		}

		return _hypotenuse += freq;
	}
    /// <summary>
    /// Maps held time onto min..max with a sine of 3x shifted by 1.5 radians. At x = 0 it gives
    /// almost exactly min, the peak at max comes near x ≈ 1.02 s, and the cycle repeats about every
    /// 2.09 s.
    /// </summary>
    private float calcVelocity(float x, float freqMult, float min, float max)
	{
		float heightOfSpectrum = max - min;
		
		float nottudoX = 3.0f*x;
		float sinX = 0.5f*Mathf.Sin(nottudoX - (1.5f)) + 0.5f;
		float valueForY = sinX*heightOfSpectrum;
		float returnValue = valueForY + min;
		return returnValue;
	}
}
