/*
 * Tints a character by giving each material slot on its skinned mesh renderers one tonic material
 * from GameFlow.ColorTonicManager, and puts the saved materials back when the effect ends.
 * StatusEffectIn picks the material. StatusEffectLoop waits until half a second after the effect
 * starts, then calls ApplyCurrentColorTonic, and calls it again after a reapply request.
 * StatusEffectOut calls RemoveCurrentColorTonic. _materialsDict holds each renderer's pre-tint
 * array between apply and remove.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("GameObjects/StatusEffects/ColorTonicStatusEffect")]
public class ColorTonicStatusEffect : StatusEffectController
{
	private Renderer[] _renderers;
	private Material[] _lastMaterials;
	private bool ColorTonicApplied = false;
	/// <summary>
	/// Shared by every instance. A manager reapply request bumps it once, and each instance sees
	/// the change through its own _reapplySeen, so one request reaches every tinted character even
	/// though the first reader clears the manager flag.
	/// </summary>
	private static int _reapplyCount = 0;
	private int _reapplySeen = _reapplyCount;
	private Material _useMaterial = null;
	private Material _lastMaterial = null;
	private Dictionary<Renderer, Material[]> _materialsDict = new Dictionary<Renderer, Material[]>();

	protected override void StatusEffectIn()
	{
		if(PrefabFrom == null)
		{
			_useMaterial = GameFlow.ColorTonicManager.SetCurrentTonicMaterial(this, _attachedTo, "ColorTonic01");
			return;
		}

		// The tint name is the text after the last underscore, so "A_B_C" gives "C". A name
		// without underscores is used whole.
		string[] tintName = PrefabFrom.Split("_".ToCharArray());
        
		// The previous material is kept so the loop can tell whether the tint changed since the
		// last apply.
		_lastMaterial = _useMaterial;
		_useMaterial = GameFlow.ColorTonicManager.SetCurrentTonicMaterial(this, _attachedTo, tintName[tintName.Length - 1]);
	
	}
	
	protected override void StatusEffectLoop()
	{
		if(GameFlow.ColorTonicManager.Reapply)
		{
			_reapplyCount++;
			GameFlow.ColorTonicManager.Reapply = false;
		}
		if(_reapplySeen != _reapplyCount)
		{
			ColorTonicApplied = false;
			_reapplySeen = _reapplyCount;
		}

		SlaveController slave = _attachedTo.GetComponent<SlaveController>();
		if(slave != null && slave.ReapplyColor())
		{
			ColorTonicApplied = false;	
			slave.ColorReapplied();
		}

		// Waits until _effectStartTime is set (not -1) and more than 0.5 seconds have passed. If
		// neither the material nor the slave changed, the tint is marked applied without touching
		// the renderers.
		if(!ColorTonicApplied && Time.time - _effectStartTime > 0.5f && _effectStartTime != -1)
		{
			SlaveController s = GetComponent<SlaveController>();
			if((_lastMaterial != _useMaterial) || (slave != s))
			{
				ApplyCurrentColorTonic();
			}
			else
			{
				ColorTonicApplied = true;
			}
		}

		base.StatusEffectLoop();
	}
	
	protected override void StatusEffectOut()
	{
		if(_attachedTo != null)
		{
			RemoveCurrentColorTonic();
		}
	}
	
	public void RemoveCurrentColorTonic()
	{
		if(_attachedTo == null || _useMaterial == null)
		{
			return;
		}

        SlaveController sc = _attachedTo.GetComponent<SlaveController>();
		if(sc && _renderers != null)
		{
			foreach(SkinnedMeshRenderer sr in _renderers)
			{
			    if(sr == null)
					continue;
				
                if(_materialsDict.ContainsKey(sr))
                {
				    sr.materials = _materialsDict[sr];
                }
                else
                {
                    //default to last materials;
				    sr.materials = _lastMaterials;
                }
			}
        
			sc.RequestUpdateSnapShot();
		}
        
		// Clearing _useMaterial and _attachedTo makes a second call return at the first check.
		_materialsDict = new Dictionary<Renderer, Material[]>();
		_useMaterial = null;
		_attachedTo = null;
	}
	
	private void ApplyCurrentColorTonic()
	{
		if(_attachedTo != null)
		{
			ColorTonicApplied = true;
		
			SlaveController sc = _attachedTo.GetComponent<SlaveController>();
            if(sc)
            {
                _renderers = sc.GetVisual().transform.FindChild("Monkey_REF:Monkey1").GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach(SkinnedMeshRenderer r in _renderers)
                {
			        Material[] currMats = r.materials;
			        
			        Material[] tintMats = new Material[currMats.Length];
			        if(r.materials != tintMats)
			        {
			        	for(int j = 0; j < tintMats.Length;j++)
			        	{
			        		tintMats[j] = _useMaterial;
			        	}

			            if(_materialsDict.ContainsKey(r))
			            {
			                // Skip renderers whose saved entry is this same array; a renderer
			                // still showing the tint keeps its saved pre-tint entry, otherwise
			                // the stale entry is replaced.
			                if(_materialsDict[r] == currMats)
			                    continue;
			                else
			                {
			                    if(currMats.Length > 0 && currMats[0] == _lastMaterial)
			                        currMats = _materialsDict[r];
			                    _materialsDict.Remove(r);
			                }
			            }

                        _materialsDict.Add(r, currMats);
			    		// Ends up holding the array read from the last renderer processed.
			    		// RemoveCurrentColorTonic uses it for renderers with no saved entry.
			    		_lastMaterials = r.materials;
			        	r.materials = tintMats;
			        }
                }
		        // Setting _lastMaterial to _useMaterial makes later loop passes skip reapplying
		        // until the tint changes or a reapply is requested.
		        _lastMaterial = _useMaterial;
            
                sc.RequestUpdateSnapShot();
            }
		}
	}
}
