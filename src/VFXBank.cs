using System.Collections.Generic;

/// <summary>
/// A set of struct a class used when in the VFXBank list
/// to associate a VFXType to a VFX object.
/// </summary>
[System.Serializable]
public class VFXInfo 
{
	public enum VFXType
	{
		NONE,
		Spawn,
		Vanishes,

		// Special
		Ability,
		AbilityOnTarget,

		// Ability specific (dur√©e de vie)
		AbilityFading,
		Activated,
		AbilityOTHit,

		// Ability specific
		AbilityOT01,
		AbilityOT02,
		AbilityOT03,

		// Arena specific ability VFX
		ArenaABIL01_OT,
		ArenaABIL02_OT,
		ArenaABIL03_OT,

		// These are on the pets
		ArenaABIL01_OP,
		ArenaABIL02_OP,
		ArenaABIL03_OP,
		HitEnemy,
	}

	public VFXType 						Type;
	public List<string>					PrefabObjectName;

	/// <summary>
	/// Serves to access quickly the VFX prefab without looking 
	/// in the sound banks, but simply by reference.
	/// We made it "non serializable" to make load the banks faster.
	/// It is then initialized when the VFX banks are loaded, which
	/// happens at the pet battle level when needed.
	/// </summary>
	[System.NonSerialized]
	public List<UnityEngine.Object>		PrefabObject;

	/// <summary>
	/// Wraps a single ability entry in one-element lists. The prefab reference is taken as it
	/// stands at this moment, so it is null if that ability bank has not finished loading.
	/// </summary>
	public VFXInfo(VFXAbilityInfo VFXAbilityInfo)
	{
		PrefabObjectName = new List<string>();
		PrefabObjectName.Add(VFXAbilityInfo.PrefabObjectName);
		
		PrefabObject = new List<UnityEngine.Object>();
		PrefabObject.Add(VFXAbilityInfo.PrefabObject);
		
		Type = VFXAbilityInfo.Type;
	}

};

/// <summary>
/// This class manages the Visual Effects.
/// </summary>
public class VFXBank : UnityEngine.MonoBehaviour
{
	public string 						Name;
	public List<VFXInfo>				VFXs = new List<VFXInfo>();

	public delegate void OnVFXDownloadedHandler(string bankName);
	public event OnVFXDownloadedHandler OnVFXDownloaded;

	/// <summary>
	/// The map stays empty until every download completes, so GetObject returns null for every type
	/// before then.
	/// </summary>
	private Dictionary<VFXInfo.VFXType, List<UnityEngine.Object>> _objectMap = new Dictionary<VFXInfo.VFXType, List<UnityEngine.Object>>();
	private List<string>					_VFXToDownload = new List<string>();

	public Dictionary<VFXInfo.VFXType, List<UnityEngine.Object>> ObjectMap { get { return _objectMap; } }
    
	private void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
	}

	/// <summary>
	/// Get the VFX objects mapped to the VFX type.
	/// </summary>
	/// <param name="type">VFX type.</param>
	public List<UnityEngine.Object> GetObject(VFXInfo.VFXType type)
	{
		return _objectMap.ContainsKey(type) ? _objectMap[type] : null;	
	}

	/// <summary>
	/// The download manager gets a copy of the queue, because OnBankVFXLoaded removes names from
	/// the queue while the download runs. With nothing queued, the ready event fires at once.
	/// </summary>
	public void DownloadBankVFX()
	{
		foreach(VFXInfo vfxInfo in VFXs)
		{
			foreach(string prefabName in vfxInfo.PrefabObjectName)
			{
				_VFXToDownload.Add(prefabName);
			}
		}
		
		if(_VFXToDownload.Count > 0)
		{
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles
				(OnBankVFXLoaded, null, new List<string>(_VFXToDownload), false);							 
		}
		else
		{
			if(OnVFXDownloaded != null)
			{
				OnVFXDownloaded(name + "VFXReady");	
			}
		}
	}

	// We need to wait for all the VFX to be downloaded. That is the only way
	// to ensure the banks are complete before we go to the arena.
	public void OnBankVFXLoaded(string prefabName, object data)
	{
		if(_VFXToDownload.Contains(prefabName))
		{
			_VFXToDownload.Remove(prefabName);
		}

		if(_VFXToDownload.Count == 0)
		{
			// Setup the object map
			_objectMap.Clear();

			// The first VFXInfo of each type wins. Its objects are kept in the same order as
			// PrefabObjectName, and each name must already be present in AssetBundleObjects.
			foreach (VFXInfo vfxInfo in VFXs)
			{
				if (_objectMap.ContainsKey(vfxInfo.Type) == false)
				{
					List<UnityEngine.Object> objects = new List<UnityEngine.Object>();

					foreach(string objectPrefabName in vfxInfo.PrefabObjectName)
					{
						objects.Add(GameFlow.SceneData.AssetBundleObjects[objectPrefabName].GetMainAsset() );
					}

					_objectMap.Add(vfxInfo.Type, objects);					
				}
			}

			// We will not be needed this list once 
			// the information is fully loaded into a dictionary
			// so let's clean it up
			VFXs.Clear();

			// VFXs is now empty, so a later DownloadBankVFX queues nothing and raises the ready
			// event at once. The built map is left as it is.
			if(OnVFXDownloaded != null)
			{
				OnVFXDownloaded(name + "VFXReady");	
			}
		}	
	}
}
