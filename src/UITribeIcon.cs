/*
 * Container widget whose normal background is a per-tribe icon. Awake registers the four inspector
 * textures in a map and then applies the stored tribe, or DefaultTribe when none is set. Extra
 * images can replace entries at runtime.
 */
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

public class UITribeIcon : UIContainer
{
	public TribeType DefaultTribe;
	
	public Texture2D BoneIcon;
	public Texture2D OutlawIcon;
	public Texture2D ShadowIcon;
	public Texture2D WildIcon;

	private Dictionary<TribeType, Texture2D> _images = new Dictionary<TribeType, Texture2D>();
	private TribeType _tribe;

	public override void Awake ()
	{
		base.Awake ();
		InitializeImages();
		SetTribe();
	}

	public void SetTribe()
	{
		if(_tribe != TribeType.None)
		{
			// Reapplies the tribe selected earlier, for example after AddTribeImages changed the
			// map.
			SetTribe(_tribe);
		}
		else
		{
			SetTribe(DefaultTribe);
		}
	}

	public void SetTribe(TribeType tribe)
	{
		// The tribe is stored even when no image exists for it, so a later parameterless SetTribe
		// retries it.
		_tribe = tribe;

		if(!_images.ContainsKey(tribe))
		{
			Debug.LogError("Tried to get icon image for unknown tribe: " + tribe);
			return;
		}
		
		Style.normal.background = _images[tribe];		
		UpdateChilds();
	}

	public void AddTribeImage(TribeType tribe, Texture2D image)
	{
		// Adding an existing key replaces its image, and null textures are stored as given.
		if(_images.ContainsKey(tribe))
		{
			_images.Remove(tribe);
		}
		
		_images.Add(tribe, image);
	}

	public void AddTribeImages(Dictionary<TribeType, Texture2D> images)
	{
		foreach(KeyValuePair<TribeType, Texture2D> kvp in images)
		{
			AddTribeImage(kvp.Key, kvp.Value);
		}
	}

	private void InitializeImages()
	{
		AddTribeImage(TribeType.Bone, BoneIcon);
		AddTribeImage(TribeType.Outlaw, OutlawIcon);
		AddTribeImage(TribeType.Shadow, ShadowIcon);
		AddTribeImage(TribeType.Wild, WildIcon);
	}	
}
