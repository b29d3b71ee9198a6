using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System;

[AddComponentMenu("GameObjects/Items/IdolController")]
public class IdolController : CollectibleController
{
	
	[MQ]
	public int Index = 0;
	
	string _idolCollectedName = "IdolCollected";
	

	#region Monobehavior Functions
	protected override void Awake()
	{
		base.Awake();
		// Registered in Awake so the type is known before any Start runs.
		GameFlow.AddIdolType(this.gameObject);
		GameGlobals.LocalizationHandler.GetUIText("IdolCollected", out _idolCollectedName);
	}
	
	/// <summary>
	/// Start this instance: has to be called
	/// </summary>
	protected override void Start()
	{
		base.Start();	// this is always necesary
		// Each idol adds to the total in Start, so the count is only complete after all idols have
		// started.
		GameFlow.IdolTotalCount++;
		
	}	
	#endregion
			
	/// <summary>
	/// Raises the init data event.
	/// </summary>
	/// <param name='args'>
	/// Arguments : it's a list of string containing all necessary parameters.
	/// </param>
	public override void OnInitData(List<string> args)
	{
		if(args.Count>0)
		{
            // Throws on text that is not an integer; InvariantCulture keeps parsing the same on
            // every locale.
            int cs = int.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture);	
		
			// switch state: already collected/active
			if(cs == (int)(CollectibleState.Collected))
			{
				_state = CollectibleState.Collected;
				// An idol already collected when data arrives still adds to the collected count
				// and the HUD.
				GameFlow.IdolCollectedCount++;
				GameFlow.HUDWindow.CollectIdolSendEvent();
				foreach (Renderer r in _renderers)
				{
					// Renderer.materials gives per-renderer copies, so fading one idol leaves the
					// shared material untouched.
					foreach (Material m in r.materials)
					{
						Color col = m.GetColor("_Color");
						col.a = 0.25f;
						m.SetColor("_Color", col);
					}
				}
				_particleController.StopAllParticles();
			}
		}
	}
	
	/// <summary>
	/// Raises the trigger enter event.
	/// This is called when the object is touched
	/// </summary>
	/// <param name='hit'>
	/// Hit.
	/// </param>
	public override void OnTriggerEnter(Collider hit)
	{
		LogFacade.debug(LogFacade.Context.Idol, "IdolController.OnTriggerEnter", gameObject);
		
		
		base.OnTriggerEnter(hit);
		
		if(hit.tag == "Player" && _state != CollectibleState.Collected)
		{
			LogFacade.debug(LogFacade.Context.Idol, "IdolController.OnTriggerEnter collected", gameObject);
			
			
			_state = CollectibleState.Collected;
			_soundPlayed = false;
			PlaySound(hit.name);
			PlayParticle();
		}
	}
	
	/// <summary>
	/// Handles the collect of the collectible.
	/// </summary>
	/// <param name='collecterName'>
	/// The name of the collector.
	/// </param>
	protected override void HandleCollect(string collecterName)
	{
		LogFacade.debug(LogFacade.Context.Idol, "IdolController.HandleCollect", gameObject);
		PlaySound(collecterName);
		PlayParticle();
		
		GameFlow.IdolCollectedCount++;
		// _idolCollectedName is a format string taking the collected count, then the total, e.g. 3
		// and 12.
		GameFlow.HUDWindow.PopupMessage(string.Format(_idolCollectedName, GameFlow.IdolCollectedCount, GameFlow.IdolTotalCount), null);
		GameFlow.HUDWindow.CollectIdolSendEvent();
		foreach (Renderer r in _renderers)
		{
			foreach (Material m in r.materials)
			{
				Color col = m.GetColor("_Color");
				col.a = 0.25f;
				m.SetColor("_Color", col);
			}
		}
		_particleController.StopAllParticles();
	}
}
