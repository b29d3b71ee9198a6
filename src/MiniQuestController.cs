/*
 * Runs a failable mini quest. OnInteract resets and starts it, and a one-second HUD countdown
 * blocks input. The player must then reach the endpoint trigger before TimeDelay runs out (Timed)
 * or before taking MaxHit hits (Dodge). Reaching the endpoint arrives as OnSyncEvent or
 * OnActivated and only counts while _endTime is nonzero; the countdown callback sets it and
 * ResetMiniQuest clears it. Handlers are built once in Start and kept in fields so the same
 * delegates can be removed later. Failure opens a retry menu, while arena start, level load or
 * avatar death abort the run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

[AddComponentMenu( "GameObjects/Quest/MiniQuestController" )]
public class MiniQuestController : DataComponentAccessor
{
	private enum Mode
	{
		Dodge,
		Timed,
		Unknown
	}
	
	[MQ]
	public int MaxHit;
	[MQ]
	public float TimeDelay;
	[MQ]
	public string Endpoint;
	
	private string _msgHitFail = "X_FAILABLEQUEST_HITFAIL";
	private string _msgTimeFail = "X_FAILABLEQUEST_TIMEFAIL";
	private UILabel _failableQuestLabel;
	
	private float _endTime;
	private int _hitCount;
	private LocalTriggerController _endpoint;
	private QuestStatus _quest;
	private Mode mode;
	
	System.Action<int, string> _onHurt;
	GameFlow.PlayerInstantiatedHandler _onPlayerInstantiated;
	GameFlow.ArenaStartedHandler _onArenaStarted;
	HUDWindow.MenuInstantiateEventHandler _onMenuInstantiated;
	GameFlow.OnLoadLevelHandler _onLevelLoad;
	GameFlow.AvatarDeathHandler _onAvatarDeath;
	
	
	public void Start()
	{
		// Hits taken underwater are ignored. In Dodge mode the hit that brings _hitCount to MaxHit
		// fails the quest; with MaxHit 3 that is the third hit.
		_onHurt = (int hurtPoints, string goId) =>
		{
			var p = GameFlow.Slave.GetComponent<SlaveController>();
			if( 	!p.IsUnderwater() )
			{
				if( mode == Mode.Dodge )
				{
					if( ++_hitCount >= MaxHit )
					{
						OnFailure();
					}
				}
				SetBackground();
			}
		};
		
		
		_onPlayerInstantiated = (bool isInstantiated) =>
		{			
			if( isInstantiated )
			{
				// Endpoint is used here as a scene object name and, in StartMiniQuest, parsed as
				// an integer.
				var endpointObj = GameFlow.GetSceneObject( Endpoint );
				if( endpointObj != null )
					_endpoint = endpointObj.GetComponent<LocalTriggerController>();
				if( _endpoint == null )
				{
					Debug.LogError( gameObject + " misconfigured, no endpoint trigger set" );
				}
				else
				{
					// The endpoint is told to activate this object by its id, which must parse as
					// an integer or Int32.Parse throws.
					_endpoint.ObjectToActivate = System.Int32.Parse(UniqueId());
					_endpoint.SetActivated( true );
				}
				
		     
				_failableQuestLabel = GameFlow.HUDWindow.transform.FindChild( "11_ObjectiveTracker/FailableTimer").GetComponent<UILabel>();
			}
		};
		
		_onArenaStarted = () =>
		{
			LogFacade.debug(LogFacade.Context.Quest, "MiniQuestController.ArenaStarted", gameObject );
			OnAbort();
			ResetMiniQuest();
		};
		
		// Runs once per OpenConfirmation. It removes itself, aims both retry-menu buttons at the
		// GameObject passed as menu data, and picks the failure text, checking TimeDelay before
		// MaxHit.
		_onMenuInstantiated = (string menuName, object data) =>
		{
			if( menuName == GameFlow.HUDWindow.FailableQuestMenu.MenuName )
			{
				GameFlow.HUDWindow.PlayUISound("OnFailQuest");
				GameFlow.HUDWindow.MenuInstantiateDone -= _onMenuInstantiated;
				
				//Exit Button set
				var exitButton = GameFlow.HUDWindow.FailableQuestMenu.Menu.gameObject.transform.FindChild("FailableRetry/ExitButton").GetComponent<UIButton>();
				exitButton.ObjectToMessage = (GameObject)data;
				
				//Exit and Retry Confirmation Buttons message target reset
				var confirmationButton = GameFlow.HUDWindow.FailableQuestMenu.Menu.gameObject.transform.FindChild("FailableRetry/ConfirmationButton").GetComponent<UIButton>();
				confirmationButton.ObjectToMessage = (GameObject)data;
				
				if( TimeDelay != 0 )
				{
					var desc = GameFlow.HUDWindow.FailableQuestMenu.Menu.gameObject.transform.FindChild("FailableRetry/Description_Yellow").GetComponent<UILabel>();
					desc.SetText(_msgTimeFail);
				}
				else if( MaxHit != 0 )
				{
					var desc = GameFlow.HUDWindow.FailableQuestMenu.Menu.gameObject.transform.FindChild("FailableRetry/Description_Yellow").GetComponent<UILabel>();
					desc.SetText(_msgHitFail);
				}
			}
		};
		
		_onLevelLoad = (string levelName) =>
		{
			OnAbort();
			ResetMiniQuest();
		};
		
		_onAvatarDeath = (string characterName) =>
		{
			OnAbort();
			ResetMiniQuest();
		};
		
		
		GameFlow.PlayerInstantiated += _onPlayerInstantiated;
		
		// Each key is replaced in place by its localized text, which the menu handler shows later.
		GameGlobals.LocalizationHandler.GetUIText(_msgHitFail, out _msgHitFail);
		GameGlobals.LocalizationHandler.GetUIText(_msgTimeFail, out _msgTimeFail);
		// MaxHit wins when both are set. If neither is set, no failure rule applies and an error
		// is logged.
		mode=(MaxHit!=0?Mode.Dodge:(TimeDelay!=0?Mode.Timed:Mode.Unknown));
		
		if(mode==Mode.Unknown) {
			Debug.LogError("go=" + gameObject + " invalid configuration. MaxHit=" + MaxHit +" TimeDelay="+TimeDelay);
		}
	}
	
	public void OnDisable()
	{
		LogFacade.debug(LogFacade.Context.Quest, "MiniQuestController.OnDisable", gameObject );
		GameFlow.PlayerInstantiated -= _onPlayerInstantiated;
		GameFlow.ArenaStarted -= _onArenaStarted;
	}
	
	public void OnApplicationQuit()
	{
		LogFacade.debug(LogFacade.Context.Quest, "MiniQuestController.OnApplicationQuit", gameObject );
		GameFlow.PlayerInstantiated -= _onPlayerInstantiated;
		GameFlow.ArenaStarted -= _onArenaStarted;
	}
	
	
	public void Update()
	{
		// Nothing here runs in Dodge mode. Once _endTime has passed, the label shows zero and
		// OnFailure runs; its reset sets _endTime to 0, so failure fires once.
		if( mode == Mode.Timed )
		{
			if( _failableQuestLabel != null && _endTime >= Time.time )
			{
				_failableQuestLabel.SetText( UITallyRowElement.FormatTime( _endTime - Time.time ) );
			}
			if( _endTime != 0 && Time.time > _endTime )
			{
				if( _failableQuestLabel != null )
				{
					_failableQuestLabel.SetText( UITallyRowElement.FormatTime( 0) );
				}
				OnFailure();
			}
		}
	}
	
	public void StartMiniQuest()
	{
		LogFacade.debug(LogFacade.Context.Quest, "MiniQuestController.StartMiniQuest", gameObject );
		// The statements after the callback run only if StartCountdown returns true. The callback
		// itself arms the timer and the hit count.
		if ( GameFlow.HUDWindow.Countdown.StartCountdown( 1f, () =>
		{
			GameFlow.InputController.BlockInput( false, this );
			_endTime = Time.time + TimeDelay;
			_hitCount = 0;
			
			//Deactivated after the counter to prevent retry for free
			if( _endpoint != null )
			{
		     	_endpoint.SetActivated( false );
			}
			
		    SetBackground();
			_failableQuestLabel.SetDisplay( true );
			_failableQuestLabel.SetText( string.Empty );
		} ) )
		{
			// Removing before adding keeps a single subscription across restarts. AvatarDeath is
			// only added here; OnInteract and OnRetry call ResetMiniQuest first, which removes it.
			GameFlow.ArenaStarted -= _onArenaStarted;
			GameFlow.ArenaStarted += _onArenaStarted;
			
			GameFlow.AvatarDeath += _onAvatarDeath;
			
			GameFlow.InputController.BlockInput( true, this );
			GameFlow.Slave.GetComponent<SlaveController>().OnHurt -= _onHurt;
			GameFlow.Slave.GetComponent<SlaveController>().OnHurt += _onHurt;
			
			GameFlow.OnLoadLevel -= _onLevelLoad;
			GameFlow.OnLoadLevel += _onLevelLoad;
			
			// The tracked quest is saved in _quest and replaced by a single objective naming the
			// endpoint; ResetMiniQuest restores it and clears _quest.
			_quest = GameFlow.HUDWindow.QuestTracker.CurrentQuest;
			var objective = new QuestObjective();
			objective.Infos = new ObjectiveDescription( GameFlow.InfoLevel.LevelId, Int32.Parse(Endpoint));
			
			var myObjectiveList = new List<QuestObjective>();
			myObjectiveList.Add( objective );
			GameFlow.HUDWindow.ObjectiveTracker.NewObjective( myObjectiveList );
			
			
		}
	}
	
	//Reset without deactivating endpoint
	public void ResetMiniQuest()
	{
		LogFacade.debug(LogFacade.Context.Quest, "MiniQuestController.StopMiniQuest", gameObject );
		GameFlow.AvatarDeath -= _onAvatarDeath;
		GameFlow.ArenaStarted -= _onArenaStarted;
	    GameFlow.OnLoadLevel -= _onLevelLoad;
		// Zero marks the quest as not running, so the Timed check in Update stops and OnActivated
		// ignores the endpoint.
		_endTime = 0;
		if(GameFlow.Slave != null) {
			GameFlow.Slave.GetComponent<SlaveController>().OnHurt -= _onHurt;
		}
		var activationController = GetComponent<ActivationController>();
		if( activationController != null )
		{
		  activationController.SetAsNotInteractedWith();
		}
 
		
		if( _quest != null )
		{
			GameFlow.HUDWindow.QuestTracker.NewQuest( _quest );
			_quest = null;
		}
	}
	
	public void OnRetry()
	{
		GameGlobals.CharacterHandler.RemoveFreezingEffect();
		GameFlow.PlayerStatus.TeleportTo(this.transform.position);
		ResetMiniQuest();
		StartMiniQuest();
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.FailableQuestMenu);
	}

	// do not rename. called by SyncEventTriggerPropagator
	public void OnSyncEvent( SyncEvent receivedEvent )
	{
		if( receivedEvent.Type == SyncEvent.EventType.TriggerReceiver )
		{
			var set = new TriggerReceiver_SyncEvent( receivedEvent );
			if( set.Activate )
			{
				OnActivated();
			}
		}
	}

	// called by message directly from noticeboard
	public void OnActivated()
	{
		// A nonzero _endTime means the countdown has finished and the quest is live.
		if( _endTime != 0f )
		{
			OnSuccess();
		}
	}
	
	public string UniqueId()
	{
		var objectId = GetComponent<ObjectUniqueId>();
		if( objectId != null )
			return objectId.ObjectId;
		return string.Empty;
	}
	
	//called by interactible
	public void OnInteract()
	{
		ResetMiniQuest();
		StartMiniQuest();
	}

	//called when time elapses or damage limit reached - opens confirmation
	void OnFailure()
	{
		ResetMiniQuest();
		OpenConfirmation();
	}

	void OnSuccess()
	{
		ResetMiniQuest();
		// Reports completion to the server queue under this object's unique id and the current
		// clock time.
		GameFlow.RoomManager.PushEventInServerQueue( new Trigger_SyncEvent( UniqueId(),Clock.time, false, string.Empty,true));
		_failableQuestLabel.SetDisplay( false );
	}
	
	/// <summary>
	/// Reactivates the endpoint, hides the timer label and closes the failure menu; every caller
	/// follows it with ResetMiniQuest.
	/// </summary>
	void OnAbort()
	{
		if( _endpoint != null )
		{
			_endpoint.SetActivated( true );
		}
		
		_failableQuestLabel.SetDisplay( false );
		GameFlow.HUDWindow.QuitMenu( GameFlow.HUDWindow.FailableQuestMenu );
	}

	void OpenConfirmation()
	{
		if( _endpoint != null )
		{
			_endpoint.SetActivated( true );
		}
		// The one-shot menu handler is attached before the menu opens. This GameObject is passed
		// as data, so the buttons message it.
		GameFlow.HUDWindow.MenuInstantiateDone -= _onMenuInstantiated;
		GameFlow.HUDWindow.MenuInstantiateDone += _onMenuInstantiated;
		GameFlow.HUDWindow.OpenMenu( GameFlow.HUDWindow.FailableQuestMenu, gameObject );
	}
	
	void SetBackground()
	{
		if(TimeDelay!=0)
			//Timed
		{
			_failableQuestLabel.ChangeNormalBackground( (Texture2D)GameFlow.HUDWindow.ObjectiveTracker.failableTextureList[0] );
			
		}else if(MaxHit!=0)
			//Dodge	
		{
			// assumes the failableTextureList texture order is correct
			var max=0;
			// max sums 2 through MaxHit, so each MaxHit value owns a block of MaxHit+1 textures
			// after index 0. Example: MaxHit 3 gives max 5, so hit counts 0 to 3 use indices 6 to
			// 9, while MaxHit 2 uses 3 to 5.
			for(var i=1;i<MaxHit;i++){
				max+=(i+1);
			}
			_failableQuestLabel.ChangeNormalBackground( (Texture2D)GameFlow.HUDWindow.ObjectiveTracker.failableTextureList[_hitCount+max+1] );
		}
		
		//window
	    if( _failableQuestLabel.GetNormalBackground() != null )
		{
			// Resizes the window to the texture and shifts it by half the size change to keep its
			// centre. A 200-wide window with a 160-wide texture moves right by 20.
			var dx =_failableQuestLabel.RenderWindow.WindowParams.width - _failableQuestLabel.GetNormalBackground().width;
			var dy =_failableQuestLabel.RenderWindow.WindowParams.height - _failableQuestLabel.GetNormalBackground().height;
		
		_failableQuestLabel.RenderWindow.WindowParams.height = _failableQuestLabel.GetNormalBackground().height;
		_failableQuestLabel.RenderWindow.WindowParams.width =  _failableQuestLabel.GetNormalBackground().width;
		_failableQuestLabel.RenderWindow.WindowParams.x += dx/2;
		_failableQuestLabel.RenderWindow.WindowParams.y += dy/2;
		}
	}
	
}
