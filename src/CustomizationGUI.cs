/*
 * Drives the avatar selection and creation screens. It downloads the asset bundles they need,
 * instantiates them under this object, and passes choosing, creating, deleting and starting
 * characters to the global character handler. OnSceneDownloaded collects the bundles that have
 * arrived and acts once a matching pair is present. UI children reach this object through
 * messages, and handler events are subscribed for each request and removed when the reply comes.
 * Awake must run before other calls because it builds the sound table and the new character data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using A2m.Server;

public class CustomizationGUI : MonoBehaviour 
{
#region properties

	/// <summary>
	/// ToggleActiveContainerDepth uses the active depth while a container is active and the default
	/// depth otherwise.
	/// </summary>
	public const int DEFAULT_CONTAINER_DEPTH = -2;
	public const int ACTIVE_CONTAINER_DEPTH = -10;

	public Camera _customizationCamera;

	public string DefaultLevelToLoad						= "LV_OUT_House01";
	private float _rotationSpeed							= 90.0f;
	private float _dragRotationSpeed						= 30.0f;

	/// <summary>
	/// Set while a scene is being prepared or the creation scene is running; rotation input is
	/// ignored while it is false.
	/// </summary>
	private bool _initializedCharacter						= false;

	/// <summary>
	/// Target rotation built up by RotateModel and kept within plus or minus _rotationSpeed.
	/// </summary>
	private float _aimedRotation							= 0.0f;
	private GameObject _cutomizationMonkey01				= null;


	/// <summary>
	/// Makes Update request the first bundles only once.
	/// </summary>
	private bool _started									= false;
	
	private GameObject _sceneAvatarSelection				= null;
    private GameObject _sceneSelectionPrefab				= null;
	public GameObject _sceneAvatarCreation					= null;
	private GameObject _sceneCreationPrefab					= null;

	private CharacterLightData _newCharac					= null;

	/// <summary>
	/// Names of bundles that have arrived. OnSceneDownloaded checks it for complete pairs and
	/// removes one name of a pair so the pair action does not repeat.
	/// </summary>
	private List<string> _downloadedPrefab					= new List<string>();
	/// <summary>
	/// Set when name selection is requested before the NameGenerator bundle has arrived; the
	/// bundle's arrival then starts the generator.
	/// </summary>
	private bool _waitingNamegenerator						= false;

	private const string AvatarCreationPrefabName			= "PF_CCS_AllTribes01";

	/// <summary>
	/// Slot index remembered while CreateAvatar waits for its bundles; "-1" means no slot was
	/// requested.
	/// </summary>
	private string _indexCreateAvatar						= "-1";

	private GameObject _avatar								= null;
	private GameObject customizationGameObject				= null;
	public GameObject nameGenerationGameObject				= null;
	public UICustomization customizationUI					= null;

	public	GameObject	OnSelect;
	public	GameObject	OnAccept;
	public	GameObject	OnPlay;
	public	GameObject	OnError;
	public	GameObject	OnOpenWindow;
	public	GameObject	OnCreate;
	public	GameObject	OnRandom;
	

	public	CharacterLightData	NewCharacter
	{
		get{return _newCharac;}
		set{_newCharac = value;}
	}

	/// <summary>
	/// Tag of the sound that is playing, or empty when no sound is playing.
	/// </summary>
	private string _lastSound							= String.Empty;
	private Dictionary<string, SoundScript> _sounds		= new Dictionary<string, SoundScript>();
	
	/// <summary>
	/// After setting the depth, the parent's UIContainer refreshes its children so the change takes
	/// effect. The parent must have a UIContainer.
	/// </summary>
	public static void ToggleActiveContainerDepth(MonoBehaviour beh, bool active)
	{
		UIContainer cont = beh.GetComponent<UIContainer>();
		cont.Depth = active ? ACTIVE_CONTAINER_DEPTH : DEFAULT_CONTAINER_DEPTH;
		beh.gameObject.transform.parent.gameObject.GetComponent<UIContainer>().UpdateChilds();
	}
	
#endregion
	
	public GameObject Avatar
	{
		get{return _avatar;}
		set{_avatar = value;}
	}

	/// <summary>
	/// Activates the tagged sound after deactivating the previous one. An empty tag only stops the
	/// current sound, and an unknown tag that is not empty changes nothing.
	/// </summary>
	public void PlaySound(string soundTag)
	{
		if(_sounds.ContainsKey(soundTag))
		{
			if(_lastSound != String.Empty)
			{
				_sounds[_lastSound].Deactivate();
			}
			_sounds[soundTag].Activate();
			_lastSound = soundTag;
		}
		else if(soundTag == String.Empty && _lastSound != String.Empty)
		{
			_sounds[_lastSound].Deactivate();
			_lastSound = soundTag;
		}
	}
	
	/// <summary>
	/// Awake this instance.
	/// Need to make sure the instance is awake before calling any public methods.
	/// </summary>
	public void Awake()
	{
		_newCharac = new CharacterLightData();
		// Each sound prefab is instantiated once, and its SoundScript is stored under the tag that
		// PlaySound uses.
		GameObject tmpGo = (GameObject)Instantiate(OnSelect);
		_sounds.Add("OnSelect", tmpGo.GetComponent<SoundScript>());
		tmpGo = (GameObject)Instantiate(OnPlay);
		_sounds.Add("OnPlay", tmpGo.GetComponent<SoundScript>());
		tmpGo = (GameObject)Instantiate(OnAccept);
		_sounds.Add("OnAccept", tmpGo.GetComponent<SoundScript>());
		tmpGo = (GameObject)Instantiate(OnOpenWindow);
		_sounds.Add("OnOpenWindow", tmpGo.GetComponent<SoundScript>());
		tmpGo = (GameObject)Instantiate(OnError);
		_sounds.Add("OnError", tmpGo.GetComponent<SoundScript>());
		tmpGo = (GameObject)Instantiate(OnCreate);
		_sounds.Add("OnCreate", tmpGo.GetComponent<SoundScript>());
		tmpGo = (GameObject)Instantiate(OnRandom);
		_sounds.Add("OnRandom", tmpGo.GetComponent<SoundScript>());
	}

	public static bool IsValidTribe(TribeType tribe)
	{
		switch (tribe) 
		{
			case TribeType.TRIBE_IROQUOIS :
			case TribeType.TRIBE_SAMURAI :
			case TribeType.TRIBE_MAFIA :
			case TribeType.TRIBE_GLADIATOR :
			return true;
		default :
			return false;
		}
	}
	
	/// <summary>
	/// Called once for each downloaded bundle, with the bundle's name. It records the name in the
	/// scene data's loaded list without duplicates and handles the bundle's main asset. If a pair
	/// is then complete, it shows the selection UI (selection scene plus player selection) or opens
	/// creation (customization plus creation prefab). Unknown names return before the pair check.
	/// </summary>
	private void OnSceneDownloaded(string namePrefab, object data)
	{
		_initializedCharacter = true;

		if( !string.IsNullOrEmpty(namePrefab) &&  !GameFlow.SceneData.InitialBundleLoaded.Contains(namePrefab) )
		{
			GameFlow.SceneData.InitialBundleLoaded.Add(namePrefab);
		}

		switch (namePrefab) 
		{
			case "AvatarSelectionScene":
			{
				if( _sceneSelectionPrefab == null )
				{
					_sceneSelectionPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset("AvatarSelectionScene");
					_sceneAvatarSelection = (GameObject)Instantiate (_sceneSelectionPrefab, new Vector3(0f, 0.8f, 0f), Quaternion.Euler(new Vector3(0f, 0f, 0f)));
				}
				_downloadedPrefab.Add("AvatarSelectionScene");
				break;
			}
			
			case "PlayerSelection":
			{
				GameObject playerSelectionPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset("PlayerSelection");
				GameObject playerSelection = (GameObject)Instantiate (playerSelectionPrefab);
                playerSelection.transform.parent = transform;
				playerSelection.name = "PlayerSelection";
				_downloadedPrefab.Add("PlayerSelection");
				break;
			}
		
			case "Customization":
			{
				GameObject customizationPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset("Customization");
				customizationGameObject = (GameObject)Instantiate(customizationPrefab);
                customizationGameObject.transform.parent = transform;
				customizationGameObject.name = "Customization";
	            customizationUI = customizationGameObject.GetComponent<UICustomization>();
				_downloadedPrefab.Add("Customization");
				break;
			}
		
			case AvatarCreationPrefabName:
			{
				// The prefab is only cached here; CreateAvatar instantiates it.
				_sceneCreationPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(AvatarCreationPrefabName);
				_downloadedPrefab.Add(AvatarCreationPrefabName);
				break;
			}
		
			case "NameGenerator":
			{
				GameObject nameGenPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset("NameGenerator");
				nameGenerationGameObject = (GameObject)Instantiate(nameGenPrefab);
                nameGenerationGameObject.transform.parent = transform;
				nameGenerationGameObject.name = "NameGenerator";
				// Name selection was requested earlier, so the loading screen is hidden and the
				// generator starts now.
				if (_waitingNamegenerator)
				{
					GameFlow.EnableLoadingScreen(false,false);
					BroadcastMessage("StartNameGenerator");
					_waitingNamegenerator = false;
				}
				_downloadedPrefab.Add("NameGenerator");
				gameObject.GetComponent<UIContainer>().UpdateChilds();
				break;
			}
		
			default: return;
		}
			
		if(_downloadedPrefab.Contains("AvatarSelectionScene") && _downloadedPrefab.Contains("PlayerSelection"))
		{
			GameFlow.EnableLoadingScreen(false,false);
			gameObject.GetComponent<UIContainer>().UpdateChilds();
			OnPlayerSelection(GameFlow.Manager.PlayersSelection);
			// Removing the selection scene name stops this branch from running again on later
			// callbacks.
			_downloadedPrefab.Remove("AvatarSelectionScene");
			_initializedCharacter = false;
		}
		else if(_downloadedPrefab.Contains("Customization") && _downloadedPrefab.Contains(AvatarCreationPrefabName))
		{
			gameObject.GetComponent<UIContainer>().UpdateChilds();
			GameFlow.EnableLoadingScreen(false,false);
			// With no characters, creation opens in slot "4". Otherwise it uses a slot stored by
			// an earlier CreateAvatar call, if there is one.
			if(GameFlow.Manager.PlayersSelection.Count == 0)
			{
				CreateAvatar("4");
			}
			else if(_indexCreateAvatar != "-1")
			{
				CreateAvatar(_indexCreateAvatar);
			}
			_downloadedPrefab.Remove("Customization");
			// The name generator bundle is fetched afterwards, and its arrival comes back through
			// this method.
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(OnSceneDownloaded), null, "NameGenerator", false);
			_initializedCharacter = false;
		}
	}
	
	private void OnApplicationQuit()
	{
		GameGlobals.CharacterHandler.OnCharacterDelete -= OnCharacterDeleted;
        GameGlobals.CharacterHandler.OnCharacterDeleteFailed -= OnCharacterDeleteFailed;
	}

	private void OnDisable() 
	{
		GameGlobals.CharacterHandler.OnCharacterDelete -= OnCharacterDeleted;
        GameGlobals.CharacterHandler.OnCharacterDeleteFailed -= OnCharacterDeleteFailed;
	}

	/// <summary>
	/// Finds the character by name and asks the handler to choose it with the current tribe, then
	/// waits for OnCharacterData. A name that is not in the list does nothing.
	/// </summary>
	private void PlayGame(string monkeyName)
	{
		LogFacade.debug(LogFacade.Context.CustomizationGUI, "ISD: PlayGame");
		GameFlow.LoadingScreen.InitSequenceDone = true;
		
		for (int iPlayerInfo = 0; iPlayerInfo < GameFlow.Manager.PlayersSelection.Count; iPlayerInfo++)
		{
			if (GameFlow.Manager.PlayersSelection[iPlayerInfo].Name == monkeyName)
			{				
				GameGlobals.CharacterHandler.ChooseCharacter(GameFlow.Manager.PlayersSelection[iPlayerInfo].Name, GameFlow.Manager.TribeSelection);
                GameGlobals.CharacterHandler.OnCharacterData += OnCharacterData;
				Omniture.LogOmniture("mq.user.setMonkeyLevel",GameFlow.Manager.PlayersSelection[iPlayerInfo].GlobalLevel.ToString());
				break;
			}
		}
	}
	
	private void OnPlayerSelection(List<CharacterLightData> characters)
	{
		GameFlow.EnableLoadingScreen(false,false);
		BroadcastMessage("DisplayPlayers", characters, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Sends a delete request for each matching character. The success and failure handlers both
	/// unsubscribe and broadcast CharacterDeleted with the outcome.
	/// </summary>
	private void DeleteAvatarConfirmed(string monkeyName)
	{
		for (int iPlayerInfo = 0; iPlayerInfo < GameFlow.Manager.PlayersSelection.Count; iPlayerInfo++)
		{
			if (GameFlow.Manager.PlayersSelection[iPlayerInfo].Name == monkeyName)
			{
                GameGlobals.CharacterHandler.OnCharacterDelete += OnCharacterDeleted;
                GameGlobals.CharacterHandler.OnCharacterDeleteFailed += OnCharacterDeleteFailed;
                GameGlobals.CharacterHandler.DeleteCharacter(GameFlow.Manager.PlayersSelection[iPlayerInfo].Name);
			}
		}
	}
	
	private void OnCharacterDeleted()
	{
        GameGlobals.CharacterHandler.OnCharacterDelete -= OnCharacterDeleted;
        GameGlobals.CharacterHandler.OnCharacterDeleteFailed -= OnCharacterDeleteFailed;
		BroadcastMessage("CharacterDeleted",true,SendMessageOptions.DontRequireReceiver);
	}
	
	private void OnCharacterDeleteFailed()
	{
        GameGlobals.CharacterHandler.OnCharacterDelete -= OnCharacterDeleted;
        GameGlobals.CharacterHandler.OnCharacterDeleteFailed -= OnCharacterDeleteFailed;
		BroadcastMessage("CharacterDeleted",false,SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Builds a fixed female character named "bot" + user name + "_" + index (user "abc" with index
	/// "2" gives "botabc_2"), with preset part values and colours. It then creates the character in
	/// the gladiator tribe and waits for OnCharacterData.
	/// </summary>
	private void AutoCreate(string index)
	{
		CharacterLightData newCharac = new CharacterLightData();
		
		newCharac.Name = "bot" + GameGlobals.Connection.myUserName +"_"+ index;
		newCharac.Gender = UICustomization.FEMALE;
		CharacterCustomData.Color skin = new CharacterCustomData.Color(0.58f,0.301f,0.149f);
		CharacterCustomData.Color eyebrow = new CharacterCustomData.Color(0.0f,0.0f,0.0f);
		CharacterCustomData.Color fur = new CharacterCustomData.Color(0.96f,0.819f,0.59f);
		
		newCharac.Customization.addValue(CustomDataProperties.HEAD, 0);
		newCharac.Customization.addColor(CustomDataProperties.HEAD, fur);
		
		newCharac.Customization.addValue(CustomDataProperties.BODY, 0);
		newCharac.Customization.addColor(CustomDataProperties.BODY, fur);

		newCharac.Customization.addValue(CustomDataProperties.SKIN, 0);
		newCharac.Customization.addColor(CustomDataProperties.SKIN, skin);
		
		newCharac.Customization.addValue(CustomDataProperties.EYEBROW, 0);
		newCharac.Customization.addColor(CustomDataProperties.EYEBROW, eyebrow);

		_newCharac = newCharac;
        GameGlobals.CharacterHandler.OnCharacterData += OnCharacterData;
        GameGlobals.CharacterHandler.CreateCharacter(newCharac.Name, string.Empty, string.Empty, _newCharac, TribeType.TRIBE_GLADIATOR);
	}

	/// <summary>
	/// Starts the name generator at once if its bundle is present. Otherwise it shows the loading
	/// screen and sets a flag so that OnSceneDownloaded starts the generator when the bundle
	/// arrives.
	/// </summary>
	private void StartNameSelection(CharacterLightData newCharac)
	{
		_newCharac = newCharac;
		if(_downloadedPrefab.Contains("NameGenerator"))
		{
			BroadcastMessage("StartNameGenerator");
		}
		else
		{
			GameFlow.EnableLoadingScreen(true,false);
			_waitingNamegenerator = true;
		}
	}

	/// <summary>
	/// If the creation prefab is not cached yet, it downloads both creation bundles and stores the
	/// index, and OnSceneDownloaded later calls back here. Once the prefab is cached, it hides the
	/// selection scene and shows or instantiates the creation scene. It then names the character
	/// user name + "_" + index and broadcasts StartCustomization.
	/// </summary>
	private void CreateAvatar(string index)
	{
		if(_sceneCreationPrefab == null)
		{
			GameFlow.EnableLoadingScreen(true,false);
			List<string> bundleNames = new List<string>{"Customization", AvatarCreationPrefabName};
			_indexCreateAvatar = index;
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(OnSceneDownloaded), null, bundleNames, false);
		}
		else
		{
			if (_sceneAvatarSelection != null)
			{
				_sceneAvatarSelection.SetActiveRecursively(false);
			}

			if (_sceneAvatarCreation == null)
			{
				_sceneAvatarCreation = (GameObject)Instantiate (_sceneCreationPrefab, new Vector3(15.5f, 97f, 1f), Quaternion.Euler(new Vector3(0f, 0f, 0f)));
			}
			else
			{
				_sceneAvatarCreation.SetActiveRecursively(true);
			}
			
			_newCharac.Name = GameGlobals.Connection.myUserName + "_" + index;
			// The broadcast argument is true for slot "4" or when the player has no characters
			// yet.
			if(index == "4" || GameFlow.Manager.PlayersSelection.Count == 0)
			{
				BroadcastMessage("StartCustomization", true, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				BroadcastMessage("StartCustomization", false, SendMessageOptions.DontRequireReceiver);
			}

			_initializedCharacter = true;
		}
	}

	public void SetAvatar( GameObject avatar)
	{
		_cutomizationMonkey01 = avatar;
	}
	/// <summary>
	/// Shows the selection scene and UI again and hides the creation objects without destroying
	/// them. The selection scene must already be instantiated.
	/// </summary>
	private void ReturnToSelectionWindow()
	{
		_sceneAvatarSelection.SetActiveRecursively(true);
		BroadcastMessage("ShowSelectionUI", null, SendMessageOptions.DontRequireReceiver);
		OnPlayerSelection(GameFlow.Manager.PlayersSelection);
		HideCharacterCustomization();
	}
	
	/// <summary>
	/// Lets the customization UI remove its avatar before the three objects are destroyed.
	/// </summary>
	private void DestroyCharacterCustomization()
	{	
		if (customizationGameObject != null)
		{
	    	UICustomization customization = customizationGameObject.GetComponent<UICustomization>();
			customization.DestroyCustomizationAvatar();
		}
						
		Destroy(customizationGameObject);
		Destroy(nameGenerationGameObject);
		Destroy(_sceneAvatarCreation);
	}
	
	private void HideCharacterCustomization()
	{
		if (nameGenerationGameObject != null)
		{
	    	UIContainer name = nameGenerationGameObject.GetComponent<UIContainer>();
			name.SetDisplay(false);
		}
		if (customizationGameObject != null)
		{
	    	UIContainer customization = customizationGameObject.GetComponent<UIContainer>();
			customization.SetDisplay(false);
		}
		if (_sceneAvatarCreation != null)
		{
			_sceneAvatarCreation.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// A null player is ignored and the subscription stays in place. Otherwise it unsubscribes and
	/// marks customization as done. It turns off an active bot status, and also an active adventure
	/// status for non-subscribers, then destroys the creation objects and starts play.
	/// </summary>
	public void OnCharacterData(int userId, SyncedPlayer player, CharacterLightData characterLightData, string levelName)
	{
        if (player != null)
        {
            GameGlobals.CharacterHandler.OnCharacterData -= OnCharacterData;
			GameGlobals.IsCustomizationDone = true;
            LogFacade.debug(LogFacade.Context.CustomizationGUI, "ISD: OnCharacterData");

            GameFlow.LoadingScreen.InitSequenceDone = true;

            if (characterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.BOT) == true)
            {
				GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.BOT,false,true);
            }

			if ((GameFlow.Subscribe == false) && (characterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.ADVENTURE) == true))
			{
				GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.ADVENTURE,false,true);
			}
						
            DestroyCharacterCustomization();
            GameGlobals.ExtLevelEditor.StartPlay();
        }
    }

	/// <summary>
	/// Checked every frame until the player list exists. Then it picks the selection bundles if
	/// characters exist, or the creation bundles if the list is empty.
	/// </summary>
	private void Update()
	{
		if(!_started && GameFlow.Manager.PlayersSelection != null)
		{
			_started = true;
			List<string> bundleNames = new List<string>();
			if(GameFlow.Manager.PlayersSelection.Count != 0)
			{
				bundleNames.Add("AvatarSelectionScene");
				bundleNames.Add("PlayerSelection");
			}
			else
			{
				bundleNames.Add("Customization");
				bundleNames.Add(AvatarCreationPrefabName);
			}
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(OnSceneDownloaded), null, bundleNames, false);
		}
	}
	
	/// <summary>
	/// Only the two rotate buttons are handled, and only while a character is initialized.
	/// </summary>
	public void ItemClicked( string itemName)
	{
        if (_initializedCharacter)
        {
		    switch (itemName) 
		    {
		    case "< Rotate":
				    RotateModel( false);
				    break;
		    
		    case "Rotate >":
				    RotateModel( true);
			    break;
		    
		    default: break;
		    }
        }
	}

	/// <summary>
	/// Each call moves the target by a third of _rotationSpeed, which is 30 with the default of 90.
	/// Reversing direction first resets the target to zero. With the clamp, four right clicks give
	/// 30, 60, 90, 90.
	/// </summary>
	public void RotateModel( bool rotateRight)
	{
		if (_cutomizationMonkey01 != null && _initializedCharacter)
		{
			if (rotateRight)
			{
				if( _aimedRotation < 0.0f ) _aimedRotation = 0.0f;
				_aimedRotation+= _rotationSpeed/3.0f;
			}
			else
			{
				if( _aimedRotation > 0 ) _aimedRotation = 0.0f;
				_aimedRotation-= _rotationSpeed/3.0f;
			}
			
			_aimedRotation = Mathf.Clamp (_aimedRotation,-1.0f* _rotationSpeed, _rotationSpeed) ;
		}
		else
		{
			GameFlow.LogError("Customization monkey not found");
		}		
	}
	
	/// <summary>
	/// The turn scales with frame time; for example, an input of 2 with a speed of 30 over a 0.02 s
	/// frame turns 1.2 degrees.
	/// </summary>
	public void MouseRotationX( float rotateAngle)
	{
		if (_cutomizationMonkey01 != null && _initializedCharacter)
		{	
			Vector3 rotationAngle = _cutomizationMonkey01.transform.rotation.eulerAngles;	
			rotationAngle.y += rotateAngle * _dragRotationSpeed * Time.deltaTime;
			_cutomizationMonkey01.transform.rotation = Quaternion.Euler( rotationAngle );
		}
		else
		{
			GameFlow.LogError("Customization monkey not found");
		}
	}
}
