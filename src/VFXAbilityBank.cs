using System.Collections.Generic;

/// <summary>
/// A set of struct and class used when in the VFXBank list 
/// used to associate a PetAbilityType to a VFX.
/// </summary>
[System.Serializable]
public class VFXAbilityInfo
{
	/// <summary>
	/// Refer to the VFXInfo and the VFXBank classes.
	/// </summary>
	public VFXInfo.VFXType 				Type;
	/// <summary>
	/// This name is the key both for the bundle download and for the lookup in AssetBundleObjects
	/// once the download completes.
	/// </summary>
	public string						PrefabObjectName;

	/// <summary>
	/// Serves to access quickly the VFX prefab without looking 
	/// in the sound banks, bu simply by reference.
	/// We made it "non serializable" to make load the banks faster.
	/// It is then initialized when the VFX banks are loaded, which
	/// happens at the pet battle level when needed.
	/// </summary>
	[System.NonSerialized]
	public UnityEngine.Object 			PrefabObject;

	/// <summary>
	/// Where the VFX will be played. Usually the head of a pet but it 
	/// can also be used to place the VFX at a specific location in space
	/// if the object is placed at a bone location of a pet.
	/// </summary>
	public string						JointToBePlayedOn;
}

[System.Serializable]
public class PetAbilityVFXBankInfo
{
	public A2m.Server.PetAbilityType				AbilityType;
	public List<VFXAbilityInfo>						VFXs = new List<VFXAbilityInfo>();
}

/// <summary>
/// This class manages the VFX of the PetBattle ability.
/// </summary>
public class VFXAbilityBank : UnityEngine.MonoBehaviour
{
	public List<PetAbilityVFXBankInfo> 				BankList = new List<PetAbilityVFXBankInfo>();
	public delegate void OnVFXDownloadedHandler(string bankName);
	public event OnVFXDownloadedHandler OnVFXDownloaded;

	private List<string>							_VFXToDownload = new List<string>();
	
	void Awake()
	{
		//Keep the banks persistent
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;	
	}
	
	/// <summary>
	/// Every prefab name from every entry is queued. The download manager gets a copy of the queue,
	/// because OnBankVFXLoaded removes names from _VFXToDownload while that download is still
	/// running.
	/// </summary>
	public void DownloadBankVFX()
	{
		// Add in the download list all the VFX associated to this bank.
		foreach(PetAbilityVFXBankInfo bankInfo in BankList)
		{
			foreach(VFXAbilityInfo abilityInfo in bankInfo.VFXs)
			{
				_VFXToDownload.Add(abilityInfo.PrefabObjectName);
			}
		}
		
		// Start the download them
		if(_VFXToDownload.Count > 0)
		{
			// Send a copy of the list
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnBankVFXLoaded, null , new List<string>(_VFXToDownload), false);						 
		}
		else
		{
			if(OnVFXDownloaded != null)
			{
				// With nothing to download, the ready event fires at once, inside this call. The
				// argument is the GameObject name plus "VFXReady", so a bank named "Forest" raises
				// "ForestVFXReady".
				OnVFXDownloaded(name + "VFXReady");	
			}
		}
	}

	// We need to wait for all the VFX to be downloaded. That is the only way
	// to ensure the banks are complete before we go to the arena.
	public void OnBankVFXLoaded(string prefabName, object data)
	{
		// Names that were never queued are ignored. Remove takes out one occurrence, so a name
		// queued twice needs two callbacks.
		if(_VFXToDownload.Contains(prefabName))
		{
			_VFXToDownload.Remove(prefabName);
		}

		// PrefabObject is filled only after every queued name has arrived. Each name must then be
		// present in AssetBundleObjects, or the indexer throws.
		if(_VFXToDownload.Count == 0)
		{
			// Initialize the prefab pointers of the VFX in the banks.
			foreach(PetAbilityVFXBankInfo bankAbilityInfo in BankList)
			{
				foreach(VFXAbilityInfo vfxAbilityInfo in bankAbilityInfo.VFXs)
				{
					vfxAbilityInfo.PrefabObject 
						= GameFlow.SceneData.AssetBundleObjects[vfxAbilityInfo.PrefabObjectName].GetMainAsset();	
				}
			}

			if(OnVFXDownloaded != null)
			{
				OnVFXDownloaded(name + "VFXReady");	
			}
		}
	}
}
