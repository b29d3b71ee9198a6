/*
 * Base status for damageable objects: serialized resistances and levels, runtime health and
 * damage, and a life bar loaded asynchronously. Start records the starting health and, when
 * UseHealthBar is set, requests the life bar bundle; the download callback instantiates the bar
 * and attaches it to this transform. LateUpdate compares Health with the last value it handled
 * each frame, then shows damage numbers and updates or hides the bar, so subclasses only need to
 * assign Health and Damage. ApplyModifiers applies a server init event and rescales resistances.
 */
using System;
using A2m.Server;
using UnityEngine;

public class InterObjStatus : DataComponentAccessor
{
	[MQ]
	public int Stars;
	[MQAttributeSerializePrefabValue]
	public int StandardDamageResistPoints;
	[MQAttributeSerializePrefabValue]
	public int FireDamageResistPoints;
	[MQAttributeSerializePrefabValue]
	public int IceDamageResistPoints;
	[MQAttributeSerializePrefabValue]
	public int PoisonDamageResistPoints;
	[MQAttributeSerializePrefabValue]
	public int LightningDamageResistPoints;
	[MQAttributeSerializePrefabValue]
	public int AirDamageResistPoints;
	[MQAttributeSerializePrefabValue]
	public int EarthDamageResistPoints;
	[MQAttributeSerializePrefabValue]
	public int StunStatusEffectResistSecs;
	[MQAttributeSerializePrefabValue]
	public int SlowStatusEffectResistSecs;
	[MQAttributeSerializePrefabValue]
	public int FreezeStatusEffectResistSecs;
	[MQ]
	public int DifficultyLevel = 1;
	[MQ]
	public int GenericLevel = 1;
	[MQ]
	public int MaxHealth = 8;
	[MQ]
	public float LifeBarOffsetX;
	[MQ]
	public float LifeBarOffsetY;
	[MQAttributeGlobalPerPrefab]
	public string EnemyLifeBar = "EnemyLifeBar";
	public float StatusEffectUpOffset = 1.5f;
	public float StatusEffectRightOffset = 0f;
	[NonSerialized]
	public bool OnBackPlane;
	/// <summary>
	/// Shown negated as an overhead number when health changes.
	/// </summary>
	[NonSerialized]
	public int Damage;
	[NonSerialized]
	public int Resistance;
	[NonSerialized]
	public int Resisted;
	[NonSerialized]
	public int Health = 5;
	[NonSerialized]
	public bool UseHealthBar = true;
	/// <summary>
	/// LateUpdate sets this back to true after every change, so turning it off hides the numbers
	/// for one change only.
	/// </summary>
	[NonSerialized]
	public bool ShowNumbers = true;
	/// <summary>
	/// Health as last handled by LateUpdate.
	/// </summary>
	private int _prevHealth;
	protected UIEnemyLifeBar _enemyLifeBar;

	public UIEnemyLifeBar LifeBar
	{
		get
		{
			return _enemyLifeBar;
		}
	}

