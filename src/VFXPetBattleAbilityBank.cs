using System.Collections.Generic;

/// <summary>
/// A set of struct and class used when in the VFXBank list 
/// used to associate a PetAbilityType to a VFX.
/// </summary>
[System.Serializable]
public class PetBattleAbilityVFXBankInfo
{
	public PetBattleArena.PetBattleAbilityType	AbilityType;
	public PetBattleArena.PetBattleAbilityIndex	AbilityIndex;
	public List<VFXAbilityInfo>					VFXs = new List<VFXAbilityInfo>();
}

/// <summary>
/// This class manages the VFX of the PetBattle ability.
/// </summary>
public class VFXPetBattleAbilityBank : UnityEngine.MonoBehaviour
{
	public List<PetBattleAbilityVFXBankInfo> 	BankList = new List<PetBattleAbilityVFXBankInfo>();
	public delegate void OnVFXDownloadedHandler(string bankName);
	public event OnVFXDownloadedHandler OnVFXDownloaded;

	private List<string>						_VFXToDownload = new List<string>();

	
	void Awake()
	{
		//Keep the banks persistent
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;	
	}
	
	/// <summary>
	/// Every ability entry's prefab name is queued. The download manager gets a copy of the queue,
	/// because names are removed from _VFXToDownload as they arrive.
	/// </summary>
	public void DownloadBankVFX()
	{
		// Add in the download list all the VFX associated to this bank.
		foreach(PetBattleAbilityVFXBankInfo bankInfo in BankList)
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
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnBankVFXLoaded, 
			                                                                          null, 
			                                                                          new List<string>(_VFXToDownload), 
			                                                                          false);						 
		}
		else
		{
			if(OnVFXDownloaded != null)
			{
				// With nothing to download, the ready event fires at once, named after this
				// GameObject plus "VFXReady".
				OnVFXDownloaded(name + "VFXReady");	
			}
		}
	}

	// We need to wait for all the VFX to be downloaded. That is the only way
	// to ensure the banks are complete before we go to the arena.
	public void OnBankVFXLoaded(string prefabName, object data)
	{
		// Names that were never queued are ignored. Remove drops a single occurrence per callback.
		if(_VFXToDownload.Contains(prefabName))
		{
			_VFXToDownload.Remove(prefabName);
		}

		// Prefab pointers are set only after the queue empties. Each name must be present in
		// AssetBundleObjects, or the indexer throws.
		if(_VFXToDownload.Count == 0)
		{
			// Initialize the prefab pointers of the VFX in the banks.
			foreach(PetBattleAbilityVFXBankInfo bankAbilityInfo in BankList)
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
