using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script defines a harvestable entity that is "picked up" and removed from the game forever.
/// It is derived from the treasure/chest component because this is what it mostly is.
/// </summary>
[AddComponentMenu("GameObjects/Items/HarvestController")]
public class HarvestController : BaseChestController
{
	private const string HARVEST_EMOTE = "Gather";
	
	
	public GameObject MeshAvailable = null; // the mesh to show when this harvestable can be picked up
	public GameObject MeshNotAvailable = null; // the mesh to show when this harvestable has been picked up and is no longer available
	
	// cache of InteractionJoint with offset, in case we spawn an FX there
	Vector3 _interactionPosition = Vector3.zero;

	#region Monobehavior Functions
	/// <summary>
	/// Start this instance: has to be called
	/// </summary>
	protected override void Start()
	{
		base.Start();	// this is always necesary
		
		// The FX spot is fixed here, so moving the object after Start leaves effects at the old
		// position.
		_interactionPosition = InteractionJoint.position;
		_interactionPosition.x += InteractionJointOffsetX;
		_emoteToPlay = HARVEST_EMOTE;
		
		// Every later method touches both meshes without null checks, so the object is switched
		// off rather than left to throw.
		if(MeshAvailable == null || MeshNotAvailable == null)
		{
			// disable whole
			gameObject.active = false;
			Debug.LogError("Harvestable missing status mesh");
		}
		
	}
	#endregion
	
	
	#region CollectibleController Functions
	
	/// <summary>
	/// Reset this instance to get a harvestable available for the player.
	/// </summary>
	public override void ResetChest()
	{
		 Reset();
		 MeshAvailable.active = true;
		 MeshNotAvailable.active = false;
	}
	
	/// <summary>
	/// Raises the init data event.
	/// </summary>
	/// <param name='args'>
	/// Arguments : it's a list of string containing all necessary parameters.
	/// </param>
	public override void OnInitData(List<string> args)
	{
		// Base sets _state from args first; the mesh swap below depends on that order.
		base.OnInitData(args);
		MeshAvailable.active = _state != CollectibleState.Collected;
		MeshNotAvailable.active = _state == CollectibleState.Collected;
		
		// switch state: already collected/active
		if(_state == CollectibleState.Collected)
			_particleController.StopAllParticles();
		else if(_particleController.PrefabParticles.Count >0)
			_particleController.PlayParticles(_particleController.PrefabParticles[0], null, -1, _interactionPosition);
		
	}
    
	/// <summary>
	/// Raises the trigger event.
	/// This is called when the "collection" process starts: the trigger script.
	/// </summary>
	/// <param name='syncEvent'>
	/// Synchronized event or gameplay
	/// </param>
	protected override void ProcessTriggerEvent(Trigger_SyncEvent syncEvent)
    {
		// Base decides the new _state; both mesh flags are read from it afterwards.
		base.ProcessTriggerEvent(syncEvent);
		MeshAvailable.active = _state != CollectibleState.Collected;
		MeshNotAvailable.active = _state == CollectibleState.Collected;
		
		// OPEN CHEST/Play and stop particles
		if(_state == CollectibleState.Collected)
		{
			// stop particles
			List<string> bids = new List<string>();
			// Keys are copied first because fading may change PlayingFx while it is being walked.
			bids.AddRange(_particleController.PlayingFx.Keys);
			foreach(string bid in bids)
			{
				_particleController.FadeParticles(bid);
			}
			
			// play FX on collect
			if(!string.IsNullOrEmpty(FxOnCollect))
				_particleController.PlayParticles(FxOnCollect, null, -1, _interactionPosition);
			
			// play sound on collect
			if(!string.IsNullOrEmpty(OpenChestSound))
				_soundController.PlaySound(OpenChestSound, transform, -1, true, 1.0f);
		}
		
    }
	#endregion

}
