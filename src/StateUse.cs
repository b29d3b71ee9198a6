/*
 * Runs the use of a hotbar item. In consumes the item and looks for its GadgetController, then Use
 * picks the animation clip, changes physics (freezing in the air, stopping horizontal speed,
 * underwater) and chooses the gadget prefab name. While the clip plays, OnLateUpdate sends gadget
 * appear and disappear sync events at the gadget's times, and restores backed-up physics once the
 * clip ends. LateExecute counts elapsed time and checks transitions every frame. Several of them
 * may cut the use short only when _canInterupt is set and enough time has passed. Out hides a
 * gadget left visible, opens the recipe book for scrolls and releases any moving platform.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/Use")]
public class StateUse : State
{
	const float MIN_TIME_BEFORE_INTERUPT = 0.3f;

	public List<string> Animations = new List<string>();
	public string ScrollPrefabName;
	public string SuperpackPrefabName;
	public string SurpriseBagPrefabName;
	
	AnimationController _animationController;
	PlayerController _playerController;
	AvatarSyncEventGenerator _avatarSyncEventGenerator;
	AvatarPhysic _avatarPhys;
	
	string _gadgetPrefabName;
	/// <summary>
	/// -1 means no timed appear or disappear event for this use.
	/// </summary>
	float _gadgetAppearTime = -1f;
	float _gadgetDisappearTime = -1f; 
	/// <summary>
	/// Each flag makes sure its event is sent at most once per use.
	/// </summary>
	bool _appearSent;
	bool _disappearSent;
	bool _monkeyOnPlatform;
	/// <summary>
	/// Name of the clip started by Use; empty when no clip was chosen.
	/// </summary>
	string _playingAnim = string.Empty;

	GadgetController _gadgetController;
	A2m.Server.ItemDescription _usedItem;
		
	/// <summary>
	/// -1 means there is no recipe page to open.
	/// </summary>
	int _recipeId = -1;
	MovingPlatformClient _movingPlatformClient;
	
	bool _interupted;
	/// <summary>
	/// Seconds since entering the state, added up in LateExecute, not a timestamp.
	/// </summary>
	float _startTime;
	/// <summary>
	/// Set by StopInAir; the saved velocities are put back when the clip ends.
	/// </summary>
	bool _backUpPhysic;
	Vector2 _backUpVelocity = Vector2.zero;
	Vector2 _backUpAirFlowVelocity = Vector2.zero;
	/// <summary>
	/// In does not reset these two values, but they only take effect while _canInterupt is true,
	/// and In clears that flag.
	/// </summary>
	float _interuptTime = 1.0f; // Min time to interupt
	float _interuptJumpTime = 1.0f;
	bool _canInterupt;
	
	
	public void Start()
	{
		_animationController = GetComponent<AnimationController>();
		_playerController = GetComponent<PlayerController>();				
		_movingPlatformClient = GetComponent<MovingPlatformClient>();
		_avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();
		_avatarPhys = _playerController.AvatarPhys;
		AddAnims();
	}
	void AddAnims()
	{
		foreach(string anim in Animations)
		{			
			// Clips are registered without the "USE_" prefix, so "USE_Eat" is played as "Eat".
			_animationController.AddAnim(anim, anim.Replace("USE_", ""), WrapMode.ClampForever);
		}
	}
	
	#region State Methods	
	//------------------------------------------------------------------------
	public override void In()
	{	
		// The same component serves every use, so all per-use state is cleared first.
		_recipeId = -1;
		_gadgetPrefabName = string.Empty;
		_gadgetAppearTime = -1f;
		_gadgetDisappearTime = -1f;
		_gadgetController = null;
		_usedItem = null;
		
		_interupted = false;			
		_startTime = 0.0f;			
		_backUpPhysic = false;				
		_canInterupt = false;
		_appearSent = false;
		_disappearSent = false;
		_monkeyOnPlatform = false;
						
		// Null means no item was used, and the state falls straight back to idle.
		_usedItem = GameFlow.PlayerStatus.UseHotbarItem(_avatarPhys.IsOnGround);
		if(_usedItem != null)
		{
			GameObject item = GameFlow.InventoryManager.GetItemFromInventory(_usedItem.PrefabName);		
			if (item != null)
			{
				_gadgetController = item.GetComponent<GadgetController>();
				if (_gadgetController)
				{
					_gadgetPrefabName = _usedItem.PrefabName;
					// A gadget sets its own interrupt rules and minimum times.
					_canInterupt = _gadgetController.CanInterupt;
					_interuptTime = _gadgetController.InteruptMinTime;
					_interuptJumpTime = _gadgetController.InteruptJumpMinTime;
				}
			}
			// Runs even without a GadgetController; Use then takes the branch driven only by the
			// item.
			Use();				
		}
		else
		{
			GetSM().ChangeState(typeof(StateIdle));	
		}						
	}
	
	void OnLateUpdate()
	{
		// See if we can remove the gadget.
		if (!string.IsNullOrEmpty(_gadgetPrefabName))
		{			
			// The clip has finished: physics is restored and the gadget is hidden unless that was
			// already sent.
			if (!_animationController.IsPlaying(_playingAnim))
			{
				if (_backUpPhysic)
				{
					_backUpPhysic = false;
					_playerController.AvatarPhys.VelocityX = _backUpVelocity.x;
					_playerController.AvatarPhys.VelocityY = _backUpVelocity.y;
					_playerController.AvatarPhys.AirFlowForceXCurrent = _backUpAirFlowVelocity.x;
					_playerController.AvatarPhys.AirFlowForceYCurrent = _backUpAirFlowVelocity.y;
					_playerController.AvatarPhys.IsGravityEnabled = true;
				}
				if(_gadgetPrefabName != null)
				{				
					if(!_disappearSent)
					{
						_avatarSyncEventGenerator.GenerateUseGadgetEvent(_gadgetPrefabName, false, "none");
					}
				}
				
				// Clearing the name ends these per-frame checks and stops Out from sending a
				// second disappear event.
				_gadgetPrefabName = string.Empty;		//HACK : Hack pour le detecteur de mouvement qui ne sort pas du slot		
			}		
			else
			{			
				float animTime = _animationController.GetTime(_playingAnim);
				
				// Because this is an else-if, appear and disappear are never sent in the same
				// frame.
				if (_gadgetAppearTime != -1f && animTime > _gadgetAppearTime && !_appearSent)
				{
					_appearSent = true;
					_avatarSyncEventGenerator.GenerateUseGadgetEvent(_gadgetPrefabName, true, "Use");
				}
				else if (_gadgetDisappearTime != -1f && animTime > _gadgetDisappearTime && !_disappearSent)
				{
					_disappearSent = true;
					_avatarSyncEventGenerator.GenerateUseGadgetEvent(_gadgetPrefabName, false, "none");
				}
			}
		}
	}

	public override void LateExecute()
	{
		_startTime+=Time.deltaTime;
		// Transitions are checked in this fixed order every frame.
		UseToUse_Trans();
		UseToChargetAttack_Trans();
		UseToWalk_Trans();
		UseToJump_Trans();
		UseToSwim_Trans();
		UseToIdle_Trans();
		UseToHurt_Trans();
		UseToBounce_Trans();
		UseToBouncer_Trans();
		UseToCrouch_Trans();
		UseToClimbUp_Trans();
		UseToShimmy_Trans();
		UseToHang_Trans();
		UseToSwing_Trans();
		UseToZipDown_Trans();
		UseToClimb_Trans();
	}
	
	public override void Out()
	{
		if(_usedItem != null)
		{
			// The handler is removed before it is added so that it is never subscribed twice.
			if (_usedItem.CategoryId == A2m.Server.ItemCategory.Scroll)
			{
				GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedRecipeBook;
				GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedRecipeBook;
				GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.RecipeBook);
			}
		}
		
		// When the use was cut short or the clip is still playing, the gadget is still visible, so
		// it is hidden here.
		if (_interupted || _animationController.IsPlaying(_playingAnim))
		{
			if (!string.IsNullOrEmpty(_gadgetPrefabName))
			{
				if(!_disappearSent)
				{	
					_disappearSent = true;
					_avatarSyncEventGenerator.GenerateUseGadgetEvent(_gadgetPrefabName, false, "none");
				}
			}			
		}
		// Set by SetClimbLine when the pet command was used from a vine attached to a platform.
		if (_monkeyOnPlatform)
		{
			_movingPlatformClient.ResetOnPlatform();
		}
		
		// Gravity comes back no matter which branch of Use turned it off.
		_playerController.AvatarPhys.IsGravityEnabled = true;
	}
	#endregion
	
	#region Transitions
	void UseToClimb_Trans()
	{
		// Climbing is only possible after the use clip has ended.
		if (!_animationController.IsPlaying(_playingAnim))
		{
			if (_playerController.StateClimb.ToClimb_Trans())
			{
				GetSM().ChangeState(typeof(StateClimb));			
			}
		}
	}
	
	void UseToHurt_Trans()
	{
		// Hurt, bounce, climb-up, shimmy, hang, swing and zip-down are checked without the
		// interrupt gate, so they can end the use at any time.
		if(_playerController.StateHurt.ToHurt_Trans())
		{
		   GetSM().ChangeState(typeof(StateHurt));
		}
	}
	
	void UseToJump_Trans()
	{
		if (_canInterupt && _avatarPhys.IsOnGround)
		{
			// Jumping has its own minimum time; for example, with _interuptJumpTime 0.5 a jump is
			// accepted after half a second.
			if ((GameFlow.InputController.HasBeenPressed("Jump"))&&(_startTime > _interuptJumpTime))
			{				
				_interupted = true;
				GetSM().ChangeState(typeof(StateJump));
			}
		}
	}
	
	void UseToWalk_Trans()
	{
		if (_canInterupt && _avatarPhys.IsOnGround)
		{
			if ((GameFlow.InputController.GetDPad().x != 0.0f)&&(_startTime > _interuptTime))
			{
				_interupted = true;
				GetSM().ChangeState(typeof(StateWalk));
			}
		}
	}
	
	void UseToChargetAttack_Trans()
	{
		if (_canInterupt && ((_startTime > _interuptTime))&&_playerController.StateChargeAttack.ToChargeAttack_Trans(true))
		{
		_interupted = true;		
		GetSM().ChangeState(typeof(StateChargeAttack));
		}
	}
	
	void UseToUse_Trans()
	{
		// Using an item again restarts StateUse; _interupted makes the current use count as cut
		// short.
		if (!string.IsNullOrEmpty(_gadgetPrefabName) && _animationController.IsPlaying(_playingAnim)) // if we have a gadget and the anim play
		{
			if (_canInterupt && ((_startTime > _interuptTime)))
			{
				if(GameFlow.PlayerStatus.IsHotkeyPressed(false) || GameFlow.PlayerStatus.IsItemUsedNotByHotkey()) // if we re-use an item						
				{
					if (_avatarPhys.IsOnGround)
					{
						_interupted = true;								
						GetSM().ChangeState(typeof(StateUse));
					}
					
				}
			}
		}
	}

	void UseToIdle_Trans()
	{
		// When the clip ends, the next state is idle or swim depending on whether the player is
		// underwater.
		if (!_animationController.IsPlaying(_playingAnim) && !_playerController.IsUnderwater())
		{
			GetSM().ChangeState(typeof(StateIdle));			
		}			
	}
	
	void UseToSwim_Trans()
	{
		if (!_animationController.IsPlaying(_playingAnim) && _playerController.IsUnderwater())
		{
			GetSM().ChangeState(typeof(StateSwim));			
		}			
	}
		
	void UseToClimbUp_Trans()
	{
		if (_playerController.StateClimbUp.CanClimbDown())
		{
			GetSM().ChangeState(typeof(StateClimbUp));
		}
	}

	void UseToBounce_Trans()
	{
		if(_playerController.StateBounce.ToBounce_Trans())
		{
			GetSM().ChangeState(typeof(StateBounce));
		}
	}
	
	void UseToBouncer_Trans()
	{
		if (_canInterupt && (_startTime > _interuptTime))
		{
			if (_playerController.AvatarPhys.IsOnGround && !_playerController.AvatarPhys.IsUnderwater)
			{
				// Needs a clear upward press above 0.1, while crouch accepts any downward value.
				if (GameFlow.InputController != null && GameFlow.InputController.GetDPad().y > 0.1f)
				{
					if (_playerController.StateBouncer.ToBouncer_Trans())
					{
						_interupted = true;
						GetSM().ChangeState(typeof(StateBouncer));
					}		
				}			
			}
		}
	}
	
	void UseToCrouch_Trans()
	{
		if (_canInterupt && (_startTime > _interuptTime))
		{
			if (_playerController.AvatarPhys.IsOnGround && !_playerController.AvatarPhys.IsUnderwater)
			{
				if (GameFlow.InputController != null && GameFlow.InputController.GetDPad().y < -0.0f)
				{
					if (_playerController.StateCrawl.ToCrawl_Trans())
					{
						_interupted = true;
						GetSM().ChangeState(typeof(StateCrawl));
					}		
				}			
			}
		}
	
	}
	
	void UseToShimmy_Trans()
	{
		if (_playerController.StateShimmy.ToShimmy_Trans())
		{
			GetSM().ChangeState(typeof(StateShimmy));			
		}		
	}

	void UseToHang_Trans()
	{
		if (_playerController.StateHold.ToHang_Trans())
		{
			GetSM().ChangeState(typeof(StateHold));
		}
	}
	
	void UseToSwing_Trans()
	{
		if (_playerController.StateSwing.ToSwing_Trans())
		{			
			GetSM().ChangeState(typeof(StateSwing));			
		}
	}
	
	void UseToZipDown_Trans()
	{
		
		if (_playerController.StateZipDown.ToZipDown_Trans())
		{		
			GetSM().ChangeState(typeof(StateZipDown));			
		}
	}
	#endregion
	/// <summary>
	/// Get the animation corresponding to the used object
	/// </summary>
	private void Use()
	{
		// "AirUse" when airborne; a melee weapon may change the context further.
		string animContext = _avatarPhys.IsOnGround ? "Use" : "AirUse";
		
		AnimationClip clip = null;
		if (_gadgetController != null)
		{
			MeleeWeaponController meleeWeapon = _gadgetController as MeleeWeaponController;
			if (meleeWeapon != null)
			{
				animContext = meleeWeapon.GetContext(animContext, false);
			}
			// Projectiles freeze the avatar in the air, toggle actions also stop horizontal speed,
			// and melee and player interactions only stop horizontal speed on the ground.
			if (_usedItem.ItemActionType == ItemActionType.Projectile) //HACK : use an item or a melee with the item action is cratapult, Yo yo, Boomerang
			{
				StopInAir(animContext);
			}
			else if(_usedItem.ItemActionType == ItemActionType.ToggleActions)
			{
				StopInAir(animContext);
				StopXVelocity();
			}
			else if (_usedItem.ItemActionType == ItemActionType.Melee || _usedItem.ItemActionType == ItemActionType.PlayerInteractions)//HACK : Players interactions : deck chair, Dungeon's scepter
			{
				StopXVelocity();				
			}
			
			// Underwater, all velocity is stopped and gravity is turned off; Out turns gravity
			// back on.
			if (_avatarPhys.IsUnderwater)
			{
				_avatarPhys.StopVelocity();
				_playerController.AvatarPhys.IsGravityEnabled = false;
			}
			
			clip = _gadgetController.GetClip(animContext);
			// The clip is registered under its own name the first time it is met.
			if (!_animationController.IsAnimationAdded(clip.name))
			{
				_animationController.AddAnim(clip, clip.name, WrapMode.ClampForever);
			}
			
			// If AppearTime is -1, the gadget is shown at once at the end of Use instead of at a
			// point in the clip.
			_gadgetAppearTime = _gadgetController.AppearTime;
			_gadgetDisappearTime = _gadgetController.DisappearTime;
			_appearSent = false;
			_disappearSent = false;
		}
		else if (_usedItem != null)
		{
			// No GadgetController: the clip comes from the animation bank, based on the item.
			string animName = CharactersHelper.GetAnimNameToUse(_usedItem);						
			clip = GameFlow.AnimationBankManager.GetBankObject(animName);

			if (_usedItem.ItemActionType == ItemActionType.Eatable || _usedItem.ItemActionType == ItemActionType.Drinkable || _usedItem.ItemActionType == ItemActionType.Speczone)
			{
				// Consumables can be interrupted after 1 s.
				_canInterupt 		= true;
				_interuptTime 		= 1.0f;				
				Omniture.LogOmniture("MQStats.consumeItem", _usedItem.ItemId, "Monkey");
			}
			else if(_usedItem.ItemActionType == ItemActionType.PetInteract) //HACK : Item for pet call
			{				
				// The pet clip depends on the pet's current state and on whether the player came
				// from climbing; with no pet the clip stays null and nothing plays.
				clip = null;				
				if(GameFlow.Pet != null)
				{
					State table = GameFlow.Pet.StateMachine.GetCurrentState();
					
					if(table.GetType() == typeof(PetStateCoopSwitch) || table.GetType() == typeof(PetStateCoopJump))
					{
						if(GetSM().GetLastState().GetType() == typeof(StateClimb)) 
						{
							clip = GetClipWithName("USE_PetComeVine01");
							// On a vine, gravity is turned off and the avatar is tied to the
							// vine's platform, if there is one.
							_playerController.AvatarPhys.IsGravityEnabled = false;
							SetClimbLine();									
						}
						else
						{
							clip = GetClipWithName("USE_PetComeGround01");							
						}
					}
					else if(GetSM().GetLastState().GetType() == typeof(StateClimb)) 
					{				
						clip = GetClipWithName("USE_PetStayVine01");
						_playerController.AvatarPhys.IsGravityEnabled = false;	
						SetClimbLine();
					}
					else
					{				
						clip = GetClipWithName("USE_PetStayGround01");							
					}
				}					

				_canInterupt 		= true;
				_interuptTime 		= 1.0f;							
			}
			else if(_usedItem.CategoryId == A2m.Server.ItemCategory.Scroll)
			{
				// The recipe id is kept so that Out can open the recipe book at that page.
				_recipeId 			= _usedItem.ItemId;
				_gadgetPrefabName 	= ScrollPrefabName;
				Omniture.LogOmniture("MQStats.craftingStep", GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.PlayerId],  GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.TribeId],  GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.SubscriberId],  GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.AgentId], GameFlow.InfoLevel.Tribe.ToString(),GameFlow.DisplayLevelName.Replace(" ", ""),"None","Learn");
			}
			//new systeme placeable loot/decoration etc
			else if(_usedItem.SubCategoryId == A2m.Server.ItemSubCategory.DecorationBag)
			{
				//User a recu des items, grosse gerbe
				_gadgetPrefabName = SuperpackPrefabName;
			}
			else if(_usedItem.SubCategoryId == A2m.Server.ItemSubCategory.LootBag)
			{
				//User a recu de l'argent, grosse pile
				_gadgetPrefabName = SurpriseBagPrefabName;
				
			}
			else if(_usedItem.ItemActionType == ItemActionType.Melee) //HACK : use Wooden sword
			{
				StopXVelocity();
			}		
		}
		
		// With no clip, _playingAnim stays empty.
		_playingAnim = string.Empty;
				
		if (clip != null)
		{
			_playingAnim = clip.name;
			_animationController.CrossFade(clip.name, 0.05f);
		}
		// Prefab names set without an appear time, such as scrolls and bags, are shown right away
		// with the current context.
		if (!string.IsNullOrEmpty(_gadgetPrefabName) && _gadgetAppearTime == -1f)
		{
			_avatarSyncEventGenerator.GenerateUseGadgetEvent(_gadgetPrefabName, true, animContext);
		}
	}
	
	void StopInAir(string animContext)
	{
		if (animContext == "AirUse") // HACK for ChainSaw, the gravity cut it. No contextual for the object
		{
			_backUpPhysic = true;
			_backUpVelocity.x = _playerController.AvatarPhys.VelocityX;
			// Vertical speed is saved at two thirds, for example 6 is restored as 4.
			_backUpVelocity.y = _playerController.AvatarPhys.VelocityY/1.5f;
			_backUpAirFlowVelocity.x = _playerController.AvatarPhys.AirFlowForceXCurrent;
			_backUpAirFlowVelocity.y = _playerController.AvatarPhys.AirFlowForceYCurrent;
			_playerController.AvatarPhys.StopVelocity();					
			_playerController.AvatarPhys.IsGravityEnabled = false;
		}
	}
	
	void StopXVelocity()
	{
		// Only applies on the ground; horizontal speed in the air is kept.
		if(_playerController.AvatarPhys.IsOnGround)
		{
			_playerController.AvatarPhys.VelocityX = 0.0f;
		}		
	}
	
	void SetClimbLine()
	{
		if(_playerController.StateClimb.LastClimbLine != null)
		{	
			if(_playerController.StateClimb.LastClimbLine.GetAttachOnPlatform() != null)
			{
				_monkeyOnPlatform = true;
				PlatformController platformController = _playerController.StateClimb.LastClimbLine.GetAttachOnPlatform();								
				// Offset of the vine from the platform centre, for example a line at x 12 on a
				// platform centred at x 10 gives 2.
				float monkeyOffSet = _playerController.StateClimb.LastClimbLine.transform.position.x - platformController.GetPlatformCenter().x;						
				_movingPlatformClient.SetPlatform(platformController, MovingPlatformDefines.PlatformTypes.Vines, new Vector3(monkeyOffSet, 0f, 0f));
			}					
		}					
		// Cleared so the same climb line is not reused by a later use.
		_playerController.StateClimb.LastClimbLine = null;
	}
		
	private AnimationClip GetClipWithName(string clipName)
	{
		return GameFlow.AnimationBankManager.GetBankObject(clipName);
	}

    public void OpenMenuLoadedRecipeBook(string menuOpened, object data)
	{				
		if(menuOpened == GameFlow.HUDWindow.RecipeBook.MenuName)
		{
			// Unsubscribes on the first matching menu, so the handler runs once for each scroll
			// use.
			GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedRecipeBook;
			
			if(_recipeId != -1)
			{
				GameFlow.HUDWindow.RecipeBook.Menu.GetComponent<UICrafting>().SetRecipePage(_recipeId);
			}			
		}
	}
	
	private GameObject GetGiftGadgetController()
	{
		// Looks up the downloaded main asset for the item's prefab name and casts it to
		// GameObject.
		return (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(_usedItem.PrefabName); //HACK
	}
}
