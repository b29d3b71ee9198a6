/*
 * Owns the follow camera and decides which camera settings it uses, and also runs a fading camera
 * shake and a shared screen fade. The instance registers itself in GameFlow and moves under the
 * permanent managers folder so it survives scene loads. Start creates the follow camera and
 * subscribes to player and level-change events. Callers push FollowCamInfo entries keyed by owner
 * into a stack sorted by priority, then by recency. UpdateCamInterpolation hands the top entry to
 * the follow camera whenever its settings change. The shake and the fade only advance when
 * UpdateCameraShake and UpdateFade are called again and again from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LitJson;

public class CameraManager : MonoBehaviour
{
	public GameObject FollowCamPrefab;
	public GameObject HouseEditCamPrefab;

	FollowCam _followCam;
	GameObject _houseEditCam;
	GameObject _followCamGO;

	/// <summary>
	/// Requesters that currently hold the screen dark. The fade to black starts when the first one
	/// is added, and the fade back starts only when the last one leaves. PlayCamFade checks
	/// Contains, so each requester appears at most once.
	/// </summary>
	private List<object> _fadeRequest = new List<object>();
	public delegate void FadeOverHandler(bool fade);
	/// <summary>
	/// Raised once a fade completes: true when the screen has reached full black, false when it has
	/// fully cleared.
	/// </summary>
	public event FadeOverHandler FadeOver;


	#region camera stack
	/// <summary>
	/// Orders entries by priority, highest first, and breaks ties by TimeAdded, newest first.
	/// Example: A (priority 2, added at 5 s), B (priority 2, added at 8 s) and C (priority 3) sort
	/// as C, B, A.
	/// </summary>
	public class FollowCamPrioritySorter : IComparer<FollowCam.FollowCamInfo>
	{
		//we want to sort the camera stack from greatest to lowest
		public virtual int Compare(FollowCam.FollowCamInfo a, FollowCam.FollowCamInfo b)
		{
			// try to sort by priority: in descending order (greatest value, lowest value)
			int result = ((int)b.Priority).CompareTo((int)a.Priority);
			if (result == 0)
			{
				//then sort by time added: in descending order (latest added first)
				result = b.TimeAdded.CompareTo(a.TimeAdded);
			} 
			return result;
		}
	}
	/// <summary>
	/// The camera stack. Index 0 is the active entry, as GetActiveCameraInfo returns it.
	/// AddFollowCamInfo keeps the list sorted and holds at most one entry per Owner.
	/// </summary>
	List<FollowCam.FollowCamInfo> _followCamList = new List<FollowCam.FollowCamInfo>();
	#endregion camera stack

	#region camera interpolation
	//variables
	FollowCam.FollowCamInfo _lastUpdateActiveCam = null;

	#endregion camera interpolation

	#region CTOR/DTOR

	#endregion CTOR/DTOR

    #region Unity Class inherited functions

    void Awake()
    {
        GameFlow.CameraManager = this;
		// Putting the manager under the DontDestroyOnLoad managers folder keeps it alive across
		// level loads.
		transform.parent = RoomManager.GetPermanentManagerFolder().transform;
    }

	void OnEnable()
	{
		// Registers again because OnDisable clears the GameFlow reference.
		GameFlow.CameraManager = this;
	}

	void OnDisable()
	{
		_camShakeDuration = 0.1f;
		GameFlow.CameraManager = null;
	}

	/// <summary>
	/// Zeroing the duration makes UpdateCameraShake do nothing in the new level until SetCamShake
	/// is called again.
	/// </summary>
	void OnChangeLevel()
	{
        _camShakeTime = 0;
        _camShakeDuration = 0;
	}

	public FollowCam GetFollowCam()
	{
		return _followCam;
	}
	public FollowCam.FollowCamInfo GetActiveCameraInfo()
	{
		// Returns null when the stack is empty.
		return _followCamList.Count > 0 ? _followCamList[0] : null;
	}
	public GameObject GetFollowCamGO()
	{
		return _followCamGO;
	}

	/// <summary>
	/// The follow camera only exists after this runs, so GetFollowCam returns null before then;
	/// UpdateCamInterpolation checks for that.
	/// </summary>
	void Start()
	{
		_followCamGO = (GameObject)GameObject.Instantiate(FollowCamPrefab, Vector3.zero, Quaternion.identity);
		if (_followCamGO != null)
		{
			_followCam = _followCamGO.GetComponent<FollowCam>();
			_followCamGO.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
		}

		GameFlow.PlayerInstantiated += PlayerInstantiated;
		GameFlow.OnChangeLevel += OnChangeLevel;
	}

	private void OnApplicationQuit()
	{
		// Unsubscribes from the static GameFlow events so they stop holding this instance when the
		// application quits.
		GameFlow.PlayerInstantiated -= PlayerInstantiated;
		GameFlow.OnChangeLevel -= OnChangeLevel;
	}

	#endregion

	#region Handle Player instantiation
	/// <summary>
	/// On true, tells the follow camera to initialise and then reapplies the top of the stack, or
	/// pushes the default setting if the stack is empty. On false, drops every entry and the last
	/// applied entry, so the next player starts from a clean stack.
	/// </summary>
	void PlayerInstantiated(bool isIntantiated)
	{
		if (isIntantiated)
		{
			GetFollowCam().SetInitializeCamera(true);
			UpdateCamInterpolation();
		}
		else
		{
			_followCamList.Clear();
			_lastUpdateActiveCam = null;
		}
	}

	/// <summary>
	/// Creates the house-edit camera on first use and reuses that instance afterwards. Returns null
	/// only if instantiation gave nothing.
	/// </summary>
	public HouseEditCam GetHouseEditorCam()
	{
		if (_houseEditCam == null)
		{
			_houseEditCam = (GameObject)GameObject.Instantiate(HouseEditCamPrefab, Vector3.zero, Quaternion.identity);
		}

		if (_houseEditCam != null)
		{
			return _houseEditCam.GetComponent<HouseEditCam>();
		}

		return null;
	}
	#endregion Handle Player instantiation


	#region shake camera routines

	/// <summary>
	/// Shake state: elapsed time, total duration, signed per-axis amplitudes in degrees, angular
	/// frequency in radians per second, and the index of the current full sine period.
	/// </summary>
	float _camShakeTime = 0;
	float _camShakeDuration = 0;
	float _camShakeIntensityYaw = 0;
	float _camShakeIntensityPitch = 0;
	float _camShakeIntensityRoll = 0;
	float _camShakeFrequency = 0;
	int _camShakeCycle = 0;

	/// <summary>
	/// Adds the shake on top of the camera's current orientation. It turns the transform by the
	/// computed angle along its up, right and forward directions in turn.
	/// </summary>
	public void UpdateCameraShake(Transform camTransform)
	{
		// A duration of 0 disables the shake, which also avoids dividing by zero in the ratio
		// below.
		if (_camShakeTime < _camShakeDuration && _camShakeDuration > 0)
		{
			_camShakeTime += Time.deltaTime;

			// Falls linearly from 1 to 0. Example: duration 2 s and elapsed 0.5 s give 0.75.
			float fadeOutRatio = (_camShakeDuration - _camShakeTime) / _camShakeDuration;

			// Counts completed sine periods. Example: frequency 4π rad/s (2 Hz) and elapsed 0.6 s
			// give 4π·0.6/2π = 1.2, so the cycle is 1. The axis signs are redrawn each time a new
			// period begins.
			int nextCycle = (int)(_camShakeFrequency * _camShakeTime / (2 * Mathf.PI));
			if (nextCycle != _camShakeCycle)
			{
				_camShakeCycle = nextCycle;

				// Mathf.Sign returns 1 for 0, so each amplitude keeps its magnitude and only gets
				// a random new sign.
				_camShakeIntensityYaw = _camShakeIntensityYaw * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
				_camShakeIntensityPitch = _camShakeIntensityPitch * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
				_camShakeIntensityRoll = _camShakeIntensityRoll * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
			}

			// Angle = fade × amplitude × sin(frequency × time). Example: amplitude 3, fade 0.75
			// and sine 1 give 2.25 degrees for this call.
			float rotateDgr = fadeOutRatio * _camShakeIntensityYaw * Mathf.Sin(_camShakeFrequency * _camShakeTime);
			camTransform.Rotate(camTransform.up * rotateDgr);

			rotateDgr = fadeOutRatio * _camShakeIntensityPitch * Mathf.Sin(_camShakeFrequency * _camShakeTime);
			camTransform.Rotate(camTransform.right * rotateDgr);

			rotateDgr = fadeOutRatio * _camShakeIntensityRoll * Mathf.Sin(_camShakeFrequency * _camShakeTime);
			camTransform.Rotate(camTransform.forward * rotateDgr);
		}
	}


	/// <summary>
	/// Only the debug stack print runs here; the shake and the fade are advanced by other callers.
	/// </summary>
	void Update()
	{
		//handle debug print
		UpdateDebugPrint();
	}

	/// <summary>
	/// Restarts from zero time and replaces any shake already running. All three axes get the same
	/// magnitude, each with its own random sign.
	/// </summary>
	public void SetCamShake(float duration, float intensity, float frequency)
	{
		_camShakeCycle = 0;
		_camShakeTime = 0;
		_camShakeDuration = duration;
		_camShakeFrequency = frequency;

		_camShakeIntensityYaw = intensity * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
		_camShakeIntensityPitch = intensity * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
		_camShakeIntensityRoll = intensity * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
	}

	#endregion

	#region fade screen routines
	/// <summary>
	/// _fadeStartTime is back-dated so a fade carries on from the current alpha. _blackScreenOn
	/// records the last completed state, not the target state.
	/// </summary>
	float _fadeStartTime = 0f;
	float _fadeLenght = 0f;
	bool _blackScreenOn = false;

	/// <summary>
	/// fadeIn true asks for black (alpha toward 1). A repeated fade-in by the same requester, or a
	/// fade-out by one not holding the screen, changes nothing except the UpdateFade call.
	/// </summary>
	public void PlayCamFade(bool fadeIn, object requester, float lenght = 0.5f)
	{
		// FadeIn
		if (fadeIn && !_fadeRequest.Contains(requester))
		{
			if (_fadeRequest.Count == 0)
			{
				// Marking the black state as not reached yet is what lets UpdateFade start
				// animating.
				_blackScreenOn = false;
				// Back-dating resumes from the visible alpha. Example: alpha 0.4 and length 0.5
				// give a start of now − 0.2, so UpdateFade computes 0.2/0.5 = 0.4 straight away.
				_fadeStartTime = Time.time - GameFlow.GlobalHud.FadeOutScreen.GetAlpha() * lenght;
				_fadeLenght = lenght;
				GameFlow.GlobalHud.FadeOutScreen.SetDisplay(true);
			}

			_fadeRequest.Add(requester);
		}
		// FadeOut
		else if (!fadeIn && _fadeRequest.Contains(requester))
		{
			_fadeRequest.Remove(requester);
			if (_fadeRequest.Count == 0)
			{
				// With no requests left, blackState becomes false and differs from this flag, so
				// UpdateFade starts lowering alpha.
				_blackScreenOn = true;
				// Example: alpha 0.6 and length 0.5 give a start of now − 0.2, so UpdateFade
				// yields 1 − 0.2/0.5 = 0.6 and keeps falling from there.
				_fadeStartTime = Time.time - (1f - GameFlow.GlobalHud.FadeOutScreen.GetAlpha()) * lenght;
				_fadeLenght = lenght;
			}
		}

		UpdateFade();
	}

	/// <summary>
	/// Must be called every frame while a fade runs. Alpha comes from elapsed time over the length,
	/// inverted when clearing. Once the recorded state matches whether any request is pending, it
	/// does nothing.
	/// </summary>
	public void UpdateFade()
	{
		bool blackState = _fadeRequest.Count > 0;
		if (_blackScreenOn != blackState)
		{
			float newAlpha = (Time.time - _fadeStartTime) / _fadeLenght;
			if (_fadeRequest.Count == 0)
			{
				newAlpha = 1f - newAlpha;
			}
			newAlpha = Mathf.Clamp(newAlpha, 0f, 1f);
			GameFlow.GlobalHud.FadeOutScreen.SetAlpha(newAlpha);

			// The clamp guarantees an exact 0 or 1 once the full length has elapsed. Only then is
			// the state committed, FadeOver raised, and the overlay hidden after a clear.
			if ((newAlpha == 0 && !blackState) || (newAlpha == 1 && blackState))
			{
				_blackScreenOn = blackState;
				if (FadeOver != null)
				{
					FadeOver(_blackScreenOn);
				}
				if (!_blackScreenOn)
				{
					GameFlow.GlobalHud.FadeOutScreen.SetDisplay(false);
				}
			}
		}
	}

	#endregion fade screen routines

	#region handle active camera
	/// <summary>
	/// Ignores null entries and entries without an owner. Any entry from the same owner is
	/// replaced, and the new one is stamped, re-sorted and reapplied. A re-added entry goes ahead
	/// of others with equal priority because its TimeAdded is the newest.
	/// </summary>
	public void AddFollowCamInfo(FollowCam.FollowCamInfo followCamInfo)
	{
		if (followCamInfo != null && followCamInfo.Owner != null)
		{
			for (int i = 0; i < _followCamList.Count; ++i)
			{
				if (_followCamList[i].Owner == followCamInfo.Owner)
				{
					_followCamList.RemoveAt(i);
					break;
				}
			}

			followCamInfo.TimeAdded = Time.time; //for internal sort only
			_followCamList.Add(followCamInfo);

			//here we need to resort the cam classes,
			//but even if the target was found we cannot just remove it and add it (move up the stack)
			//because we cannot know if it has been requested twice in a row (indicating we need to interpolate)
			_followCamList.Sort(new FollowCamPrioritySorter());
			UpdateCamInterpolation();
		}
	}

	/// <summary>
	/// Removes the one entry for this owner, if there is one, and then reapplies the top. If the
	/// stack becomes empty while a player exists, the default setting is pushed.
	/// </summary>
	public void RemoveFollowCamInfo(object owner)
	{
		if (owner != null)
		{
			for (int i = 0; i < _followCamList.Count; ++i)
			{
				if (_followCamList[i].Owner == owner)
				{
					_followCamList.RemoveAt(i);
					break;
				}
			}

			UpdateCamInterpolation();
		}
	}

	/// <summary>
	/// Compares the top entry field by field with the last applied one, so pushing identical
	/// settings again does not restart the interpolation.
	/// </summary>
	public void UpdateCamInterpolation()
	{
		if (GetFollowCam() != null)
		{
			if(_followCamList.Count > 0)
			{
				// If the top entry is the very object applied last time, every comparison is
				// equal, so changing its fields in place triggers nothing here.
				if (_lastUpdateActiveCam == null ||
				    _lastUpdateActiveCam.InterpolationTime != GetActiveCameraInfo().InterpolationTime ||

				    _lastUpdateActiveCam.Settings.PitchAngle != GetActiveCameraInfo().Settings.PitchAngle ||
				    _lastUpdateActiveCam.Settings.YawAngle != GetActiveCameraInfo().Settings.YawAngle ||
				    
				    _lastUpdateActiveCam.Settings.WidthOffset != GetActiveCameraInfo().Settings.WidthOffset ||
				    _lastUpdateActiveCam.Settings.HeightOffset != GetActiveCameraInfo().Settings.HeightOffset ||
				    
				    _lastUpdateActiveCam.Settings.MaxOffsetX != GetActiveCameraInfo().Settings.MaxOffsetX ||
				    _lastUpdateActiveCam.Settings.MaxOffsetY != GetActiveCameraInfo().Settings.MaxOffsetY ||
				    _lastUpdateActiveCam.Settings.Distance != GetActiveCameraInfo().Settings.Distance ||
				    _lastUpdateActiveCam.Target != GetActiveCameraInfo().Target)
				{
					_lastUpdateActiveCam = GetActiveCameraInfo();
					GameFlow.Log(string.Format("CAMERA: first cam interpolation in the list (the one that is used) has the following parameters: {0}", GetActiveCameraInfo().ToString()));
					GetFollowCam().InitializeCamInterpolation(GetActiveCameraInfo());
				}
			}
			else if(GameFlow.Player != null)
			{
				//if nothing is left on the stack, GO OUTSIDE
				AddFollowCamInfo(GetFollowCam().GetDefaultCamSetting());
			}
		}
	}

	/// <summary>
	/// One-shot: clearing the flag makes each request log the stack once, with the active entry
	/// first.
	/// </summary>
	public void UpdateDebugPrint()
	{
		if (GameFlow.DebugToolsManager && GameFlow.DebugToolsManager.PrintCameraStack)
		{
			GameFlow.DebugToolsManager.PrintCameraStack = false;
			GameFlow.Log("CAMERA: stack print START -------------------------------------");
			foreach (FollowCam.FollowCamInfo followCamInfo in _followCamList)
			{
				GameFlow.Log(string.Format("{0}", followCamInfo.ToString()));
			}
			GameFlow.Log("CAMERA: stack print END -------------------------------------");
		}
	}
	#endregion handle active camera
}
