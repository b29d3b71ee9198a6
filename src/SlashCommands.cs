/*
 * Runs an in-game debug console: a text field opened and closed with Enter, whose submitted line
 * is split into words, has its first word expanded through a table of short aliases, and is then
 * either handled by one of the local cases in LocalSlashCommand or sent as raw text to the server
 * command handler. Update drives the flow each frame: it counts down the chat lock, finds the
 * player's input controller once the player exists, and, only for access rights above 1, watches
 * Return and KeypadEnter. Start must run first, since it registers the instance with GameFlow,
 * builds the alias table and subscribes to server results, which come back through
 * OnSlashCommandResult. Many handlers just rebuild a server command string and send it, while
 * others flip client-side flags on shared game objects.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using Crisp.AutoSuggest;
using Crisp.AutoSuggest.Interfaces;

using A2m;
using A2m.Common;
using A2m.Server;



/// <summary>
/// Start reads the UITextField from this same GameObject, so the attribute makes Unity add one
/// whenever the component is attached without it.
/// </summary>
[RequireComponent( typeof(UITextField))]
public class SlashCommands : MonoBehaviour
{
	/// <summary>
	/// Source labels passed to ChatManager.DebugMessage: the first tags commands echoed after local
	/// handling, the second tags results coming back from the server.
	/// </summary>
	const string DEBUG_MSG_SOURCE = "SlashCommand";
	const string DEBUG_MSG_SOURCE_RESP = "SlashResponse";
	
	/// <summary>
	/// True while the console is open; Update flips it on each accepted Enter press, and the press
	/// that closes the console is the one that submits the typed line.
	/// </summary>
	bool display = false;
	UITextField _commandTextField;
	UIContainer _commandContainer;
	/// <summary>
	/// Found lazily by FindPlayer because the player may not exist when Start runs; while it is
	/// null, opening the console does not block player input.
	/// </summary>
	PlayerInputController _playerInputController;
	
	/// <summary>
	/// Maps typed shortcuts to full command names; only the first word is looked up, with exact
	/// case, and the value replaces that word before dispatch.
	/// </summary>
	Dictionary<string, string> _cmdLookUpDict;
	
	/// <summary>
	/// Seconds left in the post-command lock: set to 3 after each submitted line and reduced by
	/// frame time in Update, so it can end slightly below zero, which ChatLock still reads as
	/// released.
	/// </summary>
	private float _slashCommandChatLock;
	
	/// <summary>
	/// Objective tracking mode, 0 by default; /objtrack and the public setter both write this
	/// field.
	/// </summary>
	private int _objTrackMode = 0;
	
	/// <summary>
	/// Splits on runs of whitespace, so several spaces between arguments never produce empty words.
	/// </summary>
	Regex wordDelim = new Regex(@"\s+");
	
	/// <summary>
	/// Starts at 1 so the test reads as enabled until /itemreceivetest changes it.
	/// </summary>
	private int _itemReceiveTest = 1;
	
	/// <summary>
	/// Prefab names queued by /hi; CheckDebugLoad consumes each entry once.
	/// </summary>
	public List<string> DebugLoadingQueue = new List<string>();
	
	/// <summary>
	/// True for any nonzero value, so storing 5 through /itemreceivetest enables it just as 1 does.
	/// </summary>
	public bool ItemReceiveTestEnabled
	{
		get { return _itemReceiveTest != 0; }
	}

	public int ObjectiveTrackingMode
	{
		get 
		{
			return _objTrackMode;
		}
		set {_objTrackMode = value;}
	}
	
	/// <summary>
	/// Reads as locked for about three seconds after any submitted line, as counted down in Update.
	/// </summary>
	public bool ChatLock
	{
		get { return _slashCommandChatLock > 0.0f; }
	}
	
	
	
	
	
	/// <summary>
	/// Registers the instance, caches the UI pieces, builds the alias table and subscribes to
	/// server results; it requires a scene object named SlashCommands with a UIContainer, since the
	/// Find result is used without a null check.
	/// </summary>
	void Start()
	{
		GameFlow.SlashCommands = this;
		
		_commandTextField = GetComponent<UITextField>();
		_commandContainer = GameObject.Find("SlashCommands").GetComponent<UIContainer>();
		
		// The line has the keyboard only while the console is shown (kept with the HUD, a hidden line
		// holding the focus would keep every other key from the game).
		_commandTextField.ForceFocus( display );
		
		// Dictionary.Add throws on a duplicate key, so each shortcut can appear only once in the
		// table.
		_cmdLookUpDict = new Dictionary<string, string>();

		// This key has no leading slash, so typing just 1 and pressing Enter expands to
		// /AddGrenades.
		_cmdLookUpDict.Add("1","/AddGrenades");

		//Quest Flow
		_cmdLookUpDict.Add("/aq", "/AddQuest");
		_cmdLookUpDict.Add("/cq", "/CompleteQuest");
		_cmdLookUpDict.Add("/acq", "/AddAndCompleteQuest");
		_cmdLookUpDict.Add("/cqo", "/CompleteQuestObjectives");


		//housing
		_cmdLookUpDict.Add("/hsn", "/HousingSetNode");
		_cmdLookUpDict.Add("/hdn", "/HousingDelNode");
		_cmdLookUpDict.Add("/hs", "/HousingSave");
		_cmdLookUpDict.Add("/hp", "/HousingPublish");

		_cmdLookUpDict.Add("/evt", "/GoToEvent");
		
		//Server test
		
		_cmdLookUpDict.Add("/sfstest", "/ServerTest");

		_cmdLookUpDict.Add("/cad", "/closealldaily");
		_cmdLookUpDict.Add("/g", "/Grant");
		_cmdLookUpDict.Add("/scm2", "/SocialContextualMenuV2");
		_cmdLookUpDict.Add("/mb2", "/SocialNoteBookV2");

		// Lets key presses keep reaching Input while the text field has focus, which the Enter
		// check in Update depends on to close the console while typing.
		Input.eatKeyPressOnTextFieldFocus = false;
		// Paired with the removal in OnApplicationQuit; results arrive through
		// OnSlashCommandResult.
		GameGlobals.CommandHandler.OnSlashCommandResult += OnSlashCommandResult;
	}
	
	/// <summary>
	/// Counterpart of the subscription made in Start, run when the application quits.
	/// </summary>
	void OnApplicationQuit()
	{
        GameGlobals.CommandHandler.OnSlashCommandResult -= OnSlashCommandResult;
	}

	/// <summary>
	/// Each frame: ages the chat lock, finds the player controller if needed, and, for sufficient
	/// rights, toggles the console on Enter and runs the typed line when it closes.
	/// </summary>
	void Update()
	{
		// No clamping at zero; ChatLock treats any value at or below zero as released.
		if( _slashCommandChatLock > 0.0f )
		{
			_slashCommandChatLock -= Time.deltaTime;
		}
		
		// Retried every frame until the player exists, after which the cached controller is kept.
		FindPlayer();
		
		// Only rights whose integer value exceeds 1 can open the console; for lower rights nothing
		// below runs and the console never appears.
		if ((int) GameFlow.AccessRights > 1 )
		{
			if( Input.GetKeyDown( KeyCode.Return) || Input.GetKeyDown( KeyCode.KeypadEnter) )
			{
				// Shift XOR display: with the console closed, Shift+Enter opens it (true ^ false);
				// with it open, plain Enter closes and submits (false ^ true). Shift+Enter while
				// open gives true ^ true, false, so nothing happens, and plain Enter while closed
				// does nothing either.
				if( ( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) ) ^ display )
				{
					display = !display;
					_commandTextField.SetDisplay( display );

					_commandContainer.SetDisplay( display );
					if (_playerInputController != null)
					{
						// Blocks or unblocks the player's input in step with the console, passing
						// this component as the caller.
						_playerInputController.BlockInput( display, this);
					}
					
					_commandTextField.ForceFocus( display );

					// Read after the field is hidden, so the text typed while open is still there
					// when the console closes.
					string inputText = _commandTextField.GetText().Trim();
					// Only the closing press with non-blank text runs a command; opening, or
					// closing on an empty line, just toggles the UI.
					if( !display && !string.IsNullOrEmpty( inputText ) )
					{
						// Cleared before the line runs, so a command that throws leaves an empty field.
						_commandTextField.SetText( string.Empty );
					    string[] arguments;
					    // At most 20 pieces: any words past the 19th stay together, spaces
					    // included, in the last element. For example '/reportbug crash now' gives
					    // ['/reportbug', 'crash', 'now'].
					    arguments = wordDelim.Split(inputText, 20);
						
						// Exact-case lookup, so '/aq' becomes '/AddQuest' while '/AQ' is passed on
						// as typed.
						if( _cmdLookUpDict.ContainsKey( arguments[0] ) )
						{
							arguments[0] = _cmdLookUpDict[ arguments[0] ].Trim();
						}
						
						// Anything not handled locally, or a local case that clears executed, is
						// rejoined and sent to the server as one line.
						if( !LocalSlashCommand( arguments ) )
						{
							// Joining with single spaces also normalizes any runs of whitespace
							// the split removed.
							string cmdText = string.Join(" ",arguments);
							GameGlobals.CommandHandler.SlashCommand( cmdText );
						}
						
						// Set for every submitted line, whether handled locally or sent to the
						// server.
						_slashCommandChatLock = 3.0f;


					}
				}
			}
		}
	}
	
	/// <summary>
	/// Looks up the scene object named Debug on each call and silently does nothing when it or its
	/// DebugToolsManager is missing; the state is logged only after it has been set.
	/// </summary>
	public static void EnableGameFlowLogs( bool state )
	{
		GameObject debugObj = GameObject.Find("Debug");
		if (debugObj != null)
		{
			DebugToolsManager dtm = debugObj.GetComponent<DebugToolsManager>(); 
			if (dtm != null)
			{
				dtm.DebugMode = state;
				LogFacade.debug(LogFacade.Context.SlashCommands, "GameFlow Logs " + state);
			}
		}
	}
	
	
	/// <summary>
	/// Returns true when the command was handled here and false when Update should send it to the
	/// server. Matching uses the lowercased first word, so /FullScreen and /fullscreen reach the
	/// same case, while the arguments keep their typed case. Handled lines are echoed to chat with
	/// all their arguments.
	/// </summary>
	bool LocalSlashCommand( string[] inputCommands )
	{
		// Defaults to handled; only the default case and /addandcompletequest clear it.
		bool executed = true;
		switch(inputCommands[0].ToLower())
		{
			case "/warn":
				// With no code given, DebugNotify reports the empty code as bad input.
				GameGlobals.Notifier.DebugNotify(inputCommands.Length > 1 ? inputCommands[1] : string.Empty);
				break;
			case "/noitems":
				ExecuteEmptyInventory(inputCommands);
				break;
			case "/clock":
				ExecuteClockCommand( inputCommands );
				break;

			case "/quality":
				ExecuteQualityCommand( inputCommands );
				break;

			case "/fullscreen":
				Screen.fullScreen = !Screen.fullScreen;
			break;
			case "/logs":
                EnableGameFlowLogs(true);
			break;

			case "/no_logs":
                EnableGameFlowLogs(false);
			break;

            case "/xmpp":
                GameFlow.JabberManager.handleSlashCommand(inputCommands);
            break;

			// Both spellings reach the same case; cleaning is skipped when Unity's caching is
			// disabled.
			case "/clean_cache":
			case "/clear_cache":
				
				if( Caching.enabled )
				{
					Caching.CleanCache();
				}
			break;

			case "/popup":
				PopupTest();
			break;
			
			case "/bg_download_on":
				GameFlow.SceneData.BackgroundLoadingEnabled = true;
			break;

			case "/bg_download_off":
				GameFlow.SceneData.BackgroundLoadingEnabled = false;
			break;

			case "/event_xmas":
				GameFlow.EventPrefabsXML.ActiveEvent = "xmas";
				break;

			case "/event_none":
				GameFlow.EventPrefabsXML.ActiveEvent = string.Empty;
				break;
				
			// Reads index 1 directly, so this command needs an argument or the indexing throws
			// before anything runs.
			case "/selv":
				ExecuteSelvCommand( inputCommands[1] );
				break;
				
			case "/addaccess":
				ExecuteUnlockCommand( );
				break;
				
			case "/prog3":
				ExecuteProg3Command();
				break;
				
			case "/prog5":
				ExecuteProg5Command();
				break;

			case "/prog10":
				ExecuteProg10Command();
				break;

			case "/prog12":
				ExecuteProg12Command();
				break;

			case "/prog15":
				ExecuteProg15Command();
				break;

			case "/prog20":
				ExecuteProg20Command();
				break;

			case "/prog25":
				ExecuteProg25Command();
				break;

			case "/prog30":
				ExecuteProg30Command();
				break;
			case "/prog40":
				ExecuteProg40Command();
				break;
			case "/prog50":
				ExecuteProg50Command();
				break;
			case "/prog60":
				ExecuteProg60Command();
				break;

			case "/afkwarning":
				ExecuteAfkWarningCommand();
				break;
			
			case "/afk":
				ExecuteAfkCommand();
				break;

			// Like /trade below, only the single word at index 1 is passed, so a name containing
			// spaces is cut at the first space by the split in Update.
			case "/addfriend":
				ExecuteAddFriendCommand( inputCommands[1]);
				break;

			case "/trade":
				ExecuteTradeCommand( inputCommands[1]);
				break;

			case "/freechataccess":
				ExecuteFreeChatCommand( true );
				break;
			
			case "/freechataccessdeny":
				ExecuteFreeChatCommand( false );
				break;
			
			case "/reportbug":
				ExecuteReportBugCommand(inputCommands);
				break;

			case "/add":
				ExecuteAddItemCommand( inputCommands );
				break;
			
			case "/addkeys":
				ExecuteAddTrailKeysCommand();
				break;
				
			case "/exist":
				ExecuteExisteItemCommand( inputCommands );
				break;
				
			case "/cheatvelocity":
				ExecuteCheatVelocityCommand( inputCommands );
				break;

			case "/cheatcollision":
				ExecuteCheatCollisionCommand( inputCommands );
				break;

			case "/housingsetnode":
				ExecuteHousingSetNodeCommand(inputCommands);
				break;

			case "/housingdelnode":
				ExecuteHousingDelNodeCommand(inputCommands);
				break;

			case "/housingsave":
				ExecuteHousingSaveCommand( inputCommands );
				break;

			case "/housingpublish":
				ExecuteHousingPublishCommand( inputCommands );
				break;
			case "/gotoevent":
				ExecuteGoToEvent( inputCommands );
				break;
			
			case "/rz":
				ExecuteRezoneCommand( inputCommands );
				break;
				
			case "/teleport":
				ExecuteTeleportCommand( inputCommands );
				break;
				
			case "/closealldaily":
				ExecuteCloseAllChestCommand( inputCommands );
				break;
				
			case "/fpsdrop":
				ExecuteFpsDropCommand( inputCommands );
				break;
			
			case "/startprofiler":
				ExecuteStartProfilerCommand( inputCommands );
				break;
			
			case "/startprofiler_lt":
				ExecuteStartProfilerLTCommand( inputCommands );
				break;
			
			case "/startprofiler_nc":
				ExecuteStartProfilerNCCommand( inputCommands );
				break;
			
			// Passes the whole argument array, command word included, to the server manager.
			case "/sfslog":
				GameFlow.ServerManager.SetLogLevel( inputCommands );
				break;

			case "/addgrenades":
				ExecuteCheatAddGrenades(inputCommands);
				break;

			case "/allcrafting":
				ExecuteCheatAllCrafting(inputCommands);
				break;

			case "/allquestitems":
				ExecuteCheatAllQuestItems(inputCommands);
				break;

			case "/allsupplies":
				ExecuteCheatAllSupplies(inputCommands);
				break;

			case "/allclothes":
				ExecuteCheatAllClothes(inputCommands);
				break;

			case "/allpets":
				ExecuteCheatAllPets(inputCommands);
				break;

			case "/toggle_acm":
				ExecuteToggleAvatarCombineMesh();
				break;

			case "/test_customization":
				ExecuteTestCustomization();
				break;

			case "/makemeloadfast":
				ExecuteMakeMeLoadFastCommand( inputCommands );
				break;

			case "/makemeloadslow":
				ExecuteMakeMeLoadSlowCommand( inputCommands );
				break;

			case "/makefpstest":
				ExecuteMakeFPSTtestCommand(inputCommands);
				break;

			case "/removehud":
				ExecuteRemoveHUDCommand( inputCommands );
				break;
				
			case "/scalepet":
				ExecuteScalePetCommand( inputCommands );
				break;
				
			case "/newcompass":
				ExecuteNewCompassCommand( inputCommands );
				break;

			case "/compass":
				ExecuteCompassCommand( inputCommands );
				break;

			case "/setactivequest":
				ExecuteSetActiveQuest( inputCommands );
				break;
			
			case "/setregister":
				ExecuteSetRegister( inputCommands );
				break;
				
			case"/showncpopup":
				ExecuteShowNCPopup(inputCommands);
				break;

			case "/chatbubble":
				ExecuteToggleChatBubble( inputCommands );
				break;
				
			case "/snowlevel":
				ExecuteSnowLevelTest( inputCommands );
				break;
			
			
			case "/itemreceivetest":
				ExecuteItemReceiveTest( inputCommands );
				break;
			
			// Long and short names reach the same handler.
			case "/perftool":
			case "/pt":
				ExecuteBenchmarkTool( inputCommands );
				break;

			case "/objtrack":
				ExecuteObjectiveTracking( inputCommands );
				break;

			case "/fov":
				ExecuteToggleFOV( inputCommands );
				break;
				
			case "/newncmall":
				ExecuteNewNcMallToggle(inputCommands);
				break;
				
			case "/debuggo":
				ExecuteAddGameObjectDebugInfo( inputCommands );
				break;
			case "/socialweapons":
				ExecuteWeaponsInSocialAreas(inputCommands);
				break;

			// Handled here and then also sent to the server: the quest is recorded on the client,
			// and clearing executed makes Update forward the same line; because executed is false
			// it is not echoed to chat here.
			case "/addandcompletequest":
				ExecuteCheatAddAndCompleteQuest(inputCommands);
				executed = false;
				break;
			
			// /showhud passes false (do not hide) and /hidehud passes true.
			case "/showhud":
				ExecuteToggleHudDisplay(false);
				break;

			case "/hidehud":
				ExecuteToggleHudDisplay(true);
				break;
			
			
			case "/lockhud":
				ExecuteLockHudIcons();
				break;
			
			case "/firevideocomplete":
				ExecuteFireVideoComplete();
				break;
			
			case "/now":
				ExecuteTimeTravel(inputCommands);
				break;

			case "/fg":
				ExecuteForestGuardian(inputCommands);
			break;
			
			case "/cb":
				ExecuteRandomColorBlast(inputCommands);
				break;

			case "/cz":
				ExecuteChickenZapper(inputCommands);
				break;

			case "/ngg":
				ExecuteNGGTools(inputCommands);
				break;

			case "/devlog":
				ExecuteDevLog(inputCommands);
				break;
			
			case "/hi":
				ExecuteHouseItem(inputCommands);
				break;
			
			case "/la":
				ExecuteListAnimations(inputCommands);
				break;
			
			case "/xspot":
				ExecuteToggleCrosshairs(inputCommands);
				break;
				
			case "/gec":
				ExecuteGlobalEventCheatCommand(inputCommands);
				break;

			case "/ach":
				ExecuteAchievementCheatCommand(inputCommands);
				break;

			case "/bbkey":
				ExecuteBlackboardKeyCheatCommand(inputCommands);
				break;

			case "/8bitmode":
				Execute8BitModeCheatCommand();
				break;

			case "/iw":
				ExecuteInstantWheelCheatCommand(inputCommands);
				break;

			case "/toaster":
				ExecuteToasterCheatCommand(inputCommands);
				break;

			case "/activityquests":
				ExecuteActivityQuestsCheatCommand(inputCommands);
				break;

			case "/turnin":
				ExecuteQuestTurnInCheatCommand();
				break;

			case "/cstuto":
				ExecuteCashShopTutorial();
				break;

			case "/exittuto":
				ExitAllTutorial();
				break;
				
			case "/mig":
				ExecuteMigrationCheatCommand(inputCommands);
				break;
				
			case "/notificationprefab":
				ExecuteDisplayNotificationPrefab(inputCommands);
				break;
				
			case "/mbtest":
				ExecuteMonkeyBlastTest(inputCommands);
				break;

			case "/monkeyblasthud":
				ExecuteDisplayMonkeyBlastHud();
				break;
				
			case "/loadtestleaderboards":
				ExecuteLoadtestLeaderboards(inputCommands);
				break;
	        
			case "/mbfixedupdate":
				ExecuteMonkeyBlastFixedUpdate();
				break;
			
			case "/mbupdate":
				ExecuteMonkeyBlastUpdate();
				break;
				
	        case "/errorreport":
				ExecuteTriggerErrorReport(inputCommands);
				break;

			case "/scalepop":
				ExecuteSetGlobalPopulationScalingValue(inputCommands);
				break;
			case "/scalelevel":
				ExecuteSetLevelPopulationScalingValues(inputCommands);
				break;
			case "/scalemoster":
				ExecuteSetLevelPopulationScalingMonsterValues(inputCommands);
				break;

			case "/trackphysics":
				ExecuteTrackPhysics(inputCommands);
				break;
			case "/battlepets":
				ExecuteBattlePets(inputCommands);
				break;
			case "/adjustdelayeduse":
				ExecuteAdjustDelayedUse(inputCommands);
				break;
			case "/socialcontextualmenuv2":
				ExecuteSocialContextualMenuV2Command(inputCommands);
				break;
			case "/socialnotebookv2":
				ExecuteSocialNoteBookV2Command(inputCommands);
				break;
			// Unknown names return false, so Update forwards them to the server as typed, after
			// alias expansion.
			default:
				executed = false;
				break;
		}
		
		// Only locally handled lines are echoed; forwarded lines show up when the server result
		// arrives.
		if( executed )
		{
			GameFlow.ChatManager.DebugMessage( DEBUG_MSG_SOURCE, string.Join( " ", inputCommands ) );
		}
		
		return executed;
	}

	/// <summary>
	/// Rewrites the command word and forwards the whole line, e.g. '/battlepets heal 3' becomes
	/// '/PetBattlePetCheat heal 3'; Replace acts on every occurrence of the text in the line.
	/// </summary>
	void ExecuteBattlePets(string[] cmds)
	{
		//add battle pets cheats
		string cmd = string.Join(" ", cmds).Replace("/battlepets", "/PetBattlePetCheat");
		GameGlobals.CommandHandler.SlashCommand( cmd );
		Debug.Log(cmd);
	}
	private void ExecuteMonkeyBlastFixedUpdate()
	{
		GameFlow.MonkeyBlastFixedUpdate = true;
	}
	private void ExecuteMonkeyBlastUpdate()
	{
		GameFlow.MonkeyBlastFixedUpdate = false;
	}
	/// <summary>
	/// Ignores its arguments and always raises the same asset error code, marked with the Play
	/// value for When, through the notifier.
	/// </summary>
	private void ExecuteTriggerErrorReport( string[] cmd )
	{
		GameError.TNNWCode tnnwCode = new GameError.TNNWCode(GameError.TNNWCode.ErrorType.Asset,30);
		tnnwCode.W = GameError.TNNWCode.When.Play;
        GameGlobals.Notifier.Notify( tnnwCode );
	}
	/// <summary>
	/// Needs two arguments; with fewer, indexing throws before anything is sent.
	/// </summary>
	private void ExecuteSetGlobalPopulationScalingValue( string[] cmd )
	{
		GameGlobals.CommandHandler.SlashCommand(string.Format("/SetGlobalPopulationScalingValue {0} {1}",cmd[1],cmd[2]));
	}
	/// <summary>
	/// With any argument it reads three, so one or two arguments throw; with none it sends the bare
	/// command.
	/// </summary>
	private void ExecuteSetLevelPopulationScalingValues( string[] cmd )
	{
		if(cmd.Length > 1)
			GameGlobals.CommandHandler.SlashCommand(string.Format("/SetLevelPopulationScalingValues {0} {1} {2}",cmd[1],cmd[2],cmd[3]));
		else
			GameGlobals.CommandHandler.SlashCommand("/SetLevelPopulationScalingValues");
	}
	/// <summary>
	/// Forwards every word after the command when there are at least two; e.g. '/scalemoster 1 2 3'
	/// sends '/SetEnemyAutoScalingValues 1 2 3', while '/scalemoster 5' (length 2) sends the bare
	/// '/SetLevelPopulationScalingValues'.
	/// </summary>
	private void ExecuteSetLevelPopulationScalingMonsterValues( string[] cmd )
	{
		if(cmd.Length > 2)
		{
			GameGlobals.CommandHandler.SlashCommand( string.Format("/SetEnemyAutoScalingValues {0}",string.Join(" ", cmd, 1, cmd.Length - 1)));
		}
		else
			GameGlobals.CommandHandler.SlashCommand("/SetLevelPopulationScalingValues");
	}
	/// <summary>
	/// The argument defaults to 'track' when none is given.
	/// </summary>
	private void ExecuteTrackPhysics( string[] cmds )
	{
		string s = (cmds.Length > 1) ? cmds[1] : "track";		
		GameGlobals.CommandHandler.SlashCommand( string.Format("/TrackPhysicsEvents {0}",s) );
	}
	
	/// <summary>
	/// Hiding only sets the flag; showing both clears it and calls ShowHUD(true).
	/// </summary>
	void ExecuteToggleHudDisplay(bool hide)
	{
		if (hide)
		{
			GameFlow.HUDWindow.HideAllHud = hide;
		}else
		{
			GameFlow.HUDWindow.HideAllHud = false;
			GameFlow.HUDWindow.ShowHUD(true);
		}
		
	}

	void ExecuteLockHudIcons()
	{
	        UIMenuBar menu = GameFlow.HUDWindow.GetSideMenuBar();
	        
	        menu.SetNewbZoneDisplay();
	}

	void ExecuteFireVideoComplete()
	{
		GameFlow.HUDWindow.OnVideoComplete("hi");
	}

	void ExecuteForestGuardian( string[] cmd )
	{
		GameObject go = GameFlow.GetSceneObject("19787");
		if( go == null)
		{
			go = GameFlow.GetSceneObject("98661");
		}
	}

	private void ExecuteToggleCrosshairs(string[] cmd)
	{
		GameFlow.HUDWindow.TargetTracking = !GameFlow.HUDWindow.TargetTracking;
	}
	
	private void ExecuteListAnimations(string[] cmd)
	{
		AvatarController avatarController = GameFlow.Player.GetComponent<AvatarController>();
		CustomAvatarController customCon = avatarController.GetVisual().GetComponent<CustomAvatarController>();
		if( customCon != null)
		{
			Debug.Log("LDI:SlashCommands.ExecuteListAnimations ");
			bool debug_list = (cmd.Length > 1) ? false : true;
		}
	}


    private void ExecuteDevLog( string[] cmd )
    {
    }
	/// <summary>
	/// Optional positional arguments are flow, cannon angle and boost time; omitted ones keep the
	/// current globals, so '/mbtest 2' changes only the flow. All three parses run before any
	/// write, so a bad number throws without changing any global.
	/// </summary>
	private void ExecuteMonkeyBlastTest( string[] cmd )
	{
		int flow = (cmd.Length > 1) ? int.Parse(cmd[1]) : 1;
		//default cannon values
		float cannonAngle = (cmd.Length > 2) ? float.Parse(cmd[2]) : GameGlobals.MonkeyBlastTest_CannonAngle;
		float cannonBoost = (cmd.Length > 3) ? float.Parse(cmd[3]) : GameGlobals.MonkeyBlastTest_CannonBoostTime;
		
		GameGlobals.MonkeyBlastTest_CannonBoostTime = cannonBoost;
		GameGlobals.MonkeyBlastTest_CannonAngle = cannonAngle;
		
		GameGlobals.MonkeyBlastTest = flow;
		
	}

	/// <summary>
	/// Names without 'PF_' anywhere get the 'PF_HS_' prefix, so 'Sofa01' becomes 'PF_HS_Sofa01',
	/// and with no argument the name is just 'PF_HS_'. The name is queued before
	/// SelectRoomComponent so CheckDebugLoad can recognise it.
	/// </summary>
	private void ExecuteHouseItem( string[] cmd )
	{
		string prefab = (cmd.Length > 1) ? cmd[1] : string.Empty;
		if(!prefab.Contains("PF_"))
			prefab = "PF_HS_" + prefab;
        
		//if the prefab is not in the queue we need to add it to 
		if(!DebugLoadingQueue.Contains(prefab))
		{
			DebugLoadingQueue.Add(prefab);
		}
        
		//it will instantiate the prefab 
		HousingManager.Instance.SelectRoomComponent( prefab, -1);
	}
	
	/// <summary>
	/// Returns true once per queued name and removes it, so a second check for the same prefab
	/// returns false until /hi queues it again; ExecuteHouseItem never queues duplicates, so one
	/// Remove clears the name.
	/// </summary>
	public bool CheckDebugLoad( string prefab )
	{
		
		if(DebugLoadingQueue.Contains(prefab))
		{
			DebugLoadingQueue.Remove(prefab);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Dispatches on a subcommand with defaults of 'snapshot' for the tool and '2' for its
	/// argument, so a plain /ngg takes a memory snapshot and '/ngg framerate' sets the target frame
	/// rate to 2. Unknown tool names match no case and have no effect.
	/// </summary>
	private void ExecuteNGGTools( string[] cmd )
	{
		string tool = (cmd.Length > 1) ? cmd[1] : "snapshot";
		string arg = (cmd.Length > 2) ? cmd[2] : "2"; 
		string arg1 = (cmd.Length > 3) ? cmd[3] : "0"; 

		switch( tool )
		{
			// Uses 'none' when no name is given, then reruns the dev-user setup in both cases.
			case("setdev"):
				if(cmd.Length > 2)
				{
					GameGlobals.DevUser = arg;
				}else
				{
					GameGlobals.DevUser = "none";
				}
				GameFlow.DebugToolsManager.SetupDevUser(true);
			break;

			case("loadprefab"):
				GameFlow.HUDWindow.PrefabMode = int.Parse( arg );
			break;

			case("framerate"):
				Application.targetFrameRate = int.Parse( arg ); 
			break;

			case("monitor"):
				GameFlow.PerformanceToolsManager.MonitorSetting = int.Parse( arg ); 
			break;

			// Collects up to the given generation; with the default argument that is generation 2.
			case("gcall"):
				GC.Collect( int.Parse(arg));
			break;

			// The argument is parsed once as int for the log and once as long for the call, so a
			// value outside int range throws before any pressure is added.
			case("gcpress"):
				Debug.Log("Adding memory pressure " + int.Parse(arg));
				GC.AddMemoryPressure( long.Parse(arg));
			break;

			case("gcunpress"):
				GC.RemoveMemoryPressure( long.Parse(arg));
			break;

			case("memaudit"):
			break;
			
			case("memleak"):
			break;

			case("snapshot"):
				GameFlow.PerformanceToolsManager.SnapshotMemory();
			break;

			case("diffs"):
			case("diff"):
				GameFlow.PerformanceToolsManager.MemoryDiff();
			break;
		}
	}

	/// <summary>
	/// Argument one selects adding (zero or more) or removing (negative) of one fixed id in both
	/// weapon lists, and the same three values then start the test script; defaults are 1, 3 and
	/// 60. The Contains checks keep each list free of duplicates.
	/// </summary>
	private void ExecuteChickenZapper( string[] cmd)
	{
		string zap = (cmd.Length > 1) ? cmd[1] : "1";
		string amount = (cmd.Length > 2) ? cmd[2] : "3";
		string time = (cmd.Length > 3) ? cmd[3] : "60";

		int a = int.Parse( zap );
		if( a >= 0 )
		{
			//add
			if (!GameGlobals.NonTrailWeapons.Contains(1024029072))
			{
				GameGlobals.NonTrailWeapons.Add(1024029072);
			}
			if (!GameGlobals.TargetWeapons.Contains(1024029072))
			{
				GameGlobals.TargetWeapons.Add(1024029072);
			}
			//ACCHC_Chicken01
		}else
		{
			//remove
			if (GameGlobals.NonTrailWeapons.Contains(1024029072))
			{
				GameGlobals.NonTrailWeapons.Remove(1024029072);
			}
			if (GameGlobals.TargetWeapons.Contains(1024029072))
			{
				GameGlobals.TargetWeapons.Remove(1024029072);
			}
		}

		// Parsed after the lists have been changed, so a bad amount or time throws with the list
		// change already made.
		float dir = float.Parse( amount );
		float time2 = float.Parse( time );

		GameFlow.DebugToolsManager.StartTestScript( a, dir, time2 );
	}


	/// <summary>
	/// Forwards only when the player's visual has a CustomAvatarController; the server line is
	/// '/Test blast color &lt;color&gt;', with an empty color when none is given.
	/// </summary>
	private void ExecuteRandomColorBlast( string[] cmd)
	{
		AvatarController avatarController = GameFlow.Player.GetComponent<AvatarController>();
		CustomAvatarController customCon = avatarController.GetVisual().GetComponent<CustomAvatarController>();
		if( customCon != null)
		{
			string color = (cmd.Length > 1) ? cmd[1] : string.Empty;

			Debug.Log("LDI:SlashCommands.ExecuteColorBlaster");

			GameGlobals.CommandHandler.SlashCommand(string.Format("/Test {0} {1} {2}","blast","color",color));
		}
	}


	/// <summary>
	/// No argument means '1'; any value other than exactly '1' selects the 'CashShop' menu name.
	/// </summary>
	private void ExecuteNewNcMallToggle(string[] cmd)
	{
		string val = ( cmd.Length > 1 )? cmd[1] : "1";
		if(val.Equals("1"))
		{
			GameFlow.HUDWindow.CashShop.MenuName = "CashShop2";
		}else
		{
			GameFlow.HUDWindow.CashShop.MenuName = "CashShop";
		}
	}

	/// <summary>
	/// Sends one /AddItem per ingredient description, reusing ExecuteAddItemCommand with a
	/// placeholder first element because that method reads the name from index 1 and the amount
	/// from index 2.
	/// </summary>
	private void ExecuteCheatAllCrafting(string[] cmd)
	{
		string amount = (cmd.Length > 1) ? cmd[1] : "1";

		List<ItemDescription> items = GameGlobals.ItemHandler.GetItemsDescription(ItemFilterCategory.Ingredients);

		foreach (var item in items)
		{
			string[] args = {"fakeCall", item.PrefabName, amount};
			ExecuteAddItemCommand(args);
		}
	}

	private void ExecuteCheatAllQuestItems(string[] cmd)
	{
		string amount = (cmd.Length > 1) ? cmd[1] : "1";

		List<ItemDescription> items = GameGlobals.ItemHandler.GetItemsDescription(ItemFilterCategory.QuestItems);

		foreach (var item in items)
		{
			string[] args = {"fakeCall", item.PrefabName, amount};
			ExecuteAddItemCommand(args);
		}
	}

	private void ExecuteCheatAllSupplies(string[] cmd)
	{
		string amount = (cmd.Length > 1) ? cmd[1] : "1";

		List<ItemDescription> items = GameGlobals.ItemHandler.GetItemsDescription(ItemFilterCategory.Supplies);

		foreach (var item in items)
		{
			string[] args = {"fakeCall", item.PrefabName, amount};
			ExecuteAddItemCommand(args);
		}
	}

	/// <summary>
	/// Appends the Chest and Tail descriptions to the Face list before issuing one add per item,
	/// all with the same amount.
	/// </summary>
	private void ExecuteCheatAllClothes(string[] cmd)
	{
		string amount = (cmd.Length > 1) ? cmd[1] : "1";

		List<ItemDescription> items = GameGlobals.ItemHandler.GetItemsDescription(ItemFilterCategory.Face);
		items.AddRange(GameGlobals.ItemHandler.GetItemsDescription(ItemFilterCategory.Chest));
		items.AddRange(GameGlobals.ItemHandler.GetItemsDescription(ItemFilterCategory.Tail));

		foreach (var item in items)
		{
			string[] args = {"fakeCall", item.PrefabName, amount};
			ExecuteAddItemCommand(args);
		}
	}

	private void ExecuteCheatAllPets(string[] cmd)
	{
		string amount = (cmd.Length > 1) ? cmd[1] : "1";

		List<ItemDescription> items = GameGlobals.ItemHandler.GetItemsDescription(ItemFilterCategory.Pets);

		foreach (var item in items)
		{
			string[] args = {"fakeCall", item.PrefabName, amount};
			ExecuteAddItemCommand(args);
		}
	}


	/// <summary>
	/// Adds 99 of each of the three listed grenades unless an amount is given.
	/// </summary>
	private void ExecuteCheatAddGrenades(string[] cmd)
	{
		string amount = (cmd.Length > 1) ? cmd[1] : "99";

		List<string> grenades = new List<string>();
		grenades.Add("ABIL_Grenade01");
		grenades.Add("ABIL_Grenade02");
		grenades.Add("ABIL_Grenade03");

		foreach (var grenade in grenades)
		{
			string[] args = {"fakeCall", grenade, amount};
			ExecuteAddItemCommand(args);
		}
	}

	/// <summary>
	/// Needs a quest name at index 1; a catalog result of 0 is treated as not found and nothing is
	/// recorded.
	/// </summary>
	private void ExecuteCheatAddAndCompleteQuest(string[] inputCommands)
	{
		int questId = GameFlow.QuestCatalog.GetQuestIdFromName( inputCommands[1] );

		if ( questId != 0) 
		{
			//When Cheating out a quest, manually add it to the Completed Quests list, which does not
			//actually add it to the server.
			GameFlow.QuestManager.CompletedQuestsList.Add (questId);
		}
	}

	/// <summary>
	/// For every registered scene object whose name contains 'daily' in any case and that has a
	/// ChestController, resets it locally and asks the server to close it by the text after the
	/// last underscore. For 'Chest_Daily_12345' that sends '/ForceCloseChest 12345'; a name with no
	/// underscore sends the whole name, since LastIndexOf gives -1 and Substring starts at 0.
	/// </summary>
	private void ExecuteCloseAllChestCommand(string[] inputCommands)
	{
        foreach(KeyValuePair<string,GameObject> scene in GameFlow.SceneObjects)
		{
			GameObject go = scene.Value;

			if(go != null)
			{
				if(go.name.ToLower().Contains("daily"))
				{
					ChestController chest = go.GetComponent<ChestController>();
					if(chest != null)
					{
						string prefabId = go.name.Substring(go.name.LastIndexOf("_") + 1);
						chest.ResetChest();
						GameGlobals.CommandHandler.SlashCommand("/ForceCloseChest " + prefabId );
					}
				}
			}
		}
	}
	/// <summary>
	/// Multiplies the current velocity rather than setting it; each factor defaults to 3, so bare
	/// /cheatvelocity triples both components and '/cheatvelocity 2' doubles X and triples Y.
	/// </summary>
	private void ExecuteCheatVelocityCommand(string[] cmd)
	{
		float x = 3.0f;
		float y = 3.0f;
		if(cmd.Length > 1)
		{
			x = float.Parse( cmd[1] );
		}
		
		if(cmd.Length > 2)
		{
			y = float.Parse( cmd[2] );
		}
		AvatarController avatarController = GameFlow.Player.GetComponent<AvatarController>();
		avatarController.AvatarPhys.VelocityX = x * avatarController.AvatarPhys.VelocityX;
		avatarController.AvatarPhys.VelocityY = y * avatarController.AvatarPhys.VelocityY;
	}
	
	/// <summary>
	/// Chooses its branch from the CharacterController's detectCollisions: when true, gravity is
	/// switched off and every BoxCollider under the terrain cube object becomes a trigger;
	/// otherwise they are made solid and gravity is restored. A scene object with that exact name
	/// is required.
	/// </summary>
	private void ExecuteCheatCollisionCommand(string[] cmd)
	{
		AvatarController avatarController = GameFlow.Player.GetComponent<AvatarController>();
		if( avatarController.GetComponent<CharacterController>().detectCollisions == true)
		{
			avatarController.AvatarPhys.IsGravityEnabled = false;
			
			foreach(BoxCollider boxCol in GameObject.Find("MultipleBlocks_TerrainCubesColliders").GetComponentsInChildren<BoxCollider>())
			{
				boxCol.GetComponent<BoxCollider>().isTrigger = true;
					
			}
		}else
		{
			foreach(BoxCollider boxCol in GameObject.Find("MultipleBlocks_TerrainCubesColliders").GetComponentsInChildren<BoxCollider>())
			{
				boxCol.GetComponent<BoxCollider>().isTrigger = false;
			}
			
			avatarController.AvatarPhys.IsGravityEnabled = true;
		}	
	}


	/// <summary>
	/// Builds one debug line about an object, trying the registered scene-object table by exact key
	/// first and GameObject.Find by name second; it reports position, activeInHierarchy, and
	/// whether the first MeshRenderer and SkinnedMeshRenderer found among its children sit on
	/// active objects.
	/// </summary>
	private void ExecuteExisteItemCommand(string[] cmd)
	{
		string prefabId = string.Empty;

		if(cmd.Length > 1) 
		{
			prefabId = cmd[1];
		}
		string result = "Item:" + prefabId;

        if (GameFlow.SceneObjects.ContainsKey(prefabId))
		{
			result += " // Exist in the scene: true" ;
            GameObject obj = GameFlow.SceneObjects[prefabId];
			result += " // Position:" + obj.transform.position.ToString();
			
			result += " // Enable:" + obj.activeInHierarchy;

			if(obj.GetComponentInChildren<MeshRenderer>() != null)
			{
				result += " // MeshRenderEnable:" + obj.GetComponentInChildren<MeshRenderer>().gameObject.activeInHierarchy;
			}
			if(obj.GetComponentInChildren< SkinnedMeshRenderer>() != null)
			{
				result += " // SkinnedMeshRendererEnable:" + obj.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.activeInHierarchy;
			}
		}
		else
		{
			GameObject go = GameObject.Find(prefabId);
			if(go != null){
				result +=" // Exist in the scene: true" ;
				result +=	" // Position:" + go.transform.position.ToString();
				result += " // Enable:" + go.activeInHierarchy;
				
				if(go.GetComponentInChildren<MeshRenderer>() != null)
				{
					result += " // MeshRenderEnable:" + go.GetComponentInChildren<MeshRenderer>().gameObject.activeInHierarchy;
				}
				if(go.GetComponentInChildren< SkinnedMeshRenderer>() != null)
				{
					result += " // SkinnedMeshRendererEnable:" + go.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.activeInHierarchy;
				}
			}else
			{
				result +=" // Exist in the scene: false";
			}
		}

		
		LogFacade.debug(LogFacade.Context.SlashCommands, result );
	}
	
	/// <summary>
	/// Always targets the ItemBag, with amount 1 by default, so '/add COL_FOOD_Apple01 5' sends
	/// '/AddItem COL_FOOD_Apple01 5 ItemBag'; an empty name still sends a command.
	/// </summary>
	private void ExecuteAddItemCommand( string[] cmd )
	{
		string source = (cmd.Length > 1) ? cmd[1] : string.Empty;
		string item_amount = (cmd.Length > 2) ? cmd[2] : "1";
		// The keyword is matched case-insensitively and replaced by a fixed numeric id before
		// sending.
		if (source.ToLower() == "petbattlepoints")
		{
			source = "1181729981"; //s_petbattle_battle_point
		}
		GameGlobals.CommandHandler.SlashCommand( string.Format( "/AddItem {0} {1} ItemBag", source, item_amount ) );
	}
	
	/// <summary>
	/// The count defaults to 1, and an empty event type is still forwarded.
	/// </summary>
	private void ExecuteGlobalEventCheatCommand( string[] cmd )
	{
		string eventType = (cmd.Length > 1) ? cmd[1] : string.Empty;
		string eventCount = (cmd.Length > 2) ? cmd[2] : "1";
		GameGlobals.CommandHandler.SlashCommand( string.Format( "/GlobalEventCheat {0} {1}", eventType, eventCount) );
	}

	/// <summary>
	/// Rewrites the command word and forwards the rest as typed, e.g. '/ach 12' becomes
	/// '/AchievementCheat 12'.
	/// </summary>
	private void ExecuteAchievementCheatCommand(string[] cmds)
	{
		string cmd = string.Join(" ", cmds).Replace("/ach", "/AchievementCheat");
		GameGlobals.CommandHandler.SlashCommand(cmd);
		Debug.Log(cmd);
	}

	/// <summary>
	/// Same rewrite pattern: '/mig 3' becomes '/MigrationCheat 3'.
	/// </summary>
	private void ExecuteMigrationCheatCommand(string[] cmds)
	{
		string cmd = string.Join(" ", cmds).Replace("/mig", "/MigrationCheat");
		GameGlobals.CommandHandler.SlashCommand(cmd);
		Debug.Log(cmd);
	}
	
	/// <summary>
	/// Same rewrite pattern: '/bbkey name 1' becomes '/BlackboardCheat name 1'.
	/// </summary>
	private void ExecuteBlackboardKeyCheatCommand(string[] cmds)
	{
		string cmd = string.Join(" ", cmds).Replace("/bbkey", "/BlackboardCheat");
		GameGlobals.CommandHandler.SlashCommand(cmd);
		Debug.Log(cmd);
	}

	/// <summary>
	/// Only ever sets the flag to true; this method has no path that turns it off.
	/// </summary>
	private void ExecuteInstantWheelCheatCommand(string[] cmd)
	{
		GameFlow.HUDWindow.WheelOfLootManager.InstantWheelCheat = true;
		Debug.Log("Instant Wheel Cheat enabled.");

		string val = ( cmd.Length > 1 ) ? cmd[1] : string.Empty;
	}

	private void ExecuteActivityQuestsCheatCommand(string[] cmd)
	{
		GameFlow.ActivityQuestProxy.FindAvailableActivityQuests();
	}

	/// <summary>
	/// Removes the handler before adding it, so repeated commands leave a single subscription; the
	/// handler fills the menu once it reports being instantiated.
	/// </summary>
	private void ExecuteQuestTurnInCheatCommand()
	{
		GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_QuestTurnIn;
		GameFlow.HUDWindow.MenuInstantiateDone += OnMenuInstantiated_QuestTurnIn;

		GameFlow.HUDWindow.OpenMenu( GameFlow.HUDWindow.QuestTurnIn );
	}

	/// <summary>
	/// The reset runs first so that the tutorial data set on the next line is not cleared by it
	/// before StartTutorial.
	/// </summary>
	private void ExecuteCashShopTutorial() {
		TutorialData.ResetTutorial();
		TutorialData.SetTutorialData("CashShop", "CashShopTutorial01", true, null);
		GameFlow.TutorialManager.StartTutorial(false);
	}

	private void ExitAllTutorial() {
		TutorialData.ResetTutorial();
	}

	/// <summary>
	/// Ignores notifications for other menus and unsubscribes on the first matching one, so the
	/// description is set once per command, using this component's GameObject and a fixed value.
	/// </summary>
	private void OnMenuInstantiated_QuestTurnIn( string menuName, System.Object data )
	{
		if( menuName == GameFlow.HUDWindow.QuestTurnIn.MenuName )
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_QuestTurnIn;

			GameFlow.HUDWindow.QuestTurnIn.Menu.GetComponent<UIQuestTurnIn>().SetQuestDescription( gameObject, 801, true );
		}
	}
	
	
	/// <summary>
	/// Needs a prefab name at index 1 or the indexing throws.
	/// </summary>
	private void ExecuteDisplayNotificationPrefab(string[] cmd)
	{
		GameFlow.HUDWindow.NotificationProxy.CheatAndShowPrefabInNotification(cmd[1]);
	}
	
	/// <summary>
	/// Needs three arguments: two parsed as long and a third passed as text; missing or non-numeric
	/// values throw before the message is sent.
	/// </summary>
	private void ExecuteLoadtestLeaderboards( string[] cmd )
	{
		GameGlobals.MinigameHandler.LoadTestLeaderboardsMsg(long.Parse(cmd[1]), long.Parse(cmd[2]), cmd[3]);
	}
	
	private void ExecuteDisplayMonkeyBlastHud()
	{
		GameFlow.HUDWindow.OpenMenu( GameFlow.HUDWindow.MonkeyBlastHud );
	}
	
	/// <summary>
	/// The first argument is a comma list of targets; single letters b, a, f, i, s, l and g go to
	/// fixed HUD positions, and every other token, including an empty one from a trailing comma, is
	/// handed to CallFromSlashCommands as is. For '/toaster b,giftrec' the badge toaster shows and
	/// 'giftrec' is passed on.
	/// </summary>
	private void ExecuteToasterCheatCommand(string[] cmd)
	{
		// if there were not chatboxes provided, send a message to the b icon
		if (cmd.Length < 2)
		{
			GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterNotification("Hello!");
			return;
		}

		// otherwise send a message to the locations requested
		string chatBoxes = cmd[1];

		// parse for any "all" flags
		if (chatBoxes == "all")
		{
			// Only the exact lowercase word 'all' expands; the list covers all seven letter
			// positions plus the named events.
			chatBoxes = "b,i,a,l,f,s,g,friendrec,friendacc,frienddec,tradeinv,tradedec,tradecan,groupinv,giftrec,questAvailable";
        }

		// parse the results
		string[] ary = chatBoxes.Split(new char[] { ',' });
	    
		//send messages to the respective requests
		foreach (string loc in ary)
		{
			//B/badge icon
			if (loc == "b")
				GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition("Badge icon!", ToasterValueObject.ToasterPositionTypes.BADGE_ICON);
			
			//A/achievement icon
			else if (loc == "a")
				GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition("Achievement icon!", ToasterValueObject.ToasterPositionTypes.ACHIEVEMENT_ICON);
			
			//F/friends icon
			else if (loc == "f")
				GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition("Friends icon!", ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK);
			
			//I/inventory icon
			else if (loc == "i")
				GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition("Inventory icon!", ToasterValueObject.ToasterPositionTypes.INVENTORY_ICON);
			
			//S/social icon
			else if (loc == "s")
				GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition("Social icon!", ToasterValueObject.ToasterPositionTypes.SOCIAL_ICON);

			//L/Leaderboard Button
			else if (loc == "l")
				GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition("Leaderboard icon!", ToasterValueObject.ToasterPositionTypes.LEADERBOARD_ICON);

			//G/Game Button
			else if (loc == "g")
				GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition("Games icon!", ToasterValueObject.ToasterPositionTypes.GAMES_ICON);

            

			//anything else should be passed in and to the toaster
			else
				GameFlow.HUDWindow.ToasterEventsProxy.CallFromSlashCommands(loc);
		}

	}

	// EIGHT_BIT_MODE_SCREENSHOTS
	// Activating this command will turn on the 8 bit mode menu (which is also used for screenshots)
	private void Execute8BitModeCheatCommand()
	{
		GameFlow.HUDWindow.OpenMenu( GameFlow.HUDWindow.EightBitMode );
	}

	/// <summary>
	/// The value is 1 unless the argument is exactly 'off'; a missing argument or any other word
	/// leaves it at 1.
	/// </summary>
	private void ExecuteFastWheelCheatCommand(string[] cmd)
	{
		// turn on fastwheelcheat
		int fastWheelCheat = 1;
		
		if(cmd.Length >= 2)
		{
			if(cmd[1] == "on")
			{
				fastWheelCheat = 1;
				Debug.Log("Fast Wheel Cheat enabled.");
			}
			else if(cmd[1] == "off")
			{
				fastWheelCheat = 0;
				Debug.Log("Fast Wheel Cheat disabled.");
			}
		}

		GameFlow.HUDWindow.WheelOfLootManager.FastWheelCheat = fastWheelCheat;

		string val = ( cmd.Length > 1 ) ? cmd[1] : string.Empty;
	}

	///! Add in-world GUI display info about a game object
	/*!
	  Usage: /debuggo <object_name> 
	  Adds an extremely useful GUI window in-world which displays basic info about
	  the supplied game object. This info includes position, activeSelf, activeInHeirarchy,
	  local scale, and components attached to the game object.
	  To add more info, or remove items/modify style, look at:
	   /InternalClient/Assets/Scripts/Internal/Cheats/GameObjectDebugInfo.cs
	*/
	private void ExecuteAddGameObjectDebugInfo( string[] cmd )
	{
		string s_obj_name = ( cmd.Length > 1 ) ? cmd[1] : null;

		if ( s_obj_name == null )
		{
			Debug.Log("Calling AddGameObjectDebugInfo with no name!");
			return;
		}

		Debug.Log("Calling AddGameObjectDebugInfo on " + s_obj_name);

		// GameObject.Find only returns active objects, so an inactive one is reported as not
		// found.
		GameObject objFound = GameObject.Find(s_obj_name);

		if ( objFound == null )
		{
			Debug.Log("No game object with a name" + s_obj_name + " found");
			return;
		}

		objFound.AddComponent<GameObjectDebugInfo>();

		Debug.Log("GameObjectDebugInfo added to " + s_obj_name);
	}

	/// <summary>
	/// Only ever sets the flag to true; the arguments are not read.
	/// </summary>
	private void ExecuteWeaponsInSocialAreas(string[] cmd)
	{
		GameGlobals.WeaponsAvailableInSocialAreas = true;
	}

	/// <summary>
	/// Sends one /AddItem with amount 1 into the ItemBag for each listed key, in list order.
	/// </summary>
	public void ExecuteAddTrailKeysCommand()
	{
		List<string> trailKeys = new List<string>();
		trailKeys.Add("COL_BON_DungeonPass01");
		trailKeys.Add("COL_BON_DungeonPass02");
		trailKeys.Add("COL_BON_TrailPass01");
		trailKeys.Add("COL_BON_TrailPass02");
		trailKeys.Add("COL_BON_TrailPass03");
		trailKeys.Add("COL_BON_TrailPass04");
		trailKeys.Add("COL_BON_TrailPass05");
		trailKeys.Add("COL_BON_TrailPass06");
		trailKeys.Add("COL_CRS_DungeonPass01");
		trailKeys.Add("COL_CRS_DungeonPass02");
		trailKeys.Add("COL_CRS_TrailPass01");
		trailKeys.Add("COL_CRS_TrailPass02");
		trailKeys.Add("COL_CRS_TrailPass03");
		trailKeys.Add("COL_CRS_TrailPass04");
		trailKeys.Add("COL_CRS_TrailPass05");
		trailKeys.Add("COL_CRS_TrailPass06");
		trailKeys.Add("COL_OUT_DungeonPass01");
		trailKeys.Add("COL_OUT_DungeonPass02");
		trailKeys.Add("COL_OUT_TrailPass01");
		trailKeys.Add("COL_OUT_TrailPass02");
		trailKeys.Add("COL_OUT_TrailPass03");
		trailKeys.Add("COL_OUT_TrailPass04");
		trailKeys.Add("COL_OUT_TrailPass05");
		trailKeys.Add("COL_OUT_TrailPass06");
		trailKeys.Add("COL_SHD_DungeonPass01");
		trailKeys.Add("COL_SHD_DungeonPass02");
		trailKeys.Add("COL_SHD_TrailPass01");
		trailKeys.Add("COL_SHD_TrailPass02");
		trailKeys.Add("COL_SHD_TrailPass03");
		trailKeys.Add("COL_SHD_TrailPass04");
		trailKeys.Add("COL_SHD_TrailPass05");
		trailKeys.Add("COL_SHD_TrailPass06");
		trailKeys.Add("COL_R01_TrailPass02");

		foreach(string trailKey in trailKeys)
		{
			string cmd = "/AddItem " + trailKey + " " + 1 + " ItemBag";
			GameGlobals.CommandHandler.SlashCommand( cmd );
		}
	}

	/// <summary>
	/// The summary is the first word only and the detail is every later word followed by a space,
	/// so '/reportbug crash on load' gives 'crash' and 'on load '. Past the 19th word the split in
	/// Update leaves the rest joined in the last element, which still ends up in the detail. The
	/// logs attachment carries fixed text.
	/// </summary>
	private void ExecuteReportBugCommand(string[] cmd)
	{
		string summary = string.Empty;
		string detail = string.Empty;
		
		if (cmd.Length > 1)
		{
			summary = cmd[1];
		}
		
		if (cmd.Length > 2)
		{
			for (int i=2;i<cmd.Length;i++)
				detail = detail + cmd[i] + " ";
		}
		
		ReportDataAttachment[] reportDataArr =
			new ReportDataAttachment[]{
			  new ReportDataAttachment("summary", new System.Text.UTF8Encoding().GetBytes(summary)),
			  new ReportDataAttachment("detail", new System.Text.UTF8Encoding().GetBytes(detail)),
			  new ReportDataAttachment("logs.txt", new System.Text.UTF8Encoding().GetBytes("some logs"))
			};
		
		GameGlobals.ReportMessageHandler.ReportBug(reportDataArr);
	}

	/// <summary>
	/// Removes each item with its full current count through the inventory handler, then clears the
	/// text field, which Update has already emptied before dispatch.
	/// </summary>
	private void ExecuteEmptyInventory( string[] cmd)
	{
		Dictionary<string, ItemDescription> inventory = GameFlow.InventoryManager.GetAllItemsInInventory();

		foreach (KeyValuePair<string, ItemDescription> item in inventory)
		{
			GameGlobals.InventoryHandlerInfo.RemoveItem( item.Value.ItemId, item.Value.ItemNumber);
		}

		_commandTextField.SetText( string.Empty );
	}

	/// <summary>
	/// Requires a synchronized clock. With no arguments it prints time and lag values, and with
	/// exactly one it does nothing. 'up', 'upd' or 'update' take start, stop, now or a number of
	/// seconds; 'off' or 'offset' store a whole-number lag offset. Only FormatException is caught
	/// and logged, so an OverflowException from a too-large number still propagates.
	/// </summary>
	private void ExecuteClockCommand( string[] cmd )
	{
		if ( !Clock.IsSynchronized )
		{
			GameFlow.Log(string.Join( " ", cmd ) + ": no synchronizer");
			return;
		}

		SyncClock clock = Clock.Synchronizer.Clock;

		// show clock information if "/clock" was entered
		if ( cmd.Length == 1 )
		{
			GameFlow.Log(string.Format("Clock: Time={0} LagEstimate={1} LagOffset={2} ClientServerDiff={3}", 
				clock.GetTime(), clock.LagEstimate, clock.QaLagOffset, clock.ClientServerDiff));
			return;
		}

		// check additional arguments
		if ( cmd.Length < 3 )
		{
			return;
		}

		try
		{
			switch ( cmd[ 1 ] )
			{
				// /clock update|upd|up
				case "up":
				case "upd":
				case "update":
					switch ( cmd[ 2 ] )
					{
						// /clock updtate|upd|up start
						case "start":
							clock.QaStartUpdateTimer();
							break;

						// /clock updtate|upd|up stop
						case "stop":
							clock.QaStopUpdateTimer();
							break;

						// /clock updtate|upd|up now
						case "now":
							clock.UpdateClock();
							break;

						default:
							// Invariant culture, whole seconds only: '/clock up 5' stores 5 * 1000
							// = 5000 in QaUpdateInterval.
							int interval = Int32.Parse(cmd[2], CultureInfo.InvariantCulture);
							clock.QaUpdateInterval = interval * 1000;
							break;
					}
					break;

				// /clock offset|off <time>
				case "off":
				case "offset":
					// Parsed as an integer and then widened to float, so a fractional value like
					// 0.5 raises the FormatException handled below.
					float offset = Int32.Parse(cmd[2], CultureInfo.InvariantCulture);
					clock.QaLagOffset = offset;
					break;
			}
		}
		catch (FormatException e)
		{
			GameFlow.Log(string.Join( " ", cmd ) + ": " + e.Message);
		}
	}

	/// <summary>
	/// Needs a category and a value, otherwise nothing happens; level names go through
	/// GameFlow.GetQualityLevel, and decoration accepts only 'on' or 'off', ignoring anything else.
	/// </summary>
	private void ExecuteQualityCommand(string[] cmd)
	{
		if( cmd.Length >= 3)
		{
			switch(cmd[1])
			{
				case "setting":
					QualitySettings.SetQualityLevel( GameFlow.GetQualityLevel(cmd[2]) );
				break;

				case "object":
					GameFlow.QualityInfosSetting.objectLevel = GameFlow.GetQualityLevel(cmd[2]);
				break;

				case "animation":
					GameFlow.QualityInfosSetting.animationLevel = GameFlow.GetQualityLevel(cmd[2]);
				break;

				case "vfx":
					GameFlow.QualityInfosSetting.vfxLevel = GameFlow.GetQualityLevel(cmd[2]);
				break;		

				case "decoration":
					switch( cmd[2] )
					{
						case "on":
							GameFlow.QualityInfosSetting.decorationLevel = true;	
						break;
						case "off":
							GameFlow.QualityInfosSetting.decorationLevel = false;	
						break;
					}
				break;		

			}
		}
	}
	
	/// <summary>
	/// Non-numeric input leaves the effect level unchanged.
	/// </summary>
	private void ExecuteSelvCommand( string inputCommand )
	{
		int effectLevel = 0;
		if( int.TryParse( inputCommand, out effectLevel ) )
		{
			GameFlow.EffectLevel = effectLevel;
		}
	}
	
	/// <summary>
	/// Each prog command sends a fixed batch of server commands, one call each, in the order
	/// written; this lowest tier levels to 3 and adds a small kit with no currency line.
	/// </summary>
	private void ExecuteProg3Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/LevelUp 3" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem WPN_1H_SwordBasic01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_TS01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Apple01 50 ItemBag" );
	}
	
	/// <summary>
	/// Adds currency before leveling, then a weapon and gear set with food and potions.
	/// </summary>
	private void ExecuteProg5Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas 1000" );
		GameGlobals.CommandHandler.SlashCommand( "/LevelUp 5" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GoldenSlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem WPN_1H_SwordBasic01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_TS01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_S01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_LS01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_OakEarring01_E01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Basketball01_T03 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_AnimalWood01_W02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_BananaBits01 50 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_Healing01 50 ItemBag" );
	}
	
	private void ExecuteProg10Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas 3000" );
		GameGlobals.CommandHandler.SlashCommand( "/LevelUp 10" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GoldenSlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem WPN_MEL_OakSword01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_Healing02 50 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Coconut01 50 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_Bandage01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_RubberBand01 20 ItemBag" );
		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_FortuneHunter01_E01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_TS02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_LS02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_S02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_RibbonTail01_T04 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_BON_Mystic01_W03 1 ItemBag" );
		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Glider01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GrapplingHook01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_MysticCharm01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnowBoard02 1 ItemBag" );
	}
	
	private void ExecuteProg12Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas 4000" );
		GameGlobals.CommandHandler.SlashCommand( "/LevelUp 12" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GoldenSlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem WPN_MEL_OakSword01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Gun01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_Healing02 50 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Coconut01 50 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_Bandage01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_RubberBand01 20 ItemBag" );
		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_FortuneHunter01_E01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_TS02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_LS02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_S02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Clown01_T01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_BON_Mystic01_W01 1 ItemBag" );

		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Glider01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GrapplingHook01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_MysticCharm01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_ScryingOrb01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnowBoard02 1 ItemBag" );
	}
	
	private void ExecuteProg15Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas 5000" );
		GameGlobals.CommandHandler.SlashCommand( "/LevelUp 15" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GoldenSlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem WPN_MEL_OakSword01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Gun01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_Healing02 50 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Coconut01 50 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_Bandage01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_RubberBand01 20 ItemBag" );
		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_FortuneHunter01_E01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_TS02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_LS02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Armor01_S02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Clown01_T01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_BON_Mystic01_W01 1 ItemBag" );

		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Glider01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GrapplingHook01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_MysticCharm01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_ScryingOrb01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnowBoard02 1 ItemBag" );
	}
	
	/// <summary>
	/// From this tier on, /AllIngredients with the tier number is sent right after leveling.
	/// </summary>
	private void ExecuteProg20Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas 8000" );
		GameGlobals.CommandHandler.SlashCommand( "/LevelUp 20" );
		GameGlobals.CommandHandler.SlashCommand( "/AllIngredients 20" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GrapplingHook01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Glider01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Gun01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_HealingStaff01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_ScryingOrb01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_IceCream01 20 ItemBag" );		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_Bandage01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Apple01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_BananaPotion01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_ElixerOfLife01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_ExperiencePotion01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_RubberBand02 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_BananaBits01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Coconut01 30 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Nuts01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Pie01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_Healing02 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_WaterBreath01 20 ItemBag" );
		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_FortuneHunter01_LS02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_FortuneHunter01_S02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_FortuneHunter01_TS02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_SeaExplorer01_BP04 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_FortuneHunter01_E02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Tiger01_T02 1 ItemBag" );

		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnowBoard02 1 ItemBag" );		
	}
	
	/// <summary>
	/// Sends three /AddAndCompleteQuest lines straight to the server, so the client-side completed
	/// list updated by the local /addandcompletequest case is not touched here.
	/// </summary>
	public void ExecuteUnlockCommand()
	{
		GameGlobals.CommandHandler.SlashCommand( "/AddAndCompleteQuest OOTU_0_07" );
		GameGlobals.CommandHandler.SlashCommand( "/AddAndCompleteQuest CHIM_0_07" );
		GameGlobals.CommandHandler.SlashCommand( "/AddAndCompleteQuest OUT_0_03" );
	}
	
	private void ExecuteProg25Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas 10000" );
		GameGlobals.CommandHandler.SlashCommand( "/LevelUp 25" );
		GameGlobals.CommandHandler.SlashCommand( "/AllIngredients 30" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GrapplingHook01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Glider01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Gun01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_HealingStaff01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_ScryingOrb01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnakeStaff01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_IceCream01 20 ItemBag" );		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_Bandage01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Apple01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_BananaPotion01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_ElixerOfLife01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_ExperiencePotion01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_RubberBand02 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_BananaBits01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Coconut01 30 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Nuts01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Pie01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_Healing02 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_WaterBreath01 20 ItemBag" );

		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Cloak_BP01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_SeaExplorer01_W04 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Assassin01_S01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Viking01_LS01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_PirateChef01_TS01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Feather01_T03 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_PirateChef01_E01 1 ItemBag" );

		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnowBoard02 1 ItemBag" );		
	}
	
	private void ExecuteProg30Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas 10000" );
		GameGlobals.CommandHandler.SlashCommand( "/LevelUp 30" );
		GameGlobals.CommandHandler.SlashCommand( "/AllIngredients 30" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GrapplingHook01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Glider01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Gun01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_HealingStaff01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_ScryingOrb01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnakeStaff01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_IceCream01 20 ItemBag" );		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_Bandage01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Apple01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_BananaPotion01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_ElixerOfLife01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_ExperiencePotion01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_BUFF_RubberBand02 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_BananaBits01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Coconut01 30 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Nuts01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_FOOD_Pie01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_Healing02 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem COL_POT_WaterBreath01 20 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Cloak_BP01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_SeaExplorer01_W04 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Centurion01_S02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Centurion01_LS02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Assassin01_TS01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Monk01_T02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_PirateChef01_E01 1 ItemBag" );

		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnowBoard02 1 ItemBag" );
	}
	
	/// <summary>
	/// Unlike the lower tiers, this one and the 50 tier send no /LevelUp.
	/// </summary>
	private void ExecuteProg40Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas 40000" );
		GameGlobals.CommandHandler.SlashCommand( "/AllIngredients 40" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GrapplingHook01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Glider01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Gun01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_HealingStaff01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_ScryingOrb01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnakeStaff01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Heroism01 1 ItemBag" );
		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_Bluebeard01_S03 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Indonesian01_TS01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Cloak_BP01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Samurai01_LS01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_SeaExplorer01_BP01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_PirateChef01_E01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Goat01_T01 1 ItemBag" );

		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnowBoard02 1 ItemBag" );
	}
	private void ExecuteProg50Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas 500000" );
		GameGlobals.CommandHandler.SlashCommand( "/AllIngredients 50" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SlingShot01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_GrapplingHook01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Glider01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Gun01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_HealingStaff01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_ScryingOrb01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnakeStaff01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_Heroism01 1 ItemBag" );
		
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_BON_Shaman01_E04 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Goat01_T02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Snake01_TS03 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Snake01_LS03 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Snake01_S03 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_SeaExplorer01_BP02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_SeaExplorer01_W01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnowBoard02 1 ItemBag" );
	}
	/// <summary>
	/// /Bananas goes out without an amount, and the /AllAbility and /AllItems server commands take
	/// the place of the long item lists used by lower tiers.
	/// </summary>
	private void ExecuteProg60Command()
	{
		GameGlobals.CommandHandler.SlashCommand( "/Bananas" );
		GameGlobals.CommandHandler.SlashCommand( "/LevelUp 60" );
		GameGlobals.CommandHandler.SlashCommand( "/AllAbility" );
		GameGlobals.CommandHandler.SlashCommand( "/AllItems" );
		GameGlobals.CommandHandler.SlashCommand( "/AllIngredients 60" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_BON_Shaman01_E04 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_COM_Goat01_T02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Snake01_TS03 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Snake01_LS03 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_SHD_Snake01_S03 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_SeaExplorer01_BP02 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem Add_OUT_SeaExplorer01_W01 1 ItemBag" );
		GameGlobals.CommandHandler.SlashCommand( "/AddItem ABIL_SnowBoard02 1 ItemBag" );
	}
	
	/// <summary>
	/// Sets fixed test values for both the warning limit and the AFK limit.
	/// </summary>
	private void ExecuteAfkWarningCommand()
	{
		GameFlow.Manager.AfkTimeWarningLimit = 15.0f;
		GameFlow.Manager.AfkTimeLimit = 30.0f;
	}
	
	private void ExecuteAfkCommand()
	{
		GameFlow.Manager.AfkTimeLimit = 10.0f;
	}
	
	/// <summary>
	/// Logs the name, then sends a friend request for the single word given.
	/// </summary>
	private void ExecuteAddFriendCommand( string friendName )
	{
		GameFlow.Log("ExecuteAddFriendCommand " + friendName);
		GameGlobals.FriendsHandler.SendAddFriendRequest( friendName );
	}
	
	private void ExecuteTradeCommand( string monkeyName )
	{
		GameFlow.Log("ExecuteTradeCommand " + monkeyName);
		
		GameGlobals.TradeHandler.InviteToTrade( monkeyName );
	}
	
	/// <summary>
	/// Logs and sets free chat on the chat manager; /freechataccess passes true and
	/// /freechataccessdeny passes false.
	/// </summary>
	private void ExecuteFreeChatCommand( bool enable )
	{
		GameFlow.Log("ExecuteFreeChatCommand " + enable);
		
		GameFlow.ChatManager.FreeChatActive = enable;
	}


	/// <summary>
	/// Appends the given text to the command exactly as passed, with one separating space.
	/// </summary>
	public void ExecuteSetPetAbilityParamsCommand(string args)
	{
		GameGlobals.CommandHandler.SlashCommand( "/SetPetAbilityParams " + args );
	}
	
	/// <summary>
	/// Looks up the controller only while none is cached, so it runs until the player appears and
	/// then stops querying.
	/// </summary>
	private void FindPlayer()
	{
		if (GameFlow.Player != null && _playerInputController == null)
		{
			_playerInputController = GameFlow.Player.GetComponent<PlayerInputController>();
		}
	}
	
	/// <summary>
	/// Server replies are dropped entirely while a loading screen is up; otherwise each one is
	/// logged, shown in a popup and echoed to chat under the response label.
	/// </summary>
	private void OnSlashCommandResult(string resultStr)
	{
		if (!GameFlow.IsLoadingScreenEnable())
		{
			GameFlow.Log("Slash Command Callback : " + resultStr);
			GameFlow.HUDWindow.PopupMessage( "Slash Command Callback : " + resultStr );
			GameFlow.ChatManager.DebugMessage( DEBUG_MSG_SOURCE_RESP, resultStr );
		}
	}
	
	/// <summary>
	/// Leaves fullscreen first, then asks the hosting web page to run its openMarketPlace function
	/// through Application.ExternalCall.
	/// </summary>
	void PopupTest()
	{
		GameFlow.Log("Popup test!");
		if(Screen.fullScreen)
		{
			Debug.Log("Disabling fullscreen from popup test");
			Screen.fullScreen = false;
		}
		
		Application.ExternalCall("openMarketPlace");
	}

	/// <summary>
	/// Needs a node name and an integer; the third value passed is always empty.
	/// </summary>
	private void ExecuteHousingSetNodeCommand(string[] args)
	{
		GameGlobals.HousingHandler.SetNode(args[1], int.Parse(args[2]), string.Empty);
	}
	
	private void ExecuteHousingDelNodeCommand(string[] args)
	{
		GameGlobals.HousingHandler.DelNode(args[1]);
	}
	
	private void ExecuteHousingSaveCommand(string[] args)
	{
		GameGlobals.HousingHandler.Save();
	}
	
	private void ExecuteHousingPublishCommand(string[] args)
	{
		GameGlobals.HousingHandler.Publish();
	}
	
	private void ExecuteGoToEvent(string[] args)
	{
		GameGlobals.ExtLevelEditor.GoToEvent();
	}
	
	/// <summary>
	/// Asks the server to change to GameFlow.LevelName, the current level; the arguments are
	/// ignored.
	/// </summary>
	public void ExecuteRezoneCommand(string[] args)
	{
		GameGlobals.CommandHandler.SlashCommand( "/ChangeLevel " + GameFlow.LevelName );
	}
	
	/// <summary>
	/// x and y are required floats and z defaults to the player's current z. A fourth argument of
	/// 'F' or 'B' picks the plane while leaving z as it was; a number must be exactly 0 or 20, with
	/// 20 meaning the back plane. '/teleport 10 5 20' moves to (10, 5, 20) on the back plane; any
	/// parse failure returns with nothing changed.
	/// </summary>
	public void ExecuteTeleportCommand(string[] args)
	{
		if( args.Length < 3 )
		{
			return;
		}
		
		float x;
		float y;
		float z = GameFlow.Player.transform.position.z;
		
		// float.TryParse uses the current culture, so the accepted decimal separator depends on
		// the machine's locale.
		bool success = float.TryParse(args[1], out x);
		if(!success)
		{
			return;
		}
		success = float.TryParse(args[2], out y);
		
		if(!success)
		{
			return;
		}

		// With no fourth argument the plane follows the current z: exactly 20 means back, anything
		// else front.
		bool toBackground = z == 20.0f ? true : false;
		if ( args.Length > 3 )
		{
			if ( args[3] == "F" )
			{
				toBackground = false;
			}
			else if ( args[3] == "B" )
			{
				toBackground = true;
			}
			else
			{
				success = float.TryParse( args[3], out z );
				if ( !success || ( z != 20.0f && z != 0.0f ) )
				{
					LogFacade.debug(LogFacade.Context.SlashCommands, "Z value must be 0 (front) or 20 (back)" );
					return;
				}
				toBackground = (z == 20.0f ? true : false);
			}
		}

		//if the acclog logger is activated we make sure there are no record being scrapped when character is teleported
		if(GameFlow.DebugToolsManager.GetComponent<AcessibilityPointLogger>() != null)
		{
			GameFlow.DebugToolsManager.GetComponent<AcessibilityPointLogger>().ScrapRecord = true;
		}
		// Colliders, player status, both UI planes and the plane-change event are switched before
		// the position is written.
		GameFlow.SceneBuilder.OnChangePlaneActivateColliders( toBackground );
		GameFlow.PlayerStatus.OnBackPlane = toBackground;
		GameFlow.HUDWindow.InGameUIPlane1.SetDisplay( toBackground );
		GameFlow.HUDWindow.InGameUIPlane0.SetDisplay( !toBackground );
		GameFlow.FireChangePlane( toBackground ? 1 : 0 );
		GameFlow.Player.transform.position = new Vector3(x, y, z);
	}
	
	/// <summary>
	/// A missing or non-integer value returns silently without touching GameFlow.FPSTest.
	/// </summary>
	private void ExecuteFpsDropCommand(string[] args)
	{
		if (args.Length < 2)
			return;
		
		int value = 0;
		bool success = Int32.TryParse(args[1], out value);
		if( !success)
			return;
		
		GameFlow.FPSTest = value;
	}

	private void ExecuteStartProfilerCommand(string[] args)
	{
		// Unity's implicit bool check on the manager skips profiling when it is missing or
		// destroyed; the same check guards the two variants below.
		if(GameFlow.ProfilerManager)
		{
			GameFlow.ProfilerManager.StartProfiling(args);
		}
	}

	void ExecuteStartProfilerLTCommand(string[] args)
	{
		if (GameFlow.ProfilerManager)
		{
			GameFlow.ProfilerManager.StartProfilingLoadingTime(args);
		}
	}

	void ExecuteStartProfilerNCCommand(string[] args)
	{
		if(GameFlow.ProfilerManager)
		{
			GameFlow.ProfilerManager.StartProfilingNoClone(args);
		}
	}

	/// <summary>
	/// Both load commands only change the asset clean-up strategy on the server manager: fast picks
	/// ONE_DEPT_LOADING and slow picks CLEAN_SLATE.
	/// </summary>
	void ExecuteMakeMeLoadFastCommand(string[] args)
	{
		if (GameFlow.ServerManager != null)
		{
			LogFacade.debug(LogFacade.Context.SlashCommands, "Slash Command - MakeMeLoadFast trigger");
			GameFlow.ServerManager.ChangeAssetCleanUpStrategy((int)ServerManager.AssetCleanUpStrategy.ONE_DEPT_LOADING);
		}
	}

	void ExecuteMakeMeLoadSlowCommand(string[] args)
	{
		if (GameFlow.ServerManager != null)
		{
			LogFacade.debug(LogFacade.Context.SlashCommands, "Slash Command - MakeMeLoadSlow trigger");
			GameFlow.ServerManager.ChangeAssetCleanUpStrategy((int)ServerManager.AssetCleanUpStrategy.CLEAN_SLATE);
		}
	}

	/// <summary>
	/// Flips the manager flag on each use and logs the resulting value; the combine-mesh and
	/// remove-HUD commands below follow the same toggle-and-log pattern.
	/// </summary>
	void ExecuteMakeFPSTtestCommand(string[] args)
	{
		if (GameFlow.Manager != null)
		{
			GameFlow.Manager.HandleKinematicRigidbody = !GameFlow.Manager.HandleKinematicRigidbody;
			LogFacade.debug(LogFacade.Context.SlashCommands, "Slash Command - HandleKinematicRigidbody : " + GameFlow.Manager.HandleKinematicRigidbody);
		}
	}

	void ExecuteToggleAvatarCombineMesh()
	{
		if (GameFlow.Manager != null)
		{
			GameFlow.Manager.ProceedAvatarCombineMesh = !GameFlow.Manager.ProceedAvatarCombineMesh;
			LogFacade.debug(LogFacade.Context.SlashCommands, "Slash Command - ProceedAvatarCombineMesh : " + GameFlow.Manager.ProceedAvatarCombineMesh);
		}
	}

	/// <summary>
	/// AddComponent attaches a new test manager on every call, so repeating the command adds
	/// another component each time.
	/// </summary>
	void ExecuteTestCustomization()
	{
		CustomizationTestManager manager = gameObject.AddComponent<CustomizationTestManager>();
		manager.StartTest(GameFlow.PaperDollMonkey, true);
	}

	void ExecuteRemoveHUDCommand(string[] args)
	{
		if (GameFlow.Manager != null)
		{
			GameFlow.Manager.HUDRemoved = !GameFlow.Manager.HUDRemoved;
			LogFacade.debug(LogFacade.Context.SlashCommands, "Slash Command - Remove HUD : " + GameFlow.Manager.HUDRemoved);
		}
	}

	/// <summary>
	/// -1 is used both when no name is given and when the catalog maps the name to 0.
	/// </summary>
	private void ExecuteSetActiveQuest( string[] inputCommands )
	{
		int questId = -1;
		
		if( inputCommands.Length > 1 )
		{
			questId = GameFlow.QuestCatalog.GetQuestIdFromName( inputCommands[1] );
		}
		
		if( questId == 0  )
		{
			questId = -1 ;
		}
		
		//NOTE: Telling the server that this is the active quest does nothing.
		//This is a cheat only meant to set this value on the client locally.
		GameFlow.QuestManager.SetActiveQuest( questId );
	}

	/// <summary>
	/// The node id at index 1 is required; the optional snow set and test mode at indices 2 and 3
	/// are applied first, so the weather update already sees them, and each non-integer value is
	/// skipped on its own.
	/// </summary>
	private void ExecuteSnowLevelTest( string[] inputCommands)
	{
		if ( inputCommands.Length > 1 )
		{
			int inNodeID = 0;
			int snowSet = 0;
			int atmosphericTestMode = 0;
			if ( inputCommands.Length > 3
			    && int.TryParse( inputCommands[3], out atmosphericTestMode ))
			{
				GameFlow.WeatherManager.AtmosphericTestMode = atmosphericTestMode;
			}

			if ( inputCommands.Length > 2
			    && int.TryParse( inputCommands[2], out snowSet))
			{
				GameFlow.WeatherManager.TestSnowSet = snowSet;
			}

			if ( int.TryParse( inputCommands[1], out inNodeID ) )
			{
				GameFlow.WeatherManager.UpdateWeatherNodes(inNodeID);
			}
		}
	}

	/// <summary>
	/// Non-integer or missing arguments leave the tracking mode unchanged.
	/// </summary>
	private void ExecuteObjectiveTracking( string[] inputCommands)
	{
		if ( inputCommands.Length > 1 )
		{
			int trackMode = 0;
			if (  int.TryParse( inputCommands[1], out trackMode ))
			{
				_objTrackMode = trackMode;
			}
		}
	}

	/// <summary>
	/// Option 1 queries with the first flag true and a clear color, 2 and 3 with it false and red
	/// or green; any other number logs an empty result.
	/// </summary>
	private void ExecuteToggleFOV( string[] inputCommands )
	{
		if (inputCommands.Length > 1)
		{
			int targetOp = 0;
			if (int.TryParse(inputCommands[1], out targetOp))
			{
				string res = string.Empty;
				Color color = Color.clear;
				switch (targetOp)
				{
					case 1:
						color = Color.clear;
						res = GameFlow.PerformanceToolsManager.GetFOVObjects(true, color, null);
						break;
					case 2:
						color = Color.red;
						res = GameFlow.PerformanceToolsManager.GetFOVObjects(false, color, null);
						break;
					case 3:
						color = Color.green;
						res = GameFlow.PerformanceToolsManager.GetFOVObjects(false, color, null);
						break;
				}
				Debug.Log("LDI:SlashCommands.ExecuteObjectiveTracking " + res);
			}
		}
	}

	/// <summary>
	/// 'script &lt;method&gt; &lt;fps&gt;' registers a controlled script and clears the FPS stats,
	/// returning before the enable logic even when the fps does not parse. Otherwise 'true' or
	/// 'false' sets the tools, no argument toggles them and an unparsable word leaves them
	/// unchanged; the frame rate then follows the tools' target FPS when they are enabled and is 40
	/// when not.
	/// </summary>
	private void ExecuteBenchmarkTool( string[] inputCommands)
	{
		if ( inputCommands.Length > 3
		    && inputCommands[1] == "script")
		{
			string methodName = inputCommands[2];
			int targetFPS;
			if ( int.TryParse( inputCommands[3], out targetFPS ) )
			{
				Debug.Log("LDI:SlashCommands.ExecuteBenchmarkTool " + methodName + " " + targetFPS);
				GameFlow.PerformanceToolsManager.AddControlledScript(methodName, targetFPS);
				GameFlow.PerformanceToolsManager.ClearFPSStats();
			}
			return;
		}

		if ( inputCommands.Length > 1 )
		{
			bool b = false;
			if ( bool.TryParse( inputCommands[1], out b ) )
			{
				GameFlow.PerformanceToolsManager.BenchmarkToolsEnabled = b;
			}
		}
		else
		{
			GameFlow.PerformanceToolsManager.BenchmarkToolsEnabled = !GameFlow.PerformanceToolsManager.BenchmarkToolsEnabled;
		}

		if (GameFlow.PerformanceToolsManager.BenchmarkToolsEnabled)
		{
            Application.targetFrameRate = GameFlow.PerformanceToolsManager.TargetFPS;
		}else
        {
            Application.targetFrameRate = 40;
		}

		Debug.Log("LDI:SlashCommands.ExecuteBenchmarkTool " + GameFlow.PerformanceToolsManager.BenchmarkToolsEnabled + " FR " + Application.targetFrameRate);
	}

	/// <summary>
	/// No argument stores 0 and turns the test off; an integer is stored as given, with any nonzero
	/// value reading as enabled; other text keeps the current value.
	/// </summary>
	private void ExecuteItemReceiveTest( string[] inputCommands)
	{
		if ( inputCommands.Length > 1 )
		{
			int itemReceivedTest = 0;
			if ( int.TryParse( inputCommands[1], out itemReceivedTest ) )
			{
				_itemReceiveTest = itemReceivedTest;
			}
		}
		else
		{
			_itemReceiveTest = 0;
		}
	}

	/// <summary>
	/// Only '1' sets registered; any other argument clears it. Without an argument nothing changes,
	/// but the current value is still shown.
	/// </summary>
	private void ExecuteSetRegister( string[] inputCommands)
	{
		if ( inputCommands.Length > 1 )
		{
			//1 or 0 value to turn registered on and off
			bool reg = inputCommands[1] == "1";
			GameGlobals.CharacterInfos.PlayerInfos.Character.Registered = reg;
			
			GameFlow.FireRegisteredStatusUpdated(reg);
		}

		GameFlow.HUDWindow.PopupMessage("Registered value is set to: "+GameGlobals.CharacterInfos.PlayerInfos.Character.Registered);

	}

	private void ExecuteShowNCPopup(string[] inputCommands)
	{
		GameFlow.HUDWindow.QueueMenuToOpen(GameFlow.HUDWindow.NewCashShopItemMenu, 0L);
	}

	/// <summary>
	/// Each use flips a static flag on the UI class; the notebook command below does the same for
	/// its own flag.
	/// </summary>
	private void ExecuteSocialContextualMenuV2Command(string[] args)
	{
		UISocialContextualMenu.USE_VERSION_2 = !UISocialContextualMenu.USE_VERSION_2;
	}

	private void ExecuteSocialNoteBookV2Command(string[] args)
	{
		UISocialNoteBook.USE_VERSION_2 = !UISocialNoteBook.USE_VERSION_2;
	}

	/// <summary>
	/// A non-negative integer sets the maximum, and bad or negative input shows a popup and sets 0.
	/// With no argument it toggles between 0 and 8, so 3 becomes 0 and 0 becomes 8; the final value
	/// is always shown.
	/// </summary>
	private void ExecuteToggleChatBubble( string[] inputCommands )
	{
		if ( inputCommands.Length > 1 )
		{
			int maxBubble = 0;
			if (  int.TryParse( inputCommands[1], out maxBubble ) && maxBubble >= 0)
			{
				GameFlow.ChatManager.MaxAmountOfChatBubble = maxBubble;
			}
			else
			{
				GameFlow.HUDWindow.PopupMessage("The parameter could not be converted to an integer or it was < 0.");
				GameFlow.ChatManager.MaxAmountOfChatBubble = 0;
			}
		}
		else
		{
			GameFlow.ChatManager.MaxAmountOfChatBubble = GameFlow.ChatManager.MaxAmountOfChatBubble > 0 ? 0 : 8;
		}

		GameFlow.HUDWindow.PopupMessage("The Maximum amount of bubble displayed is now set to: "+GameFlow.ChatManager.MaxAmountOfChatBubble);
	}

	/// <summary>
	/// Needs exactly one argument, and extra arguments get the same failure message as none. Every
	/// non-null avatar in the room must carry a SlaveController, and only those with pet
	/// information are scaled.
	/// </summary>
	void ExecuteScalePetCommand (string[] args)
	{
		if (args.Length == 2)
		{
			float scale = 0.0f;
			
			//attempt to parse the second arg as a float
			if ( float.TryParse( args[1], out scale ) )
			{
				foreach (GameObject avatarGO in GameFlow.RoomManager.Avatars.Values)
				{
					if (avatarGO != null)
					{
						SlaveController s = avatarGO.GetComponent<SlaveController>();
						if (s.PetInformation != null)
							s.PetInformation.AdjustScale(scale);
					}
				}
			}
			else
			{
				GameFlow.HUDWindow.PopupMessage("Failed, You need to enter a valid number, for example: 2.0 or 1.5");
			}
		}
		
		else
		{
			GameFlow.HUDWindow.PopupMessage("Failed, You need to pass 1 argument, for example: 2.0 or 1.5");
		}
	}

	/// <summary>
	/// Any positive number enables the new compass mode and zero or below disables it, with 1 as
	/// the default; int.Parse throws on non-numbers before anything changes, and the tracker then
	/// refetches its target.
	/// </summary>
	void ExecuteCompassCommand(string[] cmd)
	{
		int flow = cmd.Length > 1 ? int.Parse(cmd[1]) : 1;
		Debug.Log("CHANGE COMPASS MODE TO " + flow);
		GameGlobals.NewCompassMode = flow > 0;
		GameFlow.HUDWindow.ObjectiveTracker.FetchObjectiveTarget();
	}
	/// <summary>
	/// Adds one to the mode's integer value modulo 3, so values 0, 1 and 2 cycle, then shows a
	/// popup for the mode reached and applies it to the tracker.
	/// </summary>
	void ExecuteNewCompassCommand(string[] inputCommands)
	{
		GameFlow.NavMesh.CurrentCompassMode = (NavMesh.CompassMode) (((int) GameFlow.NavMesh.CurrentCompassMode + 1) % 3);


		switch (GameFlow.NavMesh.CurrentCompassMode)
		{
		case NavMesh.CompassMode.old:
			GameFlow.HUDWindow.PopupMessage("The compass has turn back to normal");
			break;
		case NavMesh.CompassMode.phase1:
			GameFlow.HUDWindow.PopupMessage("The compass will be switched to Pathfinding Phase 1");
			break;
		case NavMesh.CompassMode.phase2:
			GameFlow.HUDWindow.PopupMessage("The compass will be switched to Pathfinding Phase 2");
			break;
		}
		GameFlow.HUDWindow.ObjectiveTracker.SetCompassMode();
	}


	/// <summary>
	/// Without a date it shows the current GameGlobals.Now, and 'now' or 'reset' restore real UTC
	/// time. Any other text is parsed with the current culture, treated as local time unless it
	/// carries a zone, and stored as UTC; a parse failure shows a popup and changes nothing.
	/// </summary>
	private bool ExecuteTimeTravel(string[] args)
	{
		if (args.Length < 2)
		{
			GameFlow.HUDWindow.PopupMessage("At the tone, the time will be '" + GameGlobals.Now.ToString() + "'");
			Debug.Log("Current time: '" + GameGlobals.Now.ToString() + "'");
			return true;
		}

		// Rejoins every word after the command, so a date and time typed with spaces survive the
		// split done in Update.
		var dateTime = string.Join(" ", args, 1, args.Length -1).Trim();

		if ( dateTime.Equals("now") || dateTime.Equals("reset"))
		{
			GameGlobals.Now = DateTime.UtcNow;
			Debug.Log("Reseting DateTime to current UTC time: " + GameGlobals.Now);
			GameFlow.HUDWindow.PopupMessage("Reseting DateTime to current UTC time: " + GameGlobals.Now);
		} else
		{
			try
			{
				Debug.Log("Attempting to parse '" + dateTime + "'");
				DateTime dt = DateTime.Parse(dateTime);
				GameGlobals.Now = dt.ToUniversalTime(); //this is in Utc
				Debug.Log("New time succesfully parsed as: " + GameGlobals.Now);

				GameFlow.HUDWindow.PopupMessage("At the tone, the time will be '" + GameGlobals.Now.ToString() + "'");
			}
			catch (FormatException formatException)
			{
				GameFlow.HUDWindow.PopupMessage("Could not parse '"+dateTime+"' :( No changes made.");
				return false;
			}
		}

		return true;

	}

	/// <summary>
	/// A missing argument, zero, or a non-integer (TryParse leaves 0) returns before anything is
	/// sent. Otherwise the server is told to shift timers by the same amount, and each local item
	/// with a running delay timer has its expiry moved by that many minutes, so 30 pushes it 30
	/// minutes later and -30 pulls it earlier, before the inventory is refreshed.
	/// </summary>
	bool ExecuteAdjustDelayedUse(string[] args)
	{
		if(args.Length < 2)
		{
			return false;
		}
		var amnt = 0;
		int.TryParse(args[1], out amnt);
		if ( amnt == 0 )
		{
			return false;
		}

		GameGlobals.CommandHandler.SlashCommand( string.Format ( "/AdjustDelayedUseItemTimes {0}", args[1] ) );
		
		var inv = GameFlow.InventoryManager;
		foreach(var item in inv.GetItems())
		{
			if ( item.HasDelayUseDuration() && item.IsDelayUseTimerStarted() )
			{
				var newExpireTime = item.DelayUseExpiry.AddMinutes(amnt);
				Debug.Log("Changing "+item.DelayUseExpiry +" to "+ newExpireTime);
				item.DelayUseExpiry = newExpireTime;
			}
		}
		
		inv.RefreshInventory();
		
		return true;
	}
}
