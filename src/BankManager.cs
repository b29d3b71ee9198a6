using System.Collections.Generic;
using UnityEngine;

// Base of the bank managers: downloads bank prefabs by bundle name, keeps one instance of each,
// and tells the callers of LoadBank when their bank is there.
public class BankManager : MonoBehaviour
{
	public delegate void OnBankLoadedDelegate(string bankName);

	protected Dictionary<string, GameObject> _objectBanks = new Dictionary<string, GameObject>();
	private Dictionary<string, OnBankLoadedDelegate> _pendingBanks = new Dictionary<string, OnBankLoadedDelegate>();

	protected virtual void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
	}

	// False when the bank is not a known asset; a loaded bank answers at once, a bank being
	// downloaded answers all its callers when it arrives.
	public bool LoadBank(string bankName, OnBankLoadedDelegate onBankLoaded)
	{
		if (string.IsNullOrEmpty(bankName) || GameFlow.SceneData.PrefabLibrary.GetAssetInfo(bankName) == null)
		{
			Debug.LogError("BankManager: no asset for bank '" + bankName + "'");
			return false;
		}
		if (IsBankLoaded(bankName))
		{
			if (onBankLoaded != null)
			{
				onBankLoaded(bankName);
			}
			return true;
		}
		if (_pendingBanks.ContainsKey(bankName))
		{
			_pendingBanks[bankName] += onBankLoaded;
			return true;
		}
		_pendingBanks.Add(bankName, onBankLoaded);
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnBankLoaded, null, bankName, true);
		return true;
	}

	protected void OnBankLoaded(string bankName, object data)
	{
		if (!IsBankLoaded(bankName))
		{
			GameObject prefab = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAssetGO(bankName);
			if (prefab != null)
			{
				GameObject bank = (GameObject)Instantiate(prefab);
				bank.name = bankName;
				_objectBanks[bankName] = bank;
			}
			else
			{
				Debug.LogError("BankManager: bank '" + bankName + "' holds no prefab");
			}
		}
		OnBankLoadedDelegate callbacks;
		if (_pendingBanks.TryGetValue(bankName, out callbacks))
		{
			_pendingBanks.Remove(bankName);
			if (callbacks != null)
			{
				callbacks(bankName);
			}
		}
	}

	public bool IsBankLoaded(string bankName)
	{
		GameObject bank;
		return bankName != null && _objectBanks.TryGetValue(bankName, out bank) && bank != null;
	}

	public GameObject GetBank(string bankName)
	{
		GameObject bank;
		return bankName != null && _objectBanks.TryGetValue(bankName, out bank) ? bank : null;
	}
}
