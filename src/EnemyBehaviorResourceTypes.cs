/*
 * Typed behavior resources that fetch their asset when constructed. Once the ability resource's
 * prefab arrives, it reads the prefab's EnemyAbilityController and registers each action's clip,
 * effects and sounds under the behavior-indexed name. The projectile resource only keeps the
 * downloaded prefab.
 */
using System;
using UnityEngine;

using EnemyAbilityDefines;

/// <summary>
/// 
/// class EnemyBehaviorAbilityResource &&
/// class EnemyBehaviorProjectileResource
/// 
/// </summary>

class EnemyBehaviorAbilityResource : EnemyBehaviorResource {
	private int _idx;
	private AIDefines.VisualControllers _visualControllers;

	public EnemyBehaviorAbilityResource( string prefabName, int abidx, AIDefines.VisualControllers visualControllers ) : base( "EABIL", prefabName ) {
		_idx = abidx;
		_visualControllers = visualControllers;
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle( OnResourceDownloaded, null, prefabName, false );
	}

	protected void OnResourceDownloaded( string name, object data ) {
		GameObject go = (GameObject) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset( name );
		EnemyAbilityController aa = go.GetComponent<EnemyAbilityController>();

		foreach( ActionsInfos ai in aa.Actions ) {
			// Names get the behavior index as a prefix, as in "1#Slam", so the same action name in
			// two behaviors registers separately. AIController mangles names the same way when
			// playing them.
			string mangledClipName = ICallbackInterpreter.MangleName( _idx, ai.Name );
			if( ai.Anim != null ) {
				_visualControllers.Animation.AddClip( ai.Anim, mangledClipName );
				_visualControllers.Animation.SetWrapMode( mangledClipName, ai.Wrapping );
			}
			
			// Only the effects and sounds listed for this enemy's type are registered.
			foreach( TypeAsset ta in ai.FXs ) {
				if( ta.TypeName == _visualControllers.Type ) {
					_visualControllers.Fx.AddInterpretedFx( mangledClipName, ta.Asset );
				}
			}
			
			foreach( TypeAsset ta in ai.SFXs ) {
				if( ta.TypeName == _visualControllers.Type ) {
					_visualControllers.Sounds.AddInterpretedFx( mangledClipName, ta.Asset );
				}
			}
			
		}
	}
}

class EnemyBehaviorProjectileResource : EnemyBehaviorResource {
	private GameObject _projectilePrefab;

	/// <summary>
	/// Stores "projectile" as its type name, not the "PROJ" that AIController matches when it
	/// builds it.
	/// </summary>
	public EnemyBehaviorProjectileResource( string prefabName ) : base( "projectile", prefabName ) {
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle( OnProjectileDownloaded, null, prefabName, false );
	}

	protected void OnProjectileDownloaded( string name, object data ) {
		_projectilePrefab = (GameObject) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset( name );
	}

	public override object getResource() {
		// Null until the download completes.
		return _projectilePrefab;
	}
}
