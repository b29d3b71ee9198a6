/*
 * Holds the record of one status effect applied to a character and pairs an element with an effect
 * category. AppliedStatusEffect keeps a sync id, the controller showing the effect, its type and
 * value, its source prefab, its flags and its time and tick counters. Update reports whether the
 * effect is still running. EffectInfos is a plain pair returned by StatusEffects.GetEffectInfos.
 */
using UnityEngine;
using A2m.Server;

namespace EffectDefines
{
	public class AppliedStatusEffect
	{
		public int clientSyncId;
		
		public StatusEffectController statusEffectController;
		
		public ItemEffectType effectType;
		public int effectValue;
		public string prefabFrom;
		public bool isItemEffect;
		public bool isPremium;
		
		public int duration;
		
		public int warningTime;
		public float startTime;
		
		public bool tickBased;
		public int ticks;
		public int totalTicks;
		
		public AppliedStatusEffect() { 
			clientSyncId = 0;
			
			statusEffectController = null;
			
			effectType = ItemEffectType.NoEffect;
			effectValue = 0;
			prefabFrom = null;
			isItemEffect = false;
			isPremium = false;
			
			duration = 0;
			startTime = 0.0f;
			
			tickBased = false;
			ticks = 0;
			warningTime = 0;
		}
		
		public float TimeLeft {
			// Seconds left, measured with Clock.time. For example, duration 30, startTime 100 and
			// Clock.time 112 give 30 - 12 = 18. The value goes negative once the effect has run
			// out.
			get { return duration - (Clock.time - startTime); }
		}
		
		public bool Update() {
			// An effect ends only when it has a positive duration that has run out, or when it is
			// tick based and has no ticks left. A duration of 0 or less never ends by time.
			// Nothing here counts ticks down.
			if(duration > 0 && TimeLeft < 0.0f) return false;
			if(tickBased && ticks == 0) return false;
			
			return true;
		}
		
		public override string ToString ()
		{
			return "sync " + clientSyncId + " type " + effectType + " value " + effectValue + " prefab " + prefabFrom + " isitem " + isItemEffect + " isprem " + isPremium +" duration " + duration + " start " + startTime +" tickbased " + tickBased + " ticks " + ticks;
		}
	}

	public class EffectInfos
	{
		public Elemental Elemental;
		public ItemEffectCategory ItemEffectCategory;

		public EffectInfos (Elemental elemental, ItemEffectCategory itemEffectCategory)
		{
			Elemental = elemental;
			ItemEffectCategory = itemEffectCategory;
		}
	}
}
