/*
 * Shows status effect icons with shrinking meters in a grid under this object. StartStatusEffect
 * instantiates a positive or negative prefab per effect and records its timing or tick data in a
 * UIStatusEffect entry. Update resizes every meter each frame. Adding or removing an entry sets
 * _refresh, and LateUpdate then lays out the grid, showing only the newest four. UpdateTicks,
 * StopStatusEffect, StopAllStatusEffect and Clear update or destroy entries by effect type or all
 * together.
 */
using A2m.Server;
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIStatusEffectZone")]
public class UIStatusEffectZone : MonoBehaviour
{
	private class UIStatusEffect
	{
		public UIContainer StatusEffectContainer;

		public UILabel StatusEffectMeter;

		/// <summary>
		/// With ShrinkEnd, this is the Clock.time window used when TickTotal is not positive.
		/// </summary>
		public float ShrinkStart;

		public float ShrinkEnd;

		public ItemEffectType EffectType;

		/// <summary>
		/// Width of the meter's back label at creation. The front meter's size is derived from it.
		/// </summary>
		public float UIInitialWidth;

		public Texture2D EffectIcon;

		public int TickCount;

		/// <summary>
		/// A positive TickTotal selects tick-based progress over time-based progress.
		/// </summary>
		public int TickTotal;
	}

	public GameObject UIPositiveStatusEffectPrefab;

	public GameObject UINegativeStatusEffectPrefab;

	public float SpaceXBetweenSEUI = 22f;

	public float SpaceYBetweenSEUI = 30f;

	/// <summary>
	/// Number of grid columns. Slots wrap to a new row after this many.
	/// </summary>
	public int XCount = 2;

	private bool _refresh;

	private UIContainer _uiParentContainer;

	private List<UIStatusEffectZone.UIStatusEffect> _uiStatusEffectList = new List<UIStatusEffectZone.UIStatusEffect>();

	private void Awake()
	{
		this._uiParentContainer = base.GetComponent<UIContainer>();
	}

	private void Update()
	{
		if (this._uiStatusEffectList.Count == 0)
		{
			return;
		}
		for (int i = 0; i < this._uiStatusEffectList.Count; i++)
		{
			float meterFraction = 0f;
			if (this._uiStatusEffectList[i].TickTotal > 0)
			{
				// Tick mode gives the fraction of ticks remaining. Example: total 5, count 2 gives
				// 0.6.
				meterFraction = (float)(this._uiStatusEffectList[i].TickTotal - this._uiStatusEffectList[i].TickCount) / this._uiStatusEffectList[i].TickTotal;
			}
			else
			{
				// Time mode gives the elapsed fraction. Example: start 100, end 110, Clock.time
				// 104 gives 0.4.
				meterFraction = (Clock.time - this._uiStatusEffectList[i].ShrinkStart) / (this._uiStatusEffectList[i].ShrinkEnd - this._uiStatusEffectList[i].ShrinkStart);
			}
			meterFraction = Mathf.Clamp(meterFraction, 0f, 1f);
			// Example: initial width 50 and fraction 0.6 give a width of -27.6.
			this._uiStatusEffectList[i].StatusEffectMeter.RenderWindow.WindowParams.width = meterFraction * -1f * (this._uiStatusEffectList[i].UIInitialWidth - 4f);
		}
	}

	private void LateUpdate()
	{
		if (this._refresh)
		{
			this._refresh = false;
			for (int i = 0; i < this._uiStatusEffectList.Count; i++)
			{
				int slot = i;
				// Only the last four entries get non-negative slots. With 6 entries, slots run -2,
				// -1, 0, 1, 2, 3, and the first two are hidden.
				if (this._uiStatusEffectList.Count > 4)
				{
					slot = i - (this._uiStatusEffectList.Count - 4);
				}
				// With the defaults (2 columns, spacing 22 by 30), slot 3 falls in column 1, row
				// 1, at x 22, y 30.
				if (slot >= 0)
				{
					// The x position depends on the column and the y position on the row.
					this._uiStatusEffectList[i].StatusEffectContainer.RenderWindow.WindowParams.x = (float)(slot % this.XCount) * this.SpaceXBetweenSEUI;
					this._uiStatusEffectList[i].StatusEffectContainer.RenderWindow.WindowParams.y = (float)(slot / this.XCount) * this.SpaceYBetweenSEUI;
					this._uiStatusEffectList[i].StatusEffectContainer.SetDisplay(true);
				}
				else
				{
					this._uiStatusEffectList[i].StatusEffectContainer.SetDisplay(false);
				}
			}
		}
	}

	/// <summary>
	/// Tick-based overload with zero duration.
	/// </summary>
	public void StartStatusEffect(ItemEffectType hbEventType, int tickTotal, int tickCount, bool positiveEffect, Texture2D effectTexture)
	{
		this.StartStatusEffect(hbEventType, 0, 0f, tickTotal, tickCount, positiveEffect, effectTexture);
	}

