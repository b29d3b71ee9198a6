/*
 * Loads the bundle of every cloth, tool and accessory item and puts each one in turn on the test
 * character through the avatar controller. Each finished download pushes its main asset onto a
 * stack and re-enables the component. Update pops one add-on at a time. OnCustomizationDone,
 * reached through the controller callback, clears the busy flag and unloads that bundle before the
 * next add-on.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;

public class CustomizationTestManager : MonoBehaviour
{
	private bool _createOutputFile;

	bool _processingAddOnTest=false;
	GameObject _currentAddOn;

	Stack<GameObject> _addOnPrefabs= new Stack<GameObject>();

	StreamWriter _streamWriter;
	
	CustomAvatarController _customAvatarController;

	/// <summary>
	/// Does nothing unless paperMonkey has a CustomAvatarController. Items with an empty prefab
	/// name are logged and skipped.
	/// </summary>
	public void StartTest( GameObject paperMonkey, bool createOutputFile )
	{
		if( paperMonkey != null )
		{
			_customAvatarController = paperMonkey.GetComponent<CustomAvatarController>();
			if( _customAvatarController != null )
			{
				List<ItemDescription> itemDescriptions =  GameGlobals.ItemHandler.GetItemsDescription( ItemFilterCategory.CLOTH );
				itemDescriptions.AddRange( GameGlobals.ItemHandler.GetItemsDescription( ItemFilterCategory.TOOL ) );
				itemDescriptions.AddRange( GameGlobals.ItemHandler.GetItemsDescription( ItemFilterCategory.ACCESSORY ) );

				List<string> BundleNames= new List<string>();

				foreach( ItemDescription itemDesc in itemDescriptions )
				{
					if(!string.IsNullOrEmpty(itemDesc.PrefabName))
					{
						BundleNames.Add(itemDesc.PrefabName);
					}
					else
					{
						Debug.Log("CustomizationTestManager ERROR: An item had an invalid prefab name, skipping item. "+itemDesc.ToString());
					}
				}

				GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(OnPrefabDownloadComplete), null, BundleNames, false);
			}
		}
	}

	/// <summary>
	/// Queues only prefabs that the level's prefab library knows and whose main asset is not null.
	/// </summary>
	private void OnPrefabDownloadComplete(string prefabName, object data)
	{
		PrefabInfo MyPrefab = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
		
		if (MyPrefab != null)
		{
			AssetBundleDownload abd = GameFlow.SceneData.AssetBundleObjects[MyPrefab.Name];
			
			GameObject tGO = (GameObject)abd.GetMainAsset();
			
			if( tGO!= null )
			{							
				_addOnPrefabs.Push(tGO);
				enabled = true;
			}
		}
	}

	public void Update()
	{
		if( _customAvatarController != null )
		{
			// The busy flag stops a second add-on from starting before the controller reports that
			// the current one is done.
			if( _processingAddOnTest == false && _addOnPrefabs.Count > 0 )
			{
				_processingAddOnTest = true;

				_currentAddOn = _addOnPrefabs.Pop();
				TestAddOn( _currentAddOn  );
			}
			else if( _addOnPrefabs.Count <= 0 )
			{
				// Disabling when the stack is empty can happen before any download arrives; the next
				// completed download enables the component again.
				GetComponent<CustomizationTestManager>().enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Clears the character's equipment and equips only the item whose prefab name matches the
	/// add-on, in its subcategory slot. It then asks the controller to apply the change and to call
	/// back this object.
	/// </summary>
	private void TestAddOn(GameObject AddOn)
	{
		CharacterLightData character = (CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character;
		character.Equipment.clear();
		
		ItemDescription tmpDescription = GameGlobals.ItemHandler.GetItemFromPrefabName(_currentAddOn.name);
		
		character.Equipment.equipSlot(tmpDescription.SubCategoryId, tmpDescription, false);
		
		_customAvatarController.SetCustomizationWithCB( character, false, gameObject );
	}

	#region CustomHandler
	/// <summary>
	/// Frees the way for the next test and unloads the tested bundle and any unused assets.
	/// </summary>
	private void OnCustomizationDone()
	{
		_processingAddOnTest = false;
		GameFlow.SceneData.UnloadBundle(_currentAddOn.name);
		Resources.UnloadUnusedAssets();
		
		Debug.Log("CustomizationTestManager : Nb Items Left : "+ _addOnPrefabs.Count);
	}
	
	private void OnApplicationQuit()
	{
		if( _createOutputFile )
			_streamWriter.Close();
	}
#endregion
}
