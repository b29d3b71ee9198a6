/*
 * Loads an enemy's animation set from a downloaded bundle and drives playback from AI state. Start
 * requests the bundle named by MetaEnemy. When it arrives, OnDataEnemyDownloaded fills in a
 * missing mesh and registers the clips. Only after that does UpdateAnimation, called on each AI
 * update, start cross-fades and set the playback speed.
 */
using UnityEngine;

/// <summary>
/// 
/// class AIAnimation
/// 
/// This class encapsulates all animations used by the AI. What this basically does
/// is to abstract animations into something more robust.
/// 
/// This class uses the AnimationController as core.
/// </summary>
///
[AddComponentMenu("AI/Controllers/AIAnimation")]
public class AIAnimation : MonoBehaviour {
	private AnimationController _animationController = null;
	private AvatarController _avatarController = null;
	/// <summary>
	/// Set once the downloaded clips are registered. UpdateAnimation returns at once until then, so
	/// calls made before the download finishes have no effect.
	/// </summary>
	private bool _animationAdded = false;
	
	[MQ]
	public string MetaEnemy = string.Empty;

	private void Start () {
		_animationController = GetComponent<AnimationController>() as AnimationController;
		_avatarController = GetComponent<AvatarController>() as AvatarController;
		
		if( MetaEnemy != string.Empty ) {
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle( OnDataEnemyDownloaded, null, MetaEnemy, false );
		}
		else {
			Debug.LogError( name + " has no meta enemy! That's very bad!" );
		}
	}
	
	public void AddClip(AnimationClip aClip, string aName) {
		if (aClip != null) _animationController.AddClip(aClip, aName);
	}

	/// <summary>
	/// Other bundles can report through this callback, so only the one named by MetaEnemy is used.
	/// A mesh already on the renderer is kept. Standing states loop, while Shoot, Death and Outro
	/// clamp on their last frame.
	/// </summary>
	private void OnDataEnemyDownloaded( string namePrefab, object data ) {
		if( namePrefab == MetaEnemy ) {
			GameObject metaEnemyObject = ( GameObject )GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset( MetaEnemy );
			MetaEnemyController metaEnemy = metaEnemyObject.GetComponent<MetaEnemyController>();
			
			SkinnedMeshRenderer skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
			if( skinnedMesh.sharedMesh == null ) {
				skinnedMesh.sharedMesh = metaEnemy.EnemyMesh;
			}
			
			_animationController.AddAnim( metaEnemy.AnimationIdleAlert, "IdleAlert", WrapMode.Loop );
			_animationController.AddAnim( metaEnemy.AnimationIdle, "Idle", WrapMode.Loop );
			_animationController.AddAnim( metaEnemy.AnimationStunned, "Stunned", WrapMode.Loop );
			_animationController.AddAnim( metaEnemy.AnimationPatrol, "Patrol", WrapMode.Loop );
			_animationController.AddAnim( metaEnemy.AnimationPatrolOffensive, "PatrolOffensive", WrapMode.Loop );
			_animationController.AddAnim( metaEnemy.AnimationShoot, "Shoot", WrapMode.ClampForever );
			_animationController.AddAnim( metaEnemy.AnimationDeath, "Death", WrapMode.ClampForever );		
			_animationController.AddAnim( metaEnemy.AnimationOutro, "Outro", WrapMode.ClampForever );
			
			_animationAdded = true;
		}
	}
	
	public void UpdateAnimation(string animName, AIProcessData aiData) {
		if( !_animationAdded ) return;
	
		// Ability clips are registered under mangled names such as "2#Attack". If that exact clip
		// is absent, the name falls back to its base, "Attack".
		if(  !_animationController.AnimationClipAdded( animName ) ) {
			animName = ICallbackInterpreter.BaseName( animName );
		}
		
		if(animName != string.Empty) {
			// A clip that is already playing is not restarted unless the AI data asks for a
			// repetition. The flag is cleared first, so one request gives one restart.
			if(!_animationController.IsCurrentlyPlayingName(animName) || aiData.Intern_ForceAnimRepetition) {
				try{
					aiData.Intern_ForceAnimRepetition = false;
					
					_avatarController.SetAnimationDebug(animName);

					// Any name containing "Attack" fades over 0.75 seconds; every other name fades
					// over 0.2.
					if (animName.Contains("Attack")) {
						_animationController.CrossFade(animName, 0.75f);
					}
					else {
						_animationController.CrossFade(animName, 0.2f);
					}
					
				}
				catch(System.Exception ex) {
					Debug.LogError("UpdateAnimation Error with object: '" + this.gameObject.name + "' " + ex.Message + ex.StackTrace , this.gameObject);
				}
			}
		}
		
		// Runs even when no new clip started, so speed changes reach the clip that is already
		// playing.
		_animationController.SetSpeed( _animationController.CurrentlyPlayingAnimationName, aiData.Intern_AnimSpeed);
	}
}