	public virtual void Start()
	{
		_prevHealth = Health;
		if (UseHealthBar)
		{
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnEnemyLifeBarDownloaded, null, EnemyLifeBar, false);
		}
	}

	public virtual void OnEnemyLifeBarDownloaded(string prefabName, object data)
	{
		GameObject lifeBarPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
		if (!(lifeBarPrefab == null))
		{
			GameObject lifeBarObject = (GameObject)UnityEngine.Object.Instantiate(lifeBarPrefab);
			lifeBarObject.name += base.transform.name;
			if (lifeBarObject == null)
			{
				GameFlow.LogError("prefabInst is null");
				return;
			}
			_enemyLifeBar = lifeBarObject.GetComponent<UIEnemyLifeBar>();
			if (_enemyLifeBar == null)
			{
				return;
			}
			// Per-object offsets are added to the prefab's own offset; a vertically flipped object
			// (negative y scale) gets its y offset mirrored.
			_enemyLifeBar.Offset = new Vector2(_enemyLifeBar.Offset.x + LifeBarOffsetX, _enemyLifeBar.Offset.y + LifeBarOffsetY);
			if (base.transform.localScale.y < 0f)
			{
				_enemyLifeBar.Offset = new Vector2(_enemyLifeBar.Offset.x, -_enemyLifeBar.Offset.y);
			}
			_enemyLifeBar.SetEnemyTransform(base.transform);
			_enemyLifeBar.ChooseBackground(GenericLevel, Stars);
			int newIndex = 0;
			// Objects at z 15 or more are added to the HUD with index 1; all others use index 0.
			if (base.transform.position.z >= 15f)
			{
				newIndex = 1;
			}
			GameFlow.HUDWindow.AddLifeBar(newIndex, lifeBarObject);
		}
	}

	public bool IsOnBackPlane()
	{
		return OnBackPlane;
	}

	public bool Dead()
	{
		return Health <= 0;
	}

	private void LateUpdate()
	{
		// E.g. last value 8, Health 5, Damage 3: shows -3 and moves the bar from 8 to 5. At 0 or
		// below, the bar is hidden instead.
		if (_prevHealth != Health)
		{
			if (UseHealthBar)
			{
				if (ShowNumbers)
				{
					GameFlow.HUDWindow.UseOverheadStats(base.transform, OverheadStatsDefines.OverheadStatsTypes.OverheadStats_Health, -Damage, StatusEffectUpOffset, StatusEffectRightOffset);
				}
				if (_enemyLifeBar != null)
				{
					if (Health > 0)
					{
						_enemyLifeBar.SetDamageZone(null, GetResistanceIcon(), _prevHealth, Health, MaxHealth, GenericLevel, Stars, Resistance, Resisted);
					}
					else
					{
						_enemyLifeBar.HideLifeBar();
					}
				}
			}
			ShowNumbers = true;
			_prevHealth = Health;
		}
	}

	public void ApplyModifiers(AIInit_SyncEvent syncEvent)
	{
		Health = syncEvent.Health;
		// Setting _prevHealth as well stops LateUpdate from treating the init value as damage.
		_prevHealth = syncEvent.Health;
		MaxHealth = syncEvent.MaxHealth;
		UpdateLevel(syncEvent.Level);
		Stars = syncEvent.Stars;
		// The result is truncated, e.g. a modifier of 1.5 on 5 points gives 7. Only standard,
		// fire, ice and poison points are scaled.
		StandardDamageResistPoints = (int)(syncEvent.Sync_ResistanceModifier * (float)StandardDamageResistPoints);
		FireDamageResistPoints = (int)(syncEvent.Sync_ResistanceModifier * (float)FireDamageResistPoints);
		IceDamageResistPoints = (int)(syncEvent.Sync_ResistanceModifier * (float)IceDamageResistPoints);
		PoisonDamageResistPoints = (int)(syncEvent.Sync_ResistanceModifier * (float)PoisonDamageResistPoints);
		StatusEffectUpOffset *= syncEvent.Sync_ScaleModifier;
		UpdateLifeBar(GenericLevel);
	}

	public void UpdateLevel(int level)
	{
		GenericLevel = level;
	}

	public void UpdateLifeBar(int level)
	{
		if (_enemyLifeBar != null)
		{
			_enemyLifeBar.ChooseBackground(level, Stars);
			// Boss bars also redraw their fill, with zero resistance values.
			if (_enemyLifeBar is UIBossLifeBar || _enemyLifeBar is UIIceTrollBossLifeBar)
			{
				_enemyLifeBar.SetDamageZone(null, null, _prevHealth, Health, MaxHealth, level, Stars, 0, 0);
			}
		}
	}

	public void ApplyResistModifiers(int dmgResisted, int dmgResistance)
	{
		Resisted = dmgResisted;
		Resistance = dmgResistance;
	}

	private Texture2D GetResistanceIcon()
	{
		// Keeps the strictly highest positive resistance, and on ties the earlier check wins. E.g.
		// standard 3 and fire 5 pick the fire icon. While the type is still its default, 0, no
		// icon is returned.
		ItemEffectType itemEffectType = default(ItemEffectType);
		int highestResist = 0;
		if (StandardDamageResistPoints > highestResist)
		{
			itemEffectType = ItemEffectType.ShieldResistance;
			highestResist = StandardDamageResistPoints;
		}
		if (IceDamageResistPoints > highestResist)
		{
			itemEffectType = ItemEffectType.IceResist;
			highestResist = IceDamageResistPoints;
		}
		if (PoisonDamageResistPoints > highestResist)
		{
			itemEffectType = ItemEffectType.PoisonResist;
			highestResist = PoisonDamageResistPoints;
		}
		if (FireDamageResistPoints > highestResist)
		{
			itemEffectType = ItemEffectType.FireResist;
			highestResist = FireDamageResistPoints;
		}
		if (LightningDamageResistPoints > highestResist)
		{
			itemEffectType = ItemEffectType.FireResist;
		}
		if (itemEffectType != 0)
		{
			int index = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(itemEffectType);
			return GameFlow.HUDWindow.EffectIconList[index];
		}
		return null;
	}
}
