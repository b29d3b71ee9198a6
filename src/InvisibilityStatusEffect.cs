/*
 * Makes a character invisible. Half a second after the effect starts, each skinned mesh renderer
 * under the visual's named child gets the manager's invisibility material in every slot.
 * StatusEffectOut restores each renderer's saved materials. StatusEffectIn does nothing, and the
 * swap happens once in the loop, guarded by invisibilityApplied.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("GameObjects/StatusEffects/InvisibilityStatusEffect")]
public class InvisibilityStatusEffect : StatusEffectController 
{
	private Renderer[] _renderers;
	private bool invisibilityApplied = false;
	private Dictionary<Renderer, Material[]> _materialsDict = new Dictionary<Renderer, Material[]>();
	
	protected override void StatusEffectIn()
	{
	
	}
	
	protected override void StatusEffectLoop()
	{
		if(!invisibilityApplied && Time.time - _effectStartTime > 0.5f && _effectStartTime != -1)
		{
			// Set before the null checks, so the swap is tried only once even when there is no
			// attached character.
			invisibilityApplied = true;
			if(_attachedTo != null)
			{
				SlaveController sc = _attachedTo.GetComponent<SlaveController>();
				if(sc)
				{
					_renderers = sc.GetVisual().transform.FindChild("Monkey_REF:Monkey1").GetComponentsInChildren<SkinnedMeshRenderer>();
					foreach(SkinnedMeshRenderer r in _renderers)
					{
				        Material[] currMats = r.materials;
					    
					    _materialsDict.Add(r, currMats);
					    
				        Material[] invisibMats = new Material[currMats.Length];
				        for(int j = 0; j < invisibMats.Length;j++)
				        {
				        	invisibMats[j] = GameFlow.InvisibilityManager.InvisibilityMaterial;
				        }
				        r.materials = invisibMats;
					}
				}
			}
		}
		base.StatusEffectLoop();
	}
	
	protected override void StatusEffectOut()
	{
		if(_attachedTo != null)
		{
			SlaveController sc = _attachedTo.GetComponent<SlaveController>();
			if(sc && _renderers != null)
			{
				foreach(SkinnedMeshRenderer r in _renderers)
				{
					// Destroyed renderers and renderers with no saved entry are skipped.
					if(r != null && _materialsDict.ContainsKey(r))
					{
					    r.materials = _materialsDict[r];
					}
				}
			}
		}
	}
}
