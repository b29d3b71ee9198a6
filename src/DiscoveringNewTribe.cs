/*
 * Runs a two-step tribe leader encounter: a spoken dialog line, then a companion text. Start picks
 * the first step from the player's allegiance, records the leader discovery and downloads the
 * dialog voice-over; its callback shows the first conversation line. Pressing Jump in the dialog
 * step fetches the companion event and its voice-over, whose callback switches the labels and can
 * return the camera to the player. Pressing Jump in the text step notifies any callback object and
 * closes the menu. The training texts are used if the player has any unlocked tribe, and the
 * joining texts otherwise.
 */
using System.Collections.Generic ;
using A2m ;
using A2m.Server ;
using UnityEngine ;

public class DiscoveringNewTribe : MonoBehaviour 
{
	public TribeType TribeType ;
	public int JoiningDialogID;
	public string JoiningTextCompanionEvent;
    public int TrainingDialogID;
    public string TrainingTextCompanionEvent;
    public string NPCGameObject;
    public Vector2 ZoomedOutPos;

	private bool _hasDiscoveredLeader = false;

	private UILabel _iconLabel ;
	private UIContainer _mainContainer ;
	private UILabel _displayedText ;
    private UILabel _chameleonTitleLabel;
    private UITitle _leaderTitleTitle;
    
	private GameObject _callbackObj = null ;
	private GameObject _npcGameObject = null ;
	private NPCController _npcController = null ;
	private DialogSteps _currentStep = DialogSteps.Text ;

	private enum DialogSteps
	{
		Dialog,
		Text
	}
        
	// Use this for initialization
	void Start () 
    {
		// A player with no allegiance starts at Text, so the first Jump press closes the menu
		// instead of moving on to the companion text.
		_currentStep = (GameGlobals.CharacterInfos.PlayerInfos.Character as CharacterLightData).Allegiance == TribeType.None ? DialogSteps.Text : DialogSteps.Dialog;
		
		_mainContainer = transform.GetComponent<UIContainer>();
		_displayedText = transform.FindChild("Text").GetComponent<UILabel>();
		_leaderTitleTitle = transform.FindChild("LeaderTitle").GetComponent<UITitle>();
        _chameleonTitleLabel = transform.FindChild("ChameleonTitle").GetComponent<UILabel>();
		_iconLabel = transform.FindChild("Icon").GetComponent<UILabel>();
		
        Dictionary<TribeType, TribeData> allTribeProgression = GameGlobals.CharacterInfos.PlayerInfos.Character.getTribeProgression();
        // This runs before DiscoverLeader below, so it reflects progression as it stood before
        // this encounter; any single unlocked tribe is enough to choose the training texts over
        // the joining ones.
        foreach (TribeType tribeType in allTribeProgression.Keys)
        {
            if (allTribeProgression[tribeType].IsUnlocked)
            {
                _hasDiscoveredLeader = true;
                break;
            }
        }
        
		GameGlobals.CharacterHandler.DiscoverLeader( TribeType );
		
		_npcGameObject = GameObject.Find( NPCGameObject );

        if (_hasDiscoveredLeader)
        {
            Omniture.LogOmniture("MQStats.tribeMemberUpdate", (int)TribeType);
        }

        GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.diag, (_hasDiscoveredLeader) ? TrainingDialogID : JoiningDialogID, VODialogDownloadedCB, null);
	}
	
	void Update()
	{
		if ( GameFlow.HUDWindow.InputController.HasBeenPressed("Jump") )
		{
			GameFlow.InputController.SetInputState( "Jump", InputControllerDefines.InputStatesEnum.Pressed );
			Confirm();
		}
	}
    private void Confirm()
	{
		if ( _currentStep == DialogSteps.Dialog )
		{
			// hide dialog and show text
			_mainContainer.SetDisplay( false );
			
			// The container stays hidden until VOTextDownloadedCB shows it again; with no usable
			// event message the callback runs at once with no prefab, so the step still advances.
			CompanionDefines.CompanionEvent companionEvent = GameFlow.CompanionEvents.GetCompanionEvent((_hasDiscoveredLeader)? TrainingTextCompanionEvent : JoiningTextCompanionEvent);
			if ( companionEvent != null && !string.IsNullOrEmpty( companionEvent.EventMessage ) )
			{
                _displayedText.SetText(companionEvent.EventMessage);				
				GameFlow.VoiceOverController.DownloadVO( VoiceOverController.VOContext.comp, companionEvent.EventId, VOTextDownloadedCB, null );
            }
			else
			{
				VOTextDownloadedCB( null, null );
			}
		}
		else if ( _currentStep == DialogSteps.Text )
		{
			if ( _callbackObj != null )
			{
				// QueueInteraction is sent before ContextualInteractionEnded, and then the menu
				// closes by looking itself up under its GameObject name.
				_callbackObj.SendMessage("QueueInteraction", null);
				_callbackObj.SendMessage("ContextualInteractionEnded");
			}
			
			// quit menu
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Menus[gameObject.name]);
		}
	}
    private void VOTextDownloadedCB(string prefabName, object data)
    {
        if ( !string.IsNullOrEmpty( prefabName ) )
        {
            // play VO
            GameFlow.VoiceOverController.PlayVO( prefabName );
        }

        // Swaps the leader title and icon for the companion title used in the text step.
        _chameleonTitleLabel.SetDisplay(true);
        _leaderTitleTitle.SetDisplay(false);
        _iconLabel.SetDisplay( false );

		// The controller is set only once the dialog callback has found the NPC; the camera then
		// goes back to following the player and the box moves to ZoomedOutPos.
		if ( _npcController != null )
		{
			_npcController.SetCameraMode( FollowCamDefines.FollowCamModes.Default, 
												FollowCamDefines.FollowCamPriority.Highest, 
												GameFlow.Player.transform  , 
												true);
			
			_mainContainer.SetPosition( ZoomedOutPos );
		}
        _currentStep = DialogSteps.Text;
		_mainContainer.SetDisplay( true );
    }
	
    private void VODialogDownloadedCB(string prefabName, object data)
    {
        if ( prefabName != null )
        {
            // play VO
            GameFlow.VoiceOverController.PlayVO( prefabName );
        }
		
		// get text from XML and show text
        string textToDisplay = string.Empty;
		List< Conversation> conversations = GameFlow.DialogXML.GetConversation( (_hasDiscoveredLeader)? TrainingDialogID : JoiningDialogID );
		// Only the first line of the first conversation is shown; an empty conversation leaves the
		// text empty.
		if ( conversations.Count > 0 )
		{
			List< ConversationLine > conversationLines = conversations[0].Lines;
			if ( conversationLines.Count > 0 )
			{
                textToDisplay = conversationLines[0].Text;
			}
		}
        
        _displayedText.SetText(textToDisplay);
		
		if ( _npcGameObject != null )
		{
			_npcController = _npcGameObject.GetComponent<NPCController>();
			// The NPC name goes into the leader title padded with leading spaces.
			if ( _npcController != null )
				_leaderTitleTitle.SetText( "         " + _npcController.NpcName);
		}
        _mainContainer.SetDisplay( true );
    }
    
    public void SetCallbackOnMenuQuit(GameObject callbackObj)
    {
        _callbackObj = callbackObj;
    }
}
