/*
 * Tracks the troll's falling stalactites to drive an eye effect. Start maps the configured IDs to
 * DropControllers. OnSyncEvent arms the check and plays EyeFX when a stalactite sync event reports
 * a fall. Update stops the effect once the enemy is dead or no stalactite is falling or fallen.
 * Fallen exposes whether that check is still armed.
 */
using System;
using UnityEngine;

public class IceTrollStalactiteController : DataComponentAccessor
{
	[MQConstant]
	public int[] Stalactites;

	[MQConstant]
	public string[] PatternsPhase1;

	[MQConstant]
	public string[] PatternsPhase2;

	[MQConstant]
	public string[] PatternsPhase3;

	public string EyeFX;

	private EnemyController _enemyController;

	private ParticlesController _particlesController;

	private DropController[] _stalactites;

	/// <summary>
	/// Starts true so the first Update runs the check and stops EyeFX if nothing is down.
	/// </summary>
	private bool _fallen = true;

	public bool Fallen
	{
		get
		{
			return this._fallen;
		}
	}

	public void Start()
	{
		this._enemyController = base.GetComponent<EnemyController>();
		this._particlesController = base.GetComponent<ParticlesController>();
		this._stalactites = new DropController[this.Stalactites.Length];
		// slotIndex advances even for IDs with no scene object, so each slot lines up with its ID
		// and missing ones stay null.
		int slotIndex = 0;
		int[] stalactites = this.Stalactites;
		for (int i = 0; i < stalactites.Length; i++)
		{
			int stalactiteId = stalactites[i];
			GameObject sceneObject = GameFlow.GetSceneObject(stalactiteId.ToString());
			if (sceneObject != null)
			{
				this._stalactites[slotIndex] = GameFlow.GetSceneObject(stalactiteId.ToString()).GetComponent<DropController>();
			}
			slotIndex++;
		}
	}

	public void Update()
	{
		if (this._fallen)
		{
			bool noneDown = true;
			// A dead enemy always leaves noneDown set and stops the effect, whatever the stalactites
			// are doing.
			if (!this._enemyController.IsDead)
			{
				DropController[] stalactites = this._stalactites;
				for (int i = 0; i < stalactites.Length; i++)
				{
					DropController dropController = stalactites[i];
					if (dropController != null && (dropController.State == DropController.DropState.Fall || dropController.State == DropController.DropState.Fallen))
					{
						noneDown = false;
						break;
					}
				}
			}
			if (noneDown)
			{
				this._fallen = false;
				this._particlesController.StopParticles(this.EyeFX);
			}
		}
	}

	protected void OnSyncEvent(SyncEvent syncEvent)
	{
		// Every matching event re-arms the check, but only one with Fallen set starts the effect.
		// An empty EyeFX ignores these events entirely.
		if (!string.IsNullOrEmpty(this.EyeFX) && syncEvent.Type == SyncEvent.EventType.TrollStalactite)
		{
            TrollStalactite_SyncEvent trollStalactite_SyncEvent = new TrollStalactite_SyncEvent(syncEvent);
			this._fallen = true;
			if (trollStalactite_SyncEvent.Fallen)
			{
				this._particlesController.PlayParticles(this.EyeFX, base.transform, -1, base.transform.position);
			}
		}
	}
}
