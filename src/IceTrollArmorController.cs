/*
 * Tracks the boss armor's health and mirrors it on the ice troll boss life bar, flashing the armor
 * and playing a sound on each synced armor hit. Health holds int.MaxValue until OnInitData
 * supplies max and current values, and DelayInitData holds that data back until Update has found
 * the life bar. Once Broken is set, Update keeps the armor mesh hidden on every frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
public class IceTrollArmorController : DataComponentAccessor, IFlashableObject
{
	/// <summary>
	/// int.MaxValue placeholder, kept until OnInitData parses real values.
	/// </summary>
	private int _armorHealth = 2147483647;
	private int _armorMaxHealth = 2147483647;
	protected bool _started;
	[MQConstant]
	public float DamageRatio;
	[MQConstant]
	public float HealthRatio;
	[MQConstant]
	public Vector2 ArmorSize;
	[MQConstant]
	public Vector2 ArmorOffset;
	public string ArmorHitSound;
	private UIIceTrollBossLifeBar _uiBossLifeBar;
	private Color _darkWhite = new Color(0f, 0f, 0f);
	private Color _lightWhite = new Color(0.63f, 0.63f, 0.63f);
	private FlashableObject _flashableObject;
	private SkinnedMeshRenderer _armorRenderer;
	private SoundController _soundController;
	private bool _broken;
	public bool Broken
	{
		get
		{
			return this._broken;
		}
		// Any assigned value, false included, sets the flag to true, so broken armor cannot be
		// restored through this property.
		set
		{
			this._broken = true;
		}
	}
	public UIIceTrollBossLifeBar UIBossLifeBar
	{
		get
		{
			// Resolved lazily from InterObjStatus.LifeBar. It stays null while that bar is missing
			// or is not a UIIceTrollBossLifeBar, so the lookup is retried on each access.
			if (this._uiBossLifeBar == null)
			{
				this._uiBossLifeBar = (base.GetComponent<InterObjStatus>().LifeBar as UIIceTrollBossLifeBar);
			}
			return this._uiBossLifeBar;
		}
	}
	private void Start()
	{
		this._armorRenderer = base.transform.FindChild("Spite_IceTroll_Boss_REF:Armor01").GetComponent<SkinnedMeshRenderer>();
		this._flashableObject = new FlashableObject();
		this._soundController = base.GetComponent<SoundController>();
	}
	public bool DelayInitData()
	{
		return !this._started;
	}
	public void OnInitData(List<string> args)
	{
		// Expects exactly max health then current health; any other count is ignored, and
		// non-numeric text makes int.Parse throw. Old and new health are equal here, so no damaged
		// span is shown.
		if (args.Count == 2)
		{
			this._armorMaxHealth = int.Parse(args[0], CultureInfo.InvariantCulture);
			this._armorHealth = int.Parse(args[1], CultureInfo.InvariantCulture);
			this.UIBossLifeBar.SetArmorDamageZone(this._armorMaxHealth, this._armorHealth, this._armorHealth);
		}
	}
	private void Update()
	{
		if (!this._started && this.UIBossLifeBar != null)
		{
			this._started = true;
		}
		if (this._flashableObject != null)
		{
			this._flashableObject.Update(Time.deltaTime);
		}
		if (this._armorRenderer != null && this._broken)
		{
			this._armorRenderer.enabled = false;
		}
	}
	protected void OnSyncEvent(SyncEvent syncEvent)
	{
		if (syncEvent.Type == SyncEvent.EventType.ArmorHit)
		{
			ArmorHit_SyncEvent armorHit_SyncEvent = new ArmorHit_SyncEvent(syncEvent);
			// Passes the previous health before overwriting it, so the bar gets both the old and
			// the new value for this hit.
			this.UIBossLifeBar.SetArmorDamageZone(this._armorMaxHealth, this._armorHealth, armorHit_SyncEvent.Health);
			this._armorHealth = armorHit_SyncEvent.Health;
			// Flashes twice between black and grey, with this object passed as the
			// IFlashableObject target.
			this._flashableObject.Start(2, this._darkWhite, this._lightWhite, 0.25f, this, true, false, null);
			if (this._soundController != null)
			{
				this._soundController.PlaySound(this.ArmorHitSound, base.transform, -1, true, 1f);
			}
		}
	}
	public void ISetColor(Color color)
	{
		this._armorRenderer.materials[0].SetColor("_Emission", color);
	}
}
