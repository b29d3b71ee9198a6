/*
 * Plays the Cutscene on the same GameObject once this component starts. Keyframes are sorted by
 * StartTime and run one at a time, each in a new coroutine. That coroutine waits until the
 * keyframe's StartTime, hands every action its duration, then starts the coroutine for the next
 * keyframe. Player input and some HUD elements can be locked at the start and are released after
 * the latest EndTime. A single owner object is shared by all camera actions of this cutscene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CutsceneActionTypes.ActionTypes;

[AddComponentMenu("Miscellaneous/CutsceneController")]
public class CutsceneController : MonoBehaviour {
	Cutscene _cutscene;
	List<Keyframe> _sortedKeyframes;
	List<Keyframe> _simultaneousKeyframes;
	List<CutsceneAction> _cameraActions;

	float _delta, _deltaUntilEnd, _startTime, _endTime;
	int _count;
	float _cutsceneLength;
	
	FollowCam _followCam;
	Camera _cutsceneCam;
	Object _cameraOwner;
	
	void Start() {
		_cutscene = GetComponent<Cutscene>();
		
		_cutsceneLength = _cutscene.Timeline.Duration;
		
		_sortedKeyframes = _cutscene.Timeline.Keyframes.OrderBy(e => {return e.StartTime;}).ToList();
		
		_cameraActions = new List<CutsceneAction>();
		
		// The timeline needs at least one keyframe; an empty list makes this index throw.
		_delta = _sortedKeyframes[_count].StartTime;
		// Serves only as an identity handed to camera actions and their ResetCamera.
		_cameraOwner = new Object();
		
		if (_cutscene.DisablePlayerControl) {
			GameObject player = GameFlow.Player;
			InputController playerScript = player.GetComponent<InputController>();
			// The same controller is passed here and in EnableDisabledPlayer's release calls.
			playerScript.BlockInput(true, this);
			GameFlow.HUDWindow.InteractionKey.LockDisplay(true, this);
			GameFlow.HUDWindow.UISpecialItemDisplay.SkipToSpecialItemMenu();
			GameFlow.HUDWindow.UILevelUp.Hide(true);
			Debug.Log ("disabling player control");
		}
		
		StartCoroutine(PlayCutscene(_delta));
	}
	
	IEnumerator PlayCutscene(float seconds) {
		if (_count == 0) {
			yield return(new WaitForSeconds(_sortedKeyframes[_count].StartTime)); //Yields until the beginning of keyframe at index "_count".
		}
		else {
			yield return(new WaitForSeconds(_sortedKeyframes[_count].StartTime - _sortedKeyframes[_count-1].StartTime)); //Yields until the beginning of keyframe at index "_count".
		}
		
		_simultaneousKeyframes = _sortedKeyframes.FindAll(x => (x.StartTime == _startTime));
		
		Debug.Log ("_simultaneousKeyframes: " + _simultaneousKeyframes);
		
		Debug.Log ("_simultaneousKeyframes.Count: " + _simultaneousKeyframes.Count);
		
		_delta = _sortedKeyframes[_count].EndTime - _sortedKeyframes[_count].StartTime; //Calculates the duration of keyframe at index "_count".
		
		// Measured to the EndTime of the keyframe that starts last, which need not end last. With
		// keyframes 0–4 and 2–3, the first gets 3 - 0 = 3, so its camera request is removed after
		// 3 s.
		_deltaUntilEnd = _sortedKeyframes[_sortedKeyframes.Count - 1].EndTime - _sortedKeyframes[_count].StartTime;
		
		_startTime = _sortedKeyframes[_count].StartTime; //Sets the _startTime for the next keyframe. This is used to find all keyframes that have the same starting time.
		_endTime = _sortedKeyframes[_count].EndTime;
		
		// A keyframe ending after Timeline.Duration is skipped, but _count still moves past it.
		if (_sortedKeyframes[_count].EndTime <= _cutsceneLength) {
			Debug.Log("Playing Keyframe " + _count);
			foreach (CutsceneAction action in _sortedKeyframes[_count].Actions) {
				if (action.ActionType == ActionTypeEnum.CameraAct) {
					action.PlayAction(_delta, _cameraOwner, _deltaUntilEnd);
				}
				else {
					action.PlayAction(_delta, _cameraOwner);
				}
			}
		}
		
		_count += 1;
		
		if (_count == _sortedKeyframes.Count) {
			// Input is restored once the latest-ending keyframe has finished, not after the
			// timeline Duration.
			StartCoroutine(EnableDisabledPlayer(_sortedKeyframes.Max(k => k.EndTime) - _startTime));
			StopCoroutine("PlayCutscene");
			Debug.Log ("stopping all coroutines");
		}
		else {
			// Chains to the next keyframe. Its wait is the gap between StartTimes, e.g. starts 0,
			// 2 and 5 wait 0, 2 and 3 seconds.
			StartCoroutine(PlayCutscene(_delta));
		}
	}
	
	IEnumerator EnableDisabledPlayer(float seconds) {
		yield return new WaitForSeconds(seconds);
		if (_cutscene.DisablePlayerControl && GameFlow.InputController != null) {
			GameFlow.InputController.BlockInput(false, this);
			GameFlow.HUDWindow.InteractionKey.LockDisplay(false, this);
			GameFlow.HUDWindow.UILevelUp.Hide(false);
			Debug.Log ("re-enabling player input");
		}
		yield break;
	}
}