	/// <summary>
	/// Time-based overload with zero ticks, so Update uses the shrink window.
	/// </summary>
	public void StartStatusEffect(ItemEffectType hbEventType, int hbEventDuration, float startTime, bool positiveEffect, Texture2D effectTexture)
	{
		this.StartStatusEffect(hbEventType, hbEventDuration, startTime, 0, 0, positiveEffect, effectTexture);
	}

	public void StartStatusEffect(ItemEffectType hbEventType, int hbEventDuration, float startTime, int tickTotal, int tickCount, bool positiveEffect, Texture2D effectTexture)
	{
		GameObject prefab = this.UIPositiveStatusEffectPrefab;
		// Duplicates are detected by icon texture, not effect type. A repeat start with the same
		// texture creates nothing.
		foreach (UIStatusEffectZone.UIStatusEffect existingEffect in this._uiStatusEffectList)
		{
			if (existingEffect.EffectIcon == effectTexture)
			{
				return;
			}
		}
		if (!positiveEffect)
		{
			prefab = this.UINegativeStatusEffectPrefab;
		}
		GameObject statusEffectObject = (GameObject)UnityEngine.Object.Instantiate(prefab, base.transform.position, Quaternion.identity);
		statusEffectObject.transform.parent = base.transform;
		GameObject meterFront = statusEffectObject.transform.FindChild("3_StatusEffectMeterFront").gameObject;
		GameObject meterBack = statusEffectObject.transform.FindChild("2_StatusEffectMeterBack").gameObject;
		meterFront.name = meterFront.name + "#" + hbEventType.ToString();
		// GameObject.Find searches the whole scene by name. Renaming the result stops later calls
		// from finding the same object again.
		GameObject effectTypeObject = GameObject.Find("1_StatusEffectType");
		effectTypeObject.name = effectTypeObject.name + "#" + hbEventType.ToString();
		UILabel effectTypeLabel = effectTypeObject.GetComponent<UILabel>();
		UILabel meterBackLabel = meterBack.GetComponent<UILabel>();
		effectTypeLabel.Style.normal.background = effectTexture;
		UIStatusEffectZone.UIStatusEffect newEffect = new UIStatusEffectZone.UIStatusEffect();
		newEffect.EffectType = hbEventType;
		newEffect.ShrinkStart = startTime;
		newEffect.ShrinkEnd = startTime + hbEventDuration;
		newEffect.TickTotal = tickTotal;
		newEffect.TickCount = tickCount;
		newEffect.StatusEffectContainer = statusEffectObject.GetComponent<UIContainer>();
		newEffect.StatusEffectMeter = meterFront.GetComponent<UILabel>();
		newEffect.EffectIcon = effectTexture;
		// Read from the back label, which the front meter is sized against.
		newEffect.UIInitialWidth = meterBackLabel.RenderWindow.WindowParams.width;
		this._uiStatusEffectList.Add(newEffect);
		this._refresh = true;
		// Grid placement waits for LateUpdate through _refresh, while the parent container
		// refreshes its children now.
		this._uiParentContainer.UpdateChilds();
	}

	/// <summary>
	/// Updates every entry of this type, setting both the tick count and the time window.
	/// </summary>
	public void UpdateTicks(ItemEffectType effectType, int tick, float start, int duration)
	{
		for (int i = 0; i < this._uiStatusEffectList.Count; i++)
		{
			if (this._uiStatusEffectList[i].EffectType == effectType)
			{
				this._uiStatusEffectList[i].TickCount = tick;
				this._uiStatusEffectList[i].ShrinkStart = start;
				this._uiStatusEffectList[i].ShrinkEnd = start + duration;
			}
		}
	}

	/// <summary>
	/// Removes only the first entry of this type, destroying its container object immediately.
	/// </summary>
	public void StopStatusEffect(ItemEffectType hbEventType)
	{
		for (int i = 0; i < this._uiStatusEffectList.Count; i++)
		{
			if (this._uiStatusEffectList[i].EffectType == hbEventType)
			{
				UnityEngine.Object.DestroyImmediate(this._uiStatusEffectList[i].StatusEffectContainer.gameObject);
				this._uiStatusEffectList.RemoveAt(i);
				this._refresh = true;
				this._uiParentContainer.UpdateChilds();
				break;
			}
		}
	}

	public void StopAllStatusEffect()
	{
		for (int i = 0; i < this._uiStatusEffectList.Count; i++)
		{
			UnityEngine.Object.DestroyImmediate(this._uiStatusEffectList[i].StatusEffectContainer.gameObject);
		}
		this._uiStatusEffectList.Clear();
		this._uiParentContainer.UpdateChilds();
	}

	/// <summary>
	/// Same result as StopAllStatusEffect, but it skips UpdateChilds when nothing is listed.
	/// </summary>
	public void Clear()
	{
		if (this._uiStatusEffectList.Count > 0)
		{
			while (this._uiStatusEffectList.Count > 0)
			{
				UnityEngine.Object.DestroyImmediate(this._uiStatusEffectList[0].StatusEffectContainer.gameObject);
				this._uiStatusEffectList.RemoveAt(0);
			}
			this._uiParentContainer.UpdateChilds();
		}
	}
}
