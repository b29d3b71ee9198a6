/*
 * Squashes and then springs BounceJoint's Y scale over Duration seconds after DoProceduralBounce.
 * LateUpdate advances normalized time from 0 to 1.25. The first 0.25 dips the scale by up to
 * AmplitudeDown with a half sine. The rest is a damped sine whose peak ComputeParameters scales to
 * AmplitudeUp. Bouncing advances only while _bounceEnabled, which the visibility callbacks toggle.
 */
using System;
using UnityEngine;

public class ProceduralBounce : MonoBehaviour
{
    public	GameObject	BounceJoint;
	
	public	float		AmplitudeUp		= 1.0f;				// Amplitude variation for rebounce
	public	float		AmplitudeDown	= 0.25f;			// Amplitude variation for pressure
	public	float		Duration		= 0.7f;				// Time of the transition
	
	/// <summary>
	/// The bounce ends past 1.25 normalized time, and the squash phase lasts 0.25. The attenuation
	/// term sets the decay rate of the rebound.
	/// </summary>
	private	float		_maxNormalizedTime			= 1.25f;
	private	float		_normalizedTimePressure		= 0.25f;
	private	float	 	_normalizedTimeAttenuation	= 0.6f;
	
	private	float		_amplitudeUpCoeff;
	private float		_normalizedTime;
	private bool		_bouncing = false;
	
	private	float		_startingScaleY;
	
	private bool		_bounceEnabled = true;
	
	public	void	Awake()
	{
		ComputeParameters();
		
		Renderer[]			childRenderers = GetComponentsInChildren<Renderer>();
		if (childRenderers != null && childRenderers.Length > 0)
		{
			// The first child renderer gets a RenderController that has this object as NotifyTo.
			RenderController	rc = (RenderController)childRenderers[0].gameObject.AddComponent(typeof(RenderController));
			rc.NotifyTo = gameObject;
		}
		
		_startingScaleY = BounceJoint.transform.localScale.y;

		_normalizedTime = 0.0f;
		_bouncing = false;
	}
	
	public	void	ComputeParameters()
	{
		//	Compute maximum amplitude of scale
		double	normalizedMax = Math.Atan(Math.PI*2.0f*_normalizedTimeAttenuation/3.0f)/(Math.PI*2.0f);
		_amplitudeUpCoeff = (float)(Math.Sin(Math.PI*2.0f*normalizedMax) * Math.Exp(-3.0f*normalizedMax/_normalizedTimeAttenuation));
		_amplitudeUpCoeff = AmplitudeUp / _amplitudeUpCoeff;
	}
	
	private	bool	ScaleVariationWithTime(out double scale)
	{
		if (_normalizedTime < _normalizedTimePressure)
		{
			// At the squash midpoint, t = 0.125, the default scale is 1 - 0.25 = 0.75.
			scale = 1 - AmplitudeDown * Math.Sin(Math.PI*_normalizedTime/(_normalizedTimePressure));
		}
		else
		{
			double	reboundTime = _normalizedTime - _normalizedTimePressure;
			scale =  1 + _amplitudeUpCoeff * Math.Sin(Math.PI*2.0*reboundTime) * Math.Exp(-3*reboundTime/_normalizedTimeAttenuation);
		}
				
		// Returns true past 1.25, and the scale computed for that frame is then discarded by the
		// reset.
		return _normalizedTime > _maxNormalizedTime;
	}
	
	public	void	LateUpdate()
	{
		if (_bouncing && _bounceEnabled)
		{
			// With Duration 0.7, time advances about 1.79 normalized units per second.
			_normalizedTime += Time.deltaTime * _maxNormalizedTime / Duration;
			
			double	scale;
			bool	bounced = ScaleVariationWithTime(out scale);
			if (bounced)
			{
				Reset();
			}
			else
			{
				BounceJoint.transform.localScale = new Vector3(BounceJoint.transform.localScale.x,
				                                               _startingScaleY * (float)scale,
				                                               BounceJoint.transform.localScale.z);
			}
		}
	}
	
	public	void	DoProceduralBounce()
	{
		// Requests made while a bounce runs are ignored. Because _bouncing stays true while the
		// object is invisible, requests are also ignored until OnBecameVisible resets it.
		if (_bouncing)
		{
			return;
		}

        // Recomputing here makes changes to AmplitudeUp take effect on the next bounce.
        ComputeParameters();

		_bouncing = true;
		_normalizedTime = 0.0f;
		BounceJoint.transform.localScale = new Vector3(BounceJoint.transform.localScale.x,
		                                               _startingScaleY,
		                                               BounceJoint.transform.localScale.z);
	}
	
	public	void	Reset()
	{
		_bouncing = false;
		_normalizedTime = 0.0f;
		// Back to base position
		BounceJoint.transform.localScale = new Vector3(BounceJoint.transform.localScale.x,
		                                               _startingScaleY,
		                                               BounceJoint.transform.localScale.z);
	}
	
	private void OnBecameVisible()
	{
        _bounceEnabled = true;
		// Reset drops any bounce that was interrupted while invisible instead of resuming it
		// partway through.
		Reset();
	}
	
	private	void OnBecameInvisible()
	{
		_bounceEnabled = false;
	}
}
