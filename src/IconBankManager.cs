/*
 * Keeps the registry of icon banks keyed by bank name, publishes itself as
 * GameFlow.IconBankManager while enabled, and resolves an item's icon by asking each registered
 * bank in turn, falling back to PlaceHolderIcon. Banks join through RegisterBank from their own
 * Start, are fetched on demand by the LoadBankBlocking coroutine, and those not loaded at startup
 * are removed by DestroyNonPersistentIconBanks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IconBankManager : BankManager
{
	public const string MAIN_BANK_PATH_PREFIX = "Assets/Prefabs/Icons/";

	public const string VGMT_BANK_PATH_PREFIX = "Assets/Prefabs/VGMT/Collectible/Icons/";

	public const string PETS_BANK_PATH_PREFIX = "Assets/Prefabs/VGMT/Pets/Icons/";

	public const string INITIALPAYLOAD_BANK_NAME = "IconBank_InitialPayload";

	public const string MAIN_BANK_NAME = "IconBank_Main";

	public const string VGMT_BANK_NAME = "IconBank_VGMT";

	public const string PETS_BANK_NAME = "IconBank_Pets";

	public const string ACHIEVEMENTS_BANK_NAME = "IconBank_Achievements";

	public Texture2D PlaceHolderIcon;

	protected override void Awake()
	{
		GameFlow.IconBankManager = this;
		base.Awake();
	}

	private void OnEnable()
	{
		GameFlow.IconBankManager = this;
	}

	private void OnDisable()
	{
		GameFlow.IconBankManager = null;
	}

	/// <summary>
	/// Maps a bank name to its prefab path; "IconBank_Pets" gives
	/// "Assets/Prefabs/VGMT/Pets/Icons/IconBank_Pets.prefab", and any unlisted name uses the main
	/// icons prefix.
	/// </summary>
	public static string GetBankPath(string bankName)
	{
		string pathPrefix = string.Empty;
		switch (bankName)
		{
		case "IconBank_VGMT":
			pathPrefix = "Assets/Prefabs/VGMT/Collectible/Icons/";
			break;
		case "IconBank_Pets":
			pathPrefix = "Assets/Prefabs/VGMT/Pets/Icons/";
			break;
		case "IconBank_Main":
		case "IconBank_Achievements":
		default:
			pathPrefix = "Assets/Prefabs/Icons/";
			break;
		}
		return pathPrefix + bankName + ".prefab";
	}

	public void RegisterBank(IconBank bank)
	{
		if (bank != null)
		{
			// Removing first lets a bank re-register, or replace one with the same Name, without a
			// duplicate-key error from Add.
			UnregisterBank(bank);
			_objectBanks.Add(bank.Name, bank.gameObject);
		}
	}

	public void UnregisterBank(IconBank bank)
	{
		if (bank != null && _objectBanks.ContainsKey(bank.Name))
		{
			_objectBanks.Remove(bank.Name);
		}
	}

	public static void DestroyNonPersistentIconBanks()
	{
		if (GameFlow.IconBankManager != null)
		{
			// Reaches IconBank.DestroyIfNotLoadedAtStartup on this object and its children;
			// objects without that method are skipped.
			GameFlow.IconBankManager.gameObject.BroadcastMessage("DestroyIfNotLoadedAtStartup", null, SendMessageOptions.DontRequireReceiver);
		}
	}

	public Texture2D GetItemIcon(string prefabName)
	{
		Texture2D result = null;
		if (prefabName != null)
		{
			foreach (KeyValuePair<string, GameObject> objectBank in _objectBanks)
			{
				// Skips entries whose GameObject has been destroyed; the first bank that returns a
				// texture wins.
				if (!(objectBank.Value != null))
				{
					continue;
				}
				IconBank iconBank = objectBank.Value.GetComponent<IconBank>();
				if (!(iconBank != null))
				{
					continue;
				}
				result = iconBank.GetIcon(prefabName);
				if (result != null)
				{
					break;
				}
			}
		}
		if (result == null)
		{
			result = PlaceHolderIcon;
		}
		return result;
	}

	public IEnumerator LoadBankBlocking(string bankName)
	{
		if (IsBankLoaded(bankName))
		{
			yield break;
		}
		// Waits for the asset bundle named after the bank, then reports the bank loaded to the
		// base class.
		yield return GameFlow.SceneData.AssetBundleDownloadManager.BlockingDownLoadOfThisBundle(bankName, false);
		OnBankLoaded(bankName, null);
	}
}
