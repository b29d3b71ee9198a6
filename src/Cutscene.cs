/*
 * Plays authored cutscene data. A Cutscene component holds a Timeline of Keyframes, and each
 * keyframe holds CutsceneActions. Each action carries one settings object per action kind and
 * reads the one its ActionType selects. A controller calls PlayAction with the keyframe's
 * duration. PlayAction finds the target object, borrows its first MonoBehaviour to host a
 * coroutine, and that coroutine animates, plays sound or particles, or moves the actor or camera
 * over that duration. Camera actions use an owner object passed in by the caller, and a second
 * coroutine drops the camera request under that owner after the time given.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CutsceneAnimate.CycleTypes;
using CutsceneActionTypes.ActionTypes;

[AddComponentMenu("Miscellaneous/Cutscene")]
[System.Serializable]
public class Cutscene : MonoBehaviour {
	public Dictionary<int, Actor> actorsToIdDictionary;
	public Timeline Timeline;
	public bool DisablePlayerControl;
}

[System.Serializable]
public class Timeline {
	public List<Keyframe> Keyframes;
	public float Duration;
	
	public Timeline() {
		Keyframes = new List<Keyframe>();
		// Duration limits which keyframes play: the controller skips any keyframe whose EndTime is
		// greater than it.
		Duration = 10.0f;
	}
	public Timeline(List<Keyframe> keyframes, float duration) {
		Keyframes = keyframes;
		Duration = duration;
	}
}

[System.Serializable]
public class Keyframe {
	public float StartTime;
	public float EndTime;
	public List<CutsceneAction> Actions = new List<CutsceneAction>();
	public bool addActionConfirm;
	public bool DisplayOptions = true;
	public bool copyKeyframeConfirm;
	public bool deleteKeyframeConfirm;
	
	/// <summary>
	/// EndTime stays 0 here, so the controller derives a negative duration for this keyframe (for
	/// StartTime 2, 0 - 2 = -2). The per-frame loops in CutsceneAction then never run, though
	/// one-shot playback still starts.
	/// </summary>
	public Keyframe(float startTime, List<CutsceneAction> actions) {
		StartTime = startTime;
		Actions = actions;
	}
		
	public Keyframe(float startTime, float endTime, List<CutsceneAction> actions) {
		StartTime = startTime;
		EndTime = endTime;
		Actions = actions;
	}
}

[System.Serializable]
public class CutsceneAction {
	/// <summary>
	/// PlayAction reads only the settings object this value selects; the others keep their
	/// defaults.
	/// </summary>
	public ActionTypeEnum ActionType;
	public string ActorId = string.Empty;
	public CameraAction CameraAct = new CameraAction();
	public ActorAnimation Animate = new ActorAnimation();
	public ActorVFX PlayVFX = new ActorVFX();
	public ActorSFX PlaySFX = new ActorSFX();
	public Translation Translate = new Translation();
	public Rotation Rotate = new Rotation();
	public bool copyActionConfirm;
	public bool deleteActionConfirm;
	
	/// <summary>
	/// _actorGameObj and _followCam are set on each PlayAction call and read by the coroutines it
	/// starts before their first yield, so a later call does not retarget a coroutine already
	/// running.
	/// </summary>
	GameObject _actorGameObj;
	FollowCam _followCam;
	/// <summary>
	/// The hosts are the first MonoBehaviour found on the target, so the coroutines stop if that
	/// GameObject is deactivated or destroyed.
	/// </summary>
	MonoBehaviour _coroutineManager, _coroutineManagerCamera;
	
	public CutsceneAction(string actorId, ActionTypeEnum actionType) {
		ActorId = actorId;
		ActionType = actionType;
	}
	
	/// <summary>
	/// Resolves the target, starts the coroutine chosen by ActionType with deltaTime as its
	/// duration, and returns true. A missing follow cam or scene object throws instead.
	/// timeUntilCutsceneEnd is read only for CameraAct, as the delay before ResetCamera.
	/// </summary>
	public bool PlayAction(float deltaTime, Object cameraOwner, float timeUntilCutsceneEnd = 0f) {
		if (ActionType == ActionTypeEnum.CameraAct) {
			_followCam = GameFlow.CameraManager.GetFollowCam();
			if (_followCam == null) {
				throw new System.NullReferenceException("camera does not exist");
			}
			_coroutineManagerCamera = _followCam.GetComponent<MonoBehaviour>();
		}
		else {
			_actorGameObj = GameFlow.GetSceneObject(ActorId);
			if (_actorGameObj == null) {
				throw new System.NullReferenceException("actor does not exist");
			}
			_coroutineManager = _actorGameObj.GetComponent<MonoBehaviour>();
		}
		
		switch(ActionType) {
			case ActionTypeEnum.CameraAct:
			// X, Y and Z are a world position for the camera anchor, which starts at the player's
			// position.
			Vector3 transTo = new Vector3(CameraAct.X, CameraAct.Y, CameraAct.Z);
			_coroutineManagerCamera.StartCoroutine(UpdateCamera(deltaTime, CameraAct.Distance, CameraAct.PitchAngle, CameraAct.YawAngle, transTo, cameraOwner));
			// ResetCamera counts its delay from this call, alongside UpdateCamera, not from the
			// end of the blend.
			_coroutineManagerCamera.StartCoroutine(ResetCamera(timeUntilCutsceneEnd, cameraOwner));
			break;
			case ActionTypeEnum.Animate:
			_coroutineManager.StartCoroutine(PlayAnimation(deltaTime, Animate.AnimationName));
			break;
			case ActionTypeEnum.PlayVFX:
			_coroutineManager.StartCoroutine(PlayParticles(deltaTime, PlayVFX.VFXName));
			break;
			case ActionTypeEnum.PlaySFX:
			_coroutineManager.StartCoroutine(PlaySound(deltaTime, PlaySFX.SoundName));
			break;
			case ActionTypeEnum.Translate:
			// VectorTranslation is a world position, not an offset: the actor ends on it wherever
			// it started.
			_coroutineManager.StartCoroutine(TranslateActor(deltaTime, Translate.VectorTranslation));
			break;
			case ActionTypeEnum.Rotate:
			_coroutineManager.StartCoroutine(RotateActor(deltaTime, Rotate.QuaternionRotation));
			break;
		}
		
		return true;
	}
	
	/// <summary>
	/// Playback starts at once, before the first yield; with a zero or negative duration the loop
	/// is skipped and the coroutine ends right after starting playback.
	/// </summary>
	IEnumerator PlayAnimation(float deltaTime, string animation) {
		float startTime = Time.time + deltaTime;
		Animation animationSource = _actorGameObj.GetComponent<Animation>();
		animationSource.Play(animation);
		while (deltaTime > 0.0f) {
			if (Time.time <= startTime) {
				deltaTime = startTime - Time.time;
			}
			yield return null;
		}
	}
	
	IEnumerator PlaySound(float deltaTime, string soundName) {
		SoundController sfxSource = _actorGameObj.GetComponent<SoundController>();
		float startTime = Time.time + deltaTime;
		sfxSource.PlaySound(soundName, _actorGameObj.transform, -1, false, 1);
		while (deltaTime > 0.0f) {
			if (Time.time <= startTime) {
				deltaTime = startTime - Time.time;
			}
			yield return null;
		}
	}
	
	IEnumerator PlayParticles(float deltaTime, string vfxName) {
		ParticlesController vfxSource = _actorGameObj.GetComponent<ParticlesController>();
		float startTime = Time.time + deltaTime;
		// The actor's position is read once, when the coroutine starts.
		vfxSource.PlayParticles(vfxName, null, -1, _actorGameObj.transform.position);
		while (deltaTime > 0.0f) {
			if (Time.time <= startTime) {
				deltaTime = startTime - Time.time;
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Each frame moves the share of the remaining gap that the frame takes of the remaining time,
	/// so the actor moves at an even speed and reaches the target as the keyframe ends.
	/// </summary>
	IEnumerator TranslateActor(float deltaTime, Vector3 newPosition) {		
		Transform actorTransform = _actorGameObj.transform;
		Vector3 lerpedTranslation = actorTransform.position;
		float journeyLength = Vector3.Distance(lerpedTranslation, newPosition);
		// A zero duration or zero distance gives a division by zero here, in a first fraction that the
		// loop replaces each frame.
		float speed = journeyLength/deltaTime;
		float startTime = Time.time + deltaTime;
		float distCovered = deltaTime * speed * Time.deltaTime;
		float fracJourney = journeyLength > 0.0f ? distCovered/journeyLength : Time.deltaTime;
		while (deltaTime > 0.0f) {
			// The fraction is the time this frame took over the time that remained before it. With
			// 2 s left, a 0.5 s frame gives 1 - 1.5/2 = 0.25, so a quarter of the remaining gap is
			// covered. Once the end time passes, the fraction reaches or exceeds 1 and Lerp clamps
			// it. The actor then lands on the target, and deltaTime turns non-positive, ending the
			// loop.
			fracJourney = 1.0f - (startTime - Time.time)/deltaTime;
			deltaTime = startTime - Time.time;
			// Each step starts from the position rounded to thousandths, e.g. 1.23456 becomes
			// 1.235, not from the exact previous value.
			Vector3 roundedCurrentTranslation = new Vector3(Mathf.Round(lerpedTranslation.x * 1000.0f)/1000.0f, Mathf.Round(lerpedTranslation.y * 1000.0f)/1000.0f, Mathf.Round(lerpedTranslation.z * 1000.0f)/1000.0f);
			lerpedTranslation = Vector3.Lerp(roundedCurrentTranslation, newPosition, fracJourney);
			actorTransform.position = lerpedTranslation;
			yield return null;
		}
	}
	
	/// <summary>
	/// Uses TranslateActor's per-frame fraction, but on Euler angles one component at a time. The
	/// path therefore follows the numeric difference between angles in the 0 to 360 range: a yaw
	/// from 350 to 10 passes through 180 rather than across 0.
	/// </summary>
	IEnumerator RotateActor(float deltaTime, Quaternion newRotation) {		
		Transform actorTransform = _actorGameObj.transform;
		Vector3 lerpedRotation = actorTransform.rotation.eulerAngles;
		float journeyLength = Vector3.Distance(lerpedRotation, newRotation.eulerAngles);
		float speed = journeyLength/deltaTime;
		float startTime = Time.time + deltaTime;
		float distCovered = deltaTime * speed * Time.deltaTime;
		// Both branches reduce to the frame time, because speed times deltaTime equals the journey
		// length. The loop overwrites this value before it is read.
		float fracJourney = Mathf.Round((journeyLength > 0.0f ? distCovered/journeyLength : Time.deltaTime) * 1000.0f)/1000.0f;
		while (deltaTime > 0.0f) {
			fracJourney = 1.0f - (startTime - Time.time)/deltaTime;
			deltaTime = startTime - Time.time;
			Vector3 roundedCurrentRotation = new Vector3(Mathf.Round(lerpedRotation.x * 1000.0f)/1000.0f, Mathf.Round(lerpedRotation.y * 1000.0f)/1000.0f, Mathf.Round(lerpedRotation.z * 1000.0f)/1000.0f);
			lerpedRotation = Vector3.Lerp(roundedCurrentRotation, newRotation.eulerAngles, fracJourney);
			actorTransform.rotation = Quaternion.Euler(lerpedRotation);
			yield return null;
		}
	}
	
	/// <summary>
	/// Creates an anchor object at the player's pose. Each frame, it moves the anchor toward
	/// newTranslation while blending distance, pitch and yaw from the follow cam's default
	/// settings. It then pushes the result as a highest-priority custom setting under cameraOwner,
	/// copying width, height and maximum offsets from the defaults every frame.
	/// </summary>
	IEnumerator UpdateCamera(float deltaTime, float newDistance, float newPitch, float newYaw, Vector3 newTranslation, Object cameraOwner) {
		// get player's transform
		GameObject cameraAnchorPoint = new GameObject();
		cameraAnchorPoint.transform.position = GameFlow.Player.transform.position;
		cameraAnchorPoint.transform.rotation = GameFlow.Player.transform.rotation;
		Transform actorTransform = cameraAnchorPoint.transform;
		
		// get old follow cam settings
		float lerpedDistance = _followCam.GetDefaultCamSetting().Settings.Distance;
		float lerpedPitch = _followCam.GetDefaultCamSetting().Settings.PitchAngle;
		float lerpedYaw = _followCam.GetDefaultCamSetting().Settings.YawAngle;
		
		Vector3 lerpedTranslation = actorTransform.position;
		
		// Each quantity moves by the same share of its remaining gap each frame as TranslateActor
		// does; of the first fractions, the distance's is still the follow cam's blend time.
		float journeyDistance = Mathf.Abs(lerpedDistance - newDistance);
		float journeyPitch = Mathf.Abs(lerpedPitch - newPitch);
		float journeyYaw = Mathf.Abs(lerpedYaw - newYaw);
		float journeyTranslation = Vector3.Distance(lerpedTranslation, newTranslation);
		float startTime = Time.time + deltaTime;
		float speedDistance = journeyDistance/deltaTime;
		float speedPitch = journeyPitch/deltaTime;
		float speedYaw = journeyYaw/deltaTime;
		float speedTranslation = journeyTranslation/deltaTime;
		float coveredDistance = deltaTime * speedDistance * Time.deltaTime;
		float coveredPitch = deltaTime * speedPitch * Time.deltaTime;
		float coveredYaw = deltaTime * speedYaw * Time.deltaTime;
		float coveredTranslation = deltaTime * speedTranslation * Time.deltaTime;
		// Both branches come to the frame time rounded to thousandths, e.g. a 0.0166 s frame gives
		// 0.017. This value is passed unchanged on every frame of the loop.
		float fracJourneyDistance = Mathf.Round((journeyDistance > 0.0f ? coveredDistance/journeyDistance : Time.deltaTime) * 1000.0f)/1000.0f;
		float fracJourneyPitch = Mathf.Round((journeyPitch > 0.0f ? coveredPitch/journeyPitch : Time.deltaTime) * 1000.0f)/1000.0f;
		float fracJourneyYaw = Mathf.Round((journeyYaw > 0.0f ? coveredYaw/journeyYaw : Time.deltaTime) * 1000.0f)/1000.0f;
		float fracJourneyTranslation = Mathf.Round((journeyTranslation > 0.0f ? coveredTranslation/journeyTranslation : Time.deltaTime) * 1000.0f)/1000.0f;
		while (deltaTime > 0.0f) {
			// Distance, pitch, yaw and position all use this one fraction, so they reach their
			// targets together once the end time passes and Lerp clamps it to 1.
			float fracFrame = 1.0f - (startTime - Time.time)/deltaTime;
			deltaTime = startTime - Time.time;
			float currentDistance = lerpedDistance;
			float currentPitch = lerpedPitch;
			float currentYaw = lerpedYaw;
			Vector3 roundedCurrentTranslation = new Vector3(Mathf.Round(lerpedTranslation.x * 1000.0f)/1000.0f, Mathf.Round(lerpedTranslation.y * 1000.0f)/1000.0f, Mathf.Round(lerpedTranslation.z * 1000.0f)/1000.0f);
			lerpedDistance = Mathf.Lerp(currentDistance, newDistance, fracFrame);
			lerpedPitch = Mathf.Lerp(currentPitch, newPitch, fracFrame);
			lerpedYaw = Mathf.Lerp(currentYaw, newYaw, fracFrame);
			lerpedTranslation = Vector3.Lerp(roundedCurrentTranslation, newTranslation, fracFrame);
			actorTransform.position = lerpedTranslation;
			GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, actorTransform, lerpedDistance, GameFlow.CameraManager.GetFollowCam().GetDefaultCamSetting().Settings.WidthOffset, GameFlow.CameraManager.GetFollowCam().GetDefaultCamSetting().Settings.HeightOffset, GameFlow.CameraManager.GetFollowCam().GetDefaultCamSetting().Settings.MaxOffsetX, GameFlow.CameraManager.GetFollowCam().GetDefaultCamSetting().Settings.MaxOffsetY, lerpedPitch, lerpedYaw, fracJourneyDistance, cameraOwner);
			yield return null;
		}
	}
	
	/// <summary>
	/// Waits in scaled game time, then removes the follow cam info registered under cameraOwner.
	/// The controller passes one owner to every camera action it plays.
	/// </summary>
	IEnumerator ResetCamera(float seconds, Object cameraOwner) {
		yield return new WaitForSeconds(seconds);
		GameFlow.CameraManager.RemoveFollowCamInfo(cameraOwner);
		yield break;
	}
}

[System.Serializable]
public class Actor {
	public int Id;
	
	public Actor(int id) {
		Id = id;
	}
}

[System.Serializable]
public class ActorAnimation {
	public string AnimationName;
	public AnimationCycleEnum AnimationCycle;
	
	public ActorAnimation() {
		AnimationName = string.Empty;
		AnimationCycle = AnimationCycleEnum.Once;
	}
	
	public ActorAnimation(string animationName, AnimationCycleEnum animationCycle) {
		AnimationName = animationName;
		AnimationCycle = animationCycle;
	}
}

[System.Serializable]
public class ActorVFX {
	public string VFXName;
	
	public ActorVFX() {
		VFXName = string.Empty;
	}
	
	public ActorVFX(string vfxName) {
		VFXName = vfxName;
	}
}

[System.Serializable]
public class ActorSFX {
	public string SoundName;
	
	public ActorSFX() {
		SoundName = null;
	}
	
	public ActorSFX(string soundName) {
		SoundName = soundName;
	}
}

[System.Serializable]
public class Translation {
	public float X;
	public float Y;
	public float Z;
	/// <summary>
	/// Built from X, Y and Z only in the constructors, and TranslateActor reads only this field, so
	/// assigning X, Y or Z later does not change the target.
	/// </summary>
	public Vector3 VectorTranslation;
	
	public Translation() {
		X = 0.0f;
		Y = 0.0f;
		Z = 0.0f;
		VectorTranslation = new Vector3(X, Y, Z);
	}
	
	public Translation(float x, float y, float z) {
		X = x;
		Y = y;
		Z = z;
		VectorTranslation = new Vector3(X, Y, Z);
	}
}

[System.Serializable]
public class Rotation {
	public float X;
	public float Y;
	public float Z;
	/// <summary>
	/// Built from X, Y and Z as Euler degrees only in the constructors; RotateActor reads this
	/// field, not X, Y and Z.
	/// </summary>
	public Quaternion QuaternionRotation;
	
	public Rotation() {
		X = 0.0f;
		Y = 0.0f;
		Z = 0.0f;
		QuaternionRotation = Quaternion.Euler(new Vector3(X, Y, Z));
	}
		
	public Rotation(float x, float y, float z) {
		X = x;
		Y = y;
		Z = z;
		QuaternionRotation = Quaternion.Euler(new Vector3(X, Y, Z));
	}
}

[System.Serializable]
public class CameraAction {
	public float Distance;
	public float PitchAngle;
	public float YawAngle;
	public float X;
	public float Y;
	public float Z;
	
	public CameraAction() {
		Distance = 7;
		PitchAngle = 0;
		YawAngle = 0;
		X = 0;
		Y = 0;
		Z = 0;
	}
	
	public CameraAction(float distance, float pitchAngle, float yawAngle, float x, float y, float z) {
		Distance = distance;
		PitchAngle = pitchAngle;
		YawAngle = yawAngle;
		X = x;
		Y = y;
		Z = z;
	}
}
