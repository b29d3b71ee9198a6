/*
 * Drives an NPC in the scene: it listens to server NPC events, keeps only those carrying its own
 * object id, and queues an interaction for each. Update starts one queued interaction at a time,
 * and only while _isInteracting is false; interactions set that flag through SetIsInteracting when
 * they start and stop. Status events set the icon and the status, and together with the localized
 * name they gate a one-time name tag built in Update. Visibility, camera mode, input blocking and
 * quest-completion effects are switched from the same flag. Listeners added in Start are removed
 * on level load, on disable and on quit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using A2m.Server;

[RequireComponent (typeof(AnimationController))]
public class NPCController : EventController
{
	public AnimationClip AnimationIdle;
	
	[MQ]
	public FollowCamDefines.FollowCamModes CameraMode = FollowCamDefines.FollowCamModes.NPC;
	[MQ]
	public FollowCamDefines.FollowCamPriority CameraPriority = FollowCamDefines.FollowCamPriority.Highest;
	
	/// <summary>
	/// When set, Start disables the interaction key trigger and OnNpcStatus ignores all updates, so
	/// the status stays Unknown and no name tag is built.
	/// </summary>
	[MQ]
	public bool ShouldDisableNPCInteraction;
	
	private bool	_init;
	private string 	_npcName = string.Empty;

	/// <summary>
	/// Values count up from -4, so QuestCompleted is -1, Dialog is 0 and Unknown is 16; OnNpcStatus
	/// adds 4 to get an icon index.
	/// </summary>
	public enum NPCStatus
	{
		QuestUnavailable = -4,
		QuestAvailable,
		QuestInProgress,
		QuestCompleted,
		Dialog,
		Consumable,
		Cloth,
		Tailor,
		Potions,
		TrailPass,
		Food,
		Weapons,
		GeneralStore,
		Traveler,
		Pets,
		Chef,
		BlackSmith,
		Accessories,
		Decorations,
		Alchemist,
		Unknown
	}
	
	public string QuestCompletedFirework = "FX_QuestCompleted";
	public string QuestCompletedFX = "FX_NPC_QuestCompleted";
	
	
	GameObject		_fireworkFXPrefab;
	
	private AnimationController 	_animationController;
	private ObjectUniqueId			_objectUniqueId;
	private EmotionController		_emotionController;
	private ActivationController		_activationController;

	private INPCInteraction			_npcInteraction;
	private NPCStatus				_npcStatus = NPCStatus.Unknown;
	/// <summary>
	/// Server event handlers fill this queue, and Update takes one entry whenever no interaction is
	/// running.
	/// </summary>
	private Queue<INPCInteraction>	_pendingInteractions = new Queue<INPCInteraction>();
	private string					_npcDescription;

	private GameObject				_nameTagObject;
	private bool					_nameTagSet			= false;

	/// <summary>
	/// Height added to the icon in AddNameTag, divided by the icon's vertical scale.
	/// </summary>
	private const float NAME_TAG_POS_BELOW_ICON = 0.6f;
	
	//NPC interaction
	private bool 							_isInteracting		= false;
	private bool 							_visibilityOverride = false;
	private bool 							_visibilityOverrideValue = false;
	private InteractionKeyTrigger			_interactionKeyTrigger;
	
	//NPC Visibility
	private PlaneChangeVisibilityHandler 	_planeChangeVisibilityHandler = null;
	
	// Shadow
	private Projector _shadow = null;
	
	public string 	ObjectId 			{ get { return _objectUniqueId.ObjectId; } }
	public string 	NpcName 			{ get { return _npcName; } }
	public string	NPCDescription		{ get { return _npcDescription;	} }
	public NPCStatus NpcStatus 			{ get { return _npcStatus; } }
	public GameObject NameTagObject 	{ get { return _nameTagObject; } }
	public GameObject FireworkFXPrefab	{ get { return _fireworkFXPrefab; } }
		
	public bool IsInteracting 			{ get { return _isInteracting; } }
	public bool VisibilityOverride 		{ get { return _visibilityOverride; } set { _visibilityOverride = value; } }
	public bool VisibilityOverrideValue { get { return _visibilityOverrideValue; } set { _visibilityOverrideValue = value; } }
	public INPCInteraction CurrentNpcInteraction { get { return _npcInteraction; } }
	
	/// <summary>
	/// Called by Engine
	/// </summary>
	public override void Start()
	{
		base.Start();

		GameFlow.NPCList.Add(this);

		// The download is asynchronous, so FireworkFXPrefab stays null until
		// OnFireworkFXDownloaded runs.
		DownloadFireworkFX();		
		GetComponentsHandles();
		GameFlow.OnLoadLevel += OnLoadLevel;
		// Server event handlers
		GameGlobals.NpcHandler.OnNpcStatus 			+= OnNpcStatus;
		GameGlobals.NpcHandler.OnVendorData 		+= OnVendorDataList;
		GameGlobals.NpcHandler.OnNpcQuestList 		+= OnNpcQuestList;
		GameGlobals.NpcHandler.OnNpcConversation 	+= OnNpcConversation;
		// Shadow
		_shadow = gameObject.GetComponentInChildren<Projector>();
		// A projector is registered only when a child Projector exists.
		if (_shadow != null)
			GameFlow.RegisterProjector( gameObject );
		// Visibility
		_planeChangeVisibilityHandler = new PlaneChangeVisibilityHandler(gameObject, GameFlow.GameQualitySettings.Low, 
			GameFlow.GameQualitySettings.High, false);
		if (_planeChangeVisibilityHandler != null)
			StartCoroutine(_planeChangeVisibilityHandler.PreparePlaneChangeHandler());
		
		_interactionKeyTrigger = GetComponentInChildren<InteractionKeyTrigger>();
		if(_interactionKeyTrigger != null)
		{
			_interactionKeyTrigger.StartTimer = true;
			
			if(ShouldDisableNPCInteraction)
				_interactionKeyTrigger.Enabled = false;
		}
		
		//Add the animations
		_animationController.RegisterAnimation(gameObject.animation);

		// The idle animation plays only when AddAnim accepts the clip.
		if ( _animationController.AddAnim( AnimationIdle, "idle", WrapMode.Loop ) )
		{
			 _animationController.Play( "idle" );
		}

		// SetVisibilityOverride relies on this reference, which is set only here.
		_activationController = GetComponent<ActivationController>();
	}

	public void OnInitData(List<string> args)
	{
		// args[0] must be a numeric localization id, because int.Parse throws otherwise; with an
		// empty list the name stays empty and AddNameTag never runs.
		if (args.Count >= 1)
		{
			int npcId = int.Parse(args[0]);
			_npcName = GameGlobals.LocalizationHandler.GetLocalizationTextById(npcId);
		}
	}
	
	public void OnActivation()
	{
		_interactionKeyTrigger.Enabled = true;
	}
	
	public void OnDeactivation()
	{
		_interactionKeyTrigger.Enabled = false;
	}

	public void SetVisibilityOverride(bool useoverride, bool visible)
	{
		_visibilityOverride = useoverride;
		_visibilityOverrideValue = visible;
		_activationController.ChangeVisibilityOverrideTo(useoverride, visible);
	}
	
	public void OnNpcStatus(string gameObjectId, int status, int descriptionId)
	{
		// Component references are fetched at most once because of the _init guard, so repeated
		// calls cost only a check.
		GetComponentsHandles();
		
		if(_objectUniqueId.ObjectId == gameObjectId && _emotionController != null && !ShouldDisableNPCInteraction)  
		{
			_npcStatus = (NPCStatus)status;
			
			// A description id of 0 requests nothing; otherwise ReadDescription listens for the
			// text and detaches itself when the text for this object's name arrives.
			if(descriptionId != 0)
			{
				GameGlobals.DescriptionHandlerInfo.OnTextFromUiName += ReadDescription;
				GameGlobals.LocalizationHandler.RequestText(new LocalRequest.UiLocalizationRequest(gameObject.name, 0, descriptionId, GameGlobals.DescriptionHandlerInfo.OnTextFromUiName));
			}
			
			// Example: status -1 (QuestCompleted) gives index 3; with 10 icons, status 7 needs
			// index 11, and since 10 > 11 is false, index 5 is used.
			int iconId = GameFlow.HUDWindow.NPCIconList.Length > (status + 4) ? (status + 4) : 5;
			_emotionController.SetIcon(GameFlow.HUDWindow.NPCIconList[iconId]);
			
			if(status == (int)NPCStatus.QuestCompleted)
				AddQuestCompleteFX();
			
			// Clearing the flag makes the next Update build a name tag again, colored for the new
			// status.
			_nameTagSet = false;
			
			if(_isInteracting || !isVisible)
				_emotionController.ShowIcon(false);
		}
	}

	/// <summary>
	/// The last value reported to ActivationController_OnVisibility; it is combined with
	/// _isInteracting whenever icons or the name tag are shown.
	/// </summary>
	private bool isVisible = true;

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	public void Update()
	{
		// A queued interaction starts only while idle; if its Start fails, Stop clears the flag
		// and the next entry is taken on a later frame.
		if(!_isInteracting)
		{
			if(_pendingInteractions.Count > 0)
			{
				_npcInteraction = _pendingInteractions.Dequeue();
				_npcInteraction.Start();
			}
			else
				_npcInteraction = null;
		}
		
		// The interaction's Update stops it once the menu it waits on has closed.
		if(_npcInteraction != null)
			_npcInteraction.Update();
		
		AddNameTag();
		
		if (_planeChangeVisibilityHandler != null)
			_planeChangeVisibilityHandler.Update();
	}
	
	#region NPC INTERACTION
	private void OnNpcConversation(string gameObjectId, string name, Conversation conversation)
	{
		if(_objectUniqueId.ObjectId.ToString() == gameObjectId)
		{
			// The full conversation is looked up again by its dialog and conversation ids instead
			// of using the event's object.
			Conversation conv = GameFlow.DialogXML.GetConversation(conversation.DialogId, conversation.ConversationId);
			_pendingInteractions.Enqueue( new DialogInteraction(this, conv) );
		}
	}
	
	private void OnVendorDataList(Vendor vendor)
	{
		// Vendor data is ignored while a tutorial is in progress.
		if(!TutorialData.IsTutorialInProgress() && _objectUniqueId.ObjectId == vendor.GoId)
			_pendingInteractions.Enqueue( new VendorInteraction(this, vendor) );
	}
	
	private void OnNpcQuestList(string gameObjectId, string name, List<QuestStatus> quests, Conversation conversation)
	{
		if(_objectUniqueId.ObjectId.ToString() == gameObjectId)
		{
			Debug.Log("OnNpcQuestList goid=" + gameObjectId + " name=" + name + " npcInteraction=" + (_npcInteraction == null ? "null" : "not null"));
			
			//Should always make sure we're showing the last quest
			QuestStatus quest = quests[quests.Count-1];
			Conversation conv = GameFlow.DialogXML.GetConversation(conversation.DialogId, conversation.ConversationId);
			
			// quests must hold at least one entry because the last one is read by index; an
			// AVAILABLE quest is registered with the quest manager before its interaction is
			// queued.
			if(quest.Status == QuestStatus.QuestState.AVAILABLE)
				GameFlow.QuestManager.AddQuest(quest);
			
			//Quest Validator
			if(quest.Status == QuestStatus.QuestState.ASK_TO_CLOSE)
				_pendingInteractions.Enqueue(  new QuestValidatorInteraction(this, quest, conv) );
			//Quest Giver
			else
				_pendingInteractions.Enqueue(  new QuestGiverInteraction(this, quest, conv) );
		}
	}
	
	/// <summary>
	/// The dialog box is closed before the current interaction is told, and nothing happens when no
	/// interaction is running.
	/// </summary>
	protected void OnDialogBoxClose(string context)
	{
		if(_npcInteraction != null)
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.DialogBox);
			_npcInteraction.OnNpcDialogClose();
		}
	}

	/// <summary>
	/// Makes the current interaction's Stop push an extra sync event.
	/// </summary>
	public void QueueInteraction()
	{
		if(_npcInteraction != null)
			_npcInteraction.QueuedInteration = true;
	}
	
	/// <summary>
	/// This and the following forwarders do nothing when no interaction is current.
	/// </summary>
	public void ContextualInteractionEnded()
	{
		if(_npcInteraction != null)
			_npcInteraction.ContextualInteractionEnded();
	}
	
	public void OnMenuClose()
	{
		if(_npcInteraction != null)
			_npcInteraction.OnNpcInteractionMenuClose();
	}
	
	public void OnMenuCloseData(int data)
	{
		if(_npcInteraction != null)
			_npcInteraction.OnNpcInteractionMenuClose(data);
	}
	
	public void SetActiveQuestReward(int questId)
	{
		// Only a quest-validator interaction accepts a reward choice; other interaction types
		// ignore it.
		if(_npcInteraction != null && _npcInteraction is QuestValidatorInteraction)
			((QuestValidatorInteraction)_npcInteraction).SetActiveQuestReward(questId);
	}
	#endregion


	/// <summary>
	/// Called with true by StartInteraction and with false by Stop; it switches input blocking, the
	/// HUD flag, icon and name tag visibility, and the camera.
	/// </summary>
	public void SetIsInteracting(bool isInteracting)
	{
		// The key trigger is notified on both start and stop.
		if(_interactionKeyTrigger != null)
			_interactionKeyTrigger.ReceivedInteract();

		_isInteracting = isInteracting;
		
		if(isInteracting && GameFlow.PlayerController != null)
			GameFlow.PlayerController.AvatarPhys.StopVelocityX();

		GameFlow.InputController.BlockInput(isInteracting, this );
		
		//If we have another quest waiting, dont show the event icons
		GameFlow.HUDWindow.IsInNpcInteraction = isInteracting || HasAnotherQuest();
		
		// Other components on this object receive the flag; DontRequireReceiver avoids an error
		// when none listens.
		SendMessage("NpcInteraction", (object)isInteracting, SendMessageOptions.DontRequireReceiver);

		// Uses the field just assigned, so icons and the name tag hide during an interaction and
		// return afterwards only if the NPC is visible.
		UpdateVisibility(!_isInteracting && isVisible, true);

		SetCameraMode(isInteracting);
	}

	private void UpdateVisibility(bool visible, bool affectTracking)
	{
		// Only SetIsInteracting passes true, so visibility changes reported by the activation
		// controller never touch the objective tracker.
		if (affectTracking && GameFlow.HUDWindow.ObjectiveTracker != null)
			GameFlow.HUDWindow.ObjectiveTracker.HideTracking(!visible);
		
		if(_emotionController != null)
			_emotionController.ShowIcon(visible);
		
		if(_nameTagObject != null)
			_nameTagObject.SetActiveRecursively(visible);
	}

	public void ActivationController_OnVisibility(System.Object arg)
	{
		// The argument must be a boxed bool, because the cast throws for other types.
		isVisible = (bool) arg;
		UpdateVisibility(!_isInteracting && isVisible, false);
	}

	private void GetComponentsHandles()
	{
		if (!_init)
		{
			_init = true;
			
			_animationController = GetComponent<AnimationController>();
			_objectUniqueId = GetComponent<ObjectUniqueId>();
			
			_emotionController = GetComponent<EmotionController>();
		}
	}

	/// <summary>
	/// Inflates zlib data by copying 4096-byte chunks until Read returns 0, then returns every
	/// decompressed byte.
	/// </summary>
	private static byte[] DecompressZLib(byte[] data)
	{
		using (MemoryStream ms = new MemoryStream(data))
		{
			using (InflaterInputStream zlibMemStream = new InflaterInputStream(ms))
			{
				using (MemoryStream decompressedStream = new MemoryStream())
				{
					byte[] buffer = new byte[4096];
					
					int size;
					while ((size = zlibMemStream.Read(buffer, 0, buffer.Length)) > 0)
					{
						decompressedStream.Write(buffer, 0, size);
					}
					
					return decompressedStream.ToArray();
				}
			}
		}
	}

	private void AddNameTag()
	{
		// Needs a known status and a non-empty name; the flag is set first, so without an emotion
		// controller this is not retried each frame.
		if(!_nameTagSet && _npcStatus != NPCStatus.Unknown && !string.IsNullOrEmpty(_npcName))
		{
			_nameTagSet = true;

			if(_emotionController != null)
			{
				// Remember original local pos
				Vector3 orgLocalPos = _emotionController.UiIconObject.transform.localPosition;
				
				// Example: with an icon at y 2 and a scale of 0.5, the tag sits at 3.9 and the
				// icon moves to 2 + 0.6 / 0.5 = 3.2; the move repeats after each status change.
				orgLocalPos.y += 1.9f;

				float heightDiff = (_emotionController.UiIconObject.transform.localPosition.y + (NAME_TAG_POS_BELOW_ICON / _emotionController.UiIconObject.transform.localScale.y));
				_emotionController.UiIconObject.transform.localPosition = new Vector3(_emotionController.UiIconObject.transform.localPosition.x, heightDiff, _emotionController.UiIconObject.transform.localPosition.z);

				// Quests that are available or completed get a yellow tag, and every other status
				// gets grey.
				Color nameTagColor = (_npcStatus == NPCStatus.QuestAvailable || _npcStatus == NPCStatus.QuestCompleted) ? Color.yellow : new Color(0.75f,0.75f,0.75f);
				_nameTagObject = CharactersHelper.AddNameTagMesh(gameObject, GameFlow.RoomManager.NameTagMaterial, _npcName, nameTagColor, 
				                                			4, orgLocalPos, null, null, null);

				if (_nameTagObject != null)
				{
				   // A tag created during an interaction, or while the NPC is hidden, starts
				   // inactive.
				   if(_isInteracting || !isVisible) _nameTagObject.SetActiveRecursively(false);
				}
			}
		}
	}
	
	public bool HasAnotherQuest()
	{
		// Any queued interaction counts here, including vendor and dialog interactions.
		return _pendingInteractions.Count != 0;
	}
	
	private void ReadDescription(string uiName, string name, string text)
	{
		// Text for other objects' names is ignored, and the handler detaches after the first
		// match.
		if(gameObject.name == uiName)
		{
			GameGlobals.DescriptionHandlerInfo.OnTextFromUiName -= ReadDescription;
			_npcDescription = text;
		}
	}

	private void DownloadFireworkFX()
	{
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnFireworkFXDownloaded, null, QuestCompletedFirework, false);
	}
	
	private void OnFireworkFXDownloaded(string prefabName, System.Object data)
	{
		_fireworkFXPrefab = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAssetGO(prefabName);
	}
	
	private void SetCameraMode(bool setCamera)
	{
		//Only NPCTurnIn can be overwritten
		if (CameraMode != FollowCamDefines.FollowCamModes.Default
		    || GameFlow.CameraManager.GetActiveCameraInfo().Mode == FollowCamDefines.FollowCamModes.NPCTurnIn)
		{
			// With the Default mode, the camera changes only while the active camera is in
			// NPCTurnIn mode, and this includes removal on stop.
			SetCameraMode(CameraMode, CameraPriority, transform, setCamera);
		}
	}

	public void SetCameraMode(FollowCamDefines.FollowCamModes mode, FollowCamDefines.FollowCamPriority priority, Transform target, bool setCamera)
	{
		if (GameFlow.CameraManager)
		{
			// true applies this NPC's mode under this controller as owner; false removes whatever
			// entry this controller registered.
			if (setCamera)
				GameFlow.CameraManager.GetFollowCam().SetCamSetting ( mode, priority, target, 0.5f, this );
			else
				GameFlow.CameraManager.RemoveFollowCamInfo ( this );
		}
	}

	private void AddQuestCompleteFX()
	{
		if (!string.IsNullOrEmpty(QuestCompletedFX))
		{
			// The effect is attached in OnQuestCompletedFXDownloaded once the bundle arrives.
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnQuestCompletedFXDownloaded, null, QuestCompletedFX, false);
		}
	}

	public void OnQuestCompletedFXDownloaded(string prefabName, System.Object data)
	{
		// Only prefabs found in the level's prefab library are used; the effect is parented to the
		// pelvis joint inside the icon, so it moves with the icon, and nothing spawns when either
		// joint is missing.
		PrefabInfo info = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
		if (info != null)
		{
			AssetBundleDownload db = GameFlow.SceneData.AssetBundleObjects[prefabName];
			GameObject prefab= (GameObject) db.GetMainAsset();
			if (prefab != null)
			{				
				Transform joint = null;
		
				joint = _emotionController.UiIconObject.transform.FindChild(EmotionController.NpcIconChar);				
				if ( joint != null )
				{
					joint = joint.FindChild(EmotionController.NpcIconJointPelvis);
					if ( joint != null )
					{
						GameObject fx = (GameObject)GameObject.Instantiate(prefab, joint.position, Quaternion.identity);
						fx.transform.parent = joint;
					}
				}
			}
		}
	}
	
	private void OnLoadLevel( string levelName )
	{
		// This runs from level load, disable and quit; removing a handler that is not attached has
		// no effect, so repeated calls are harmless.
		RemoveDelegateListener();
	}
	
	private void OnDisable()
	{
		RemoveDelegateListener();
	}
	
	private void OnApplicationQuit()
	{
		RemoveDelegateListener();
	}
	
	private void RemoveDelegateListener()
	{
		if (_planeChangeVisibilityHandler != null)
			_planeChangeVisibilityHandler.OnDisable();
		
		GameGlobals.NpcHandler.OnVendorData 		-= OnVendorDataList;
		GameGlobals.NpcHandler.OnNpcQuestList 		-= OnNpcQuestList;
		GameGlobals.NpcHandler.OnNpcConversation 	-= OnNpcConversation;
		GameGlobals.NpcHandler.OnNpcStatus 			-= OnNpcStatus;

		GameFlow.OnLoadLevel -= OnLoadLevel;
	}
}
