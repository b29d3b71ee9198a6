/*
 * Runs a scripted encounter between the player, a spider, a mysterious NPC and its cape. On level
 * init it resolves those scene objects by id and uses the active quest to decide whether the
 * encounter is still pending or already done. Entering the trigger during the required quest sends
 * a sync event to the server and blocks input, with a five-second fallback that unblocks it.
 * Public methods play the jump, attack, tickle, hurt and leave animations on all three actors at
 * once. Update advances a small state enum, fades fog in during the tickle and out while leaving,
 * and opens the closing dialog.
 */
using A2m.Server;
using UnityEngine;


[AddComponentMenu("GameObjects/WowMoment/TriggerWowManager")]
public class TriggerWowManager : DataComponentAccessor
{
    /// <summary>
    /// Set after the first qualifying trigger entry and never cleared here, so the attack sequence
    /// is sent only once.
    /// </summary>
    bool _sended = false;

    [MQ]
    public string CapeId = string.Empty;
    [MQ]
    public string SpiderId = string.Empty;
    [MQ]
    public string DoorId = string.Empty;
    public string NPCId = string.Empty;
    [MQ]
    public float QuestIDNeeded = -1;
    [MQ]
    public float PrevQuestID = 805;

    /// <summary>
    /// Holds a localization key until Start overwrites it with the localized text.
    /// </summary>
    private string _leavingConversation = "WARRIOR_CONV";

    private SpiderBreakable _spider;
    private NPCMysterious _npc;
    private CapeMysterious _cape;
    private GameObject _door;

    private AnimationController _npcAnimation;

    /// <summary>
    /// Declaration order matters, because StartTickleLoop uses "&lt; Tickle" to detect the stages
    /// before the tickle.
    /// </summary>
    enum StateEnum
    {
        Idle,
        JumpingOnWall,
        JumpingOnSpider,
        Tickle,
        Leaving
    }
    
    StateEnum _state = StateEnum.Idle;

    TriggerCoopController _trigger;

    bool _startFogInterpolation = false;
    float _fogInterpolation = 0f;
    bool _playEndDialog = false;
    
    bool _questDone = false;

    bool _interactionTimerStarted = false;
    /// <summary>
    /// Time.time when the server interaction began; Update compares against it for the five-second
    /// fallback.
    /// </summary>
    float _interactionTimer;

    protected virtual void OnTriggerEnter(Collider hit)
    {
        if(!_sended && hit.gameObject.tag == "Player" && GameFlow.QuestManager.ActiveQuestID == QuestIDNeeded)
        {
            StartAttackSequence();
            _sended = true;     
        }
    }

    void Start()
    {
        _trigger = GetComponent<TriggerCoopController>();
        // Replaces the key with its localized text through the out parameter.
        GameGlobals.LocalizationHandler.GetUIText(_leavingConversation, out _leavingConversation);
        
        // Paired with the removal in OnDisable.
        GameGlobals.ExtLevelEditor.OnLevelInit += OnLevelInit;
    }

    void OnDisable()
    {
        GameGlobals.ExtLevelEditor.OnLevelInit -= OnLevelInit;
    }

    /// <summary>
    /// Resolves the actors, then picks a case. If the required quest is active, the encounter is
    /// done when that quest is complete; otherwise the NPC is told the quest was accepted. If the
    /// previous quest is active, nothing happens yet. In any other quest, _questDone makes the next
    /// Update run the leave and cleanup path.
    /// </summary>
    void OnLevelInit(A2m.Server.ExtLevelEditor.GameObjectsStore gameObjectStore)
    {
        GameObject spider = GameFlow.GetSceneObject(SpiderId);
        _spider = spider.GetComponent<SpiderBreakable>(); 
        
        GameObject cape = GameFlow.GetSceneObject(CapeId);
        _cape = cape.GetComponent<CapeMysterious>();
        
        GameObject npc = GameFlow.GetSceneObject(NPCId);
        _npc = npc.GetComponent<NPCMysterious>();
        
        _npcAnimation = _npc.GetComponent<AnimationController>();
        
        _door = GameFlow.GetSceneObject(DoorId);
        _questDone = false;
        Debug.Log("TriggerWowManager OnLevelInit ActiveQuestId=" + GameFlow.QuestManager.ActiveQuestID);
        if (GameFlow.QuestManager.ActiveQuestID == QuestIDNeeded)
        {
            // if the quest is finished, the spider is actually gone, we don't want to do anything.
            _questDone = GameFlow.QuestManager.IsQuestCompleted(GameFlow.QuestManager.ActiveQuestID);
            if (!_questDone)
            {
                _npc.QuestAccepted(GameFlow.QuestManager.ActiveQuestID);
            }
        }
        else
        {
            // if in wrong quest state
            if (GameFlow.QuestManager.ActiveQuestID != PrevQuestID)
            {
                // if we're in much later quest, skip this and unlock door
                _questDone = true;
            }
        }	
    }

    // To get into the Spider's coccoon
    public void JumpInAnimationSequence()
    {
        // Does nothing unless all three actors were resolved, in which case Update keeps calling
        // it while in JumpingOnSpider.
        if (_spider != null && _npc != null && _cape != null)
        {
            _npc.DeactivateNPCIcon();

            // The NPC root ends 60 units past the spider in z. The two named children are then
            // shifted back, so the interaction zone and the model sit at the spider plus their
            // local offsets.
            _npc.transform.position = _spider.transform.position;
            _npc.transform.position += new Vector3(0, 0, 60);
            _npc.transform.FindChild("InteractionZone_NPC_CRS_Mysterious(Clone)").position -= new Vector3(0, 0, 60);
            _npc.transform.FindChild("Monkey_REF:Monkey1").position -= new Vector3(0, 0, 60);
            
            // Raw components, not Euler angles: only y is set and w is 0, which as a unit
            // quaternion is a half turn about the y axis.
            _npc.transform.rotation = new Quaternion(0, 180, 0, 0); 

            _cape.transform.position = _spider.transform.position;
            
            _cape.transform.rotation = new Quaternion(0, 180, 0, 0);

            _spider.PlayAnimationWow("attack");
            _npc.PlayAnimationWow("attack");
            _cape.PlayAnimationWow("attack");

            // Moving to Tickle stops Update from calling this again and makes StartTickleLoop skip
            // its repositioning.
            _state = StateEnum.Tickle;
        }
    }

    /// <summary>
    /// Starts the jump. Update waits until the NPC's jump animation ends, then moves to
    /// JumpingOnSpider.
    /// </summary>
    public void QuestAccepted()
    {
        _spider.PlayAnimationWow("jump");
        _npc.PlayAnimationWow("jump");
        _cape.PlayAnimationWow("jump");
        _npc.DeactivateNPCIcon();
        _state = StateEnum.JumpingOnWall;
    }

    
    public void StartAttackSequence()
    {
        // Stays empty if the NPC has no ObjectUniqueId, and the event is then sent with an empty
        // target.
        string objectId = string.Empty;
        ObjectUniqueId objectUniqueId = _npc.GetComponent<ObjectUniqueId>();
        if (objectUniqueId)
        {
            objectId = objectUniqueId.ObjectId;
        }
        // The timer is cleared either by the dialog callback or by Update after five seconds.
        _interactionTimerStarted = true;
        _interactionTimer = Time.time;
        GameFlow.HUDWindow.OpenLoadingTimer(true);
        GameFlow.HUDWindow.BlockPlayerInput(true);
        NPCController npcController = _npc.GetComponent<NPCController>();	
        npcController.CameraMode = FollowCamDefines.FollowCamModes.Default;

        Trigger_SyncEvent e = new Trigger_SyncEvent(
            targetID: objectId,
            triggerTime: Clock.time,
            success: false,
            triggeredBy: "",
            activate: true
        );
        // The event is queued for the server with success false and activate true.
        GameFlow.RoomManager.PushEventInServerQueue(e);
        
        //we start the music on this event, because depending on the location of the player the MusicState may vary.
        if(GameFlow.MusicController!=null)
        {
            GameFlow.MusicController.PlayBattleMusic();
        }

    }

    // Use this to restart at the beginning of this animation after it's finished
    public void StartTickleLoop()
    {
        // Repositions only on the first call, without the 60-unit offset used in
        // JumpInAnimationSequence. Later calls just restart the tickle animations.
        if(_state < StateEnum.Tickle)
        {
            _state = StateEnum.Tickle;
            _npc.DeactivateNPCIcon();
            _npc.transform.position = _spider.transform.position;
            _npc.transform.rotation = new Quaternion(0, 180, 0, 0); 
            _cape.transform.position = _spider.transform.position;
            _cape.transform.rotation = new Quaternion(0, 180, 0, 0);
        }

        _spider.PlayAnimationWow("tickle");
        _npc.PlayAnimationWow("tickle");
        _cape.PlayAnimationWow("tickle");

        // UpdateFog picks this up and raises the fog fraction over about one second.
        _startFogInterpolation = true;
    }

    public void Hurting()
    {
        _spider.PlayAnimationWow("hurt");
        _npc.PlayAnimationWow("hurt");
        _cape.PlayAnimationWow("hurt");

        // Queuing tickle after hurt brings all three actors back to the loop once the hurt
        // animation ends.
        _spider.PlayQueueWow("tickle");
        _npc.PlayQueueWow("tickle");
        _cape.PlayQueueWow("tickle");
    }

    /// <summary>
    /// Call this when NPC arrives.
    /// </summary>
    public void OpenDoor()
    {
        _trigger.Activate(true, "-1");
    }
    
    /// <summary>
    /// Call this when player hits the trigger the second time and starts the attack.
    /// </summary>
    public void CloseDoor()
    {
        _trigger.Activate(false, "-1");
    }

    public void WarriorLeave()
    {
        // The end dialog is shown only in the newb zone and not in the new newb zone.
        _playEndDialog = GameFlow.HUDWindow.PlayerInNewbZone && !GameFlow.HUDWindow.PlayerInTheNewNewbZone;

        _spider.PlayAnimationWow("leave");
        _npc.PlayAnimationWow("leave");
        _npc.PlayQueueWow("left");
        _cape.PlayAnimationWow("leave");
        _cape.PlayQueueWow("left");
        
        // Leaving makes Update wait for the spider's leave animation and makes UpdateFog fade the
        // fog back out.
        _state = StateEnum.Leaving;
			
		_npc.SpiderFightOver(_cape); //call this so the NPC now knows about the end of the spider fight

        if (GameFlow.MusicController != null)
        {
            GameFlow.MusicController.StopMusic(MusicDefines.MusicChannelType.Contextual);
            GameFlow.MusicController.PlayBattleEndMusic(true, MusicDefines.MusicPlayMode.Once, MusicDefines.PlayingPriority.Medium);
        }
        // As a trigger, the spider's collider no longer physically blocks anything.
        _spider.GetComponent<BoxCollider>().isTrigger = true;
        Destroy(_door);
        OpenDoor();
    }
	
    void Update()
    {
        switch (_state)
        {
            case StateEnum.JumpingOnWall:
                // Advances once the NPC's jump animation has stopped; the next frame then calls
                // JumpInAnimationSequence.
                if (!_npcAnimation.IsPlaying("jump"))
                {
                    _state = StateEnum.JumpingOnSpider;
                }
                break;
            case StateEnum.JumpingOnSpider:
                JumpInAnimationSequence();
                break;
            case StateEnum.Leaving:
                if(!_spider.IsPlayingAnimation("leave"))
                {
                    // Cleared right away so the dialog opens only once.
                    if(_playEndDialog)
                    {
                        _playEndDialog = false;
						// Removing before adding keeps the handler from being subscribed twice.
						GameFlow.HUDWindow.MenuInstantiateDone -= new HUDWindow.MenuInstantiateEventHandler(OnMenuInstantiated_Dialog);
                        GameFlow.HUDWindow.MenuInstantiateDone += new HUDWindow.MenuInstantiateEventHandler(OnMenuInstantiated_Dialog);
                        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.DialogBox.MenuName);
                    }
                }
                break;
        }

        UpdateFog();

		// Set by OnLevelInit when the encounter is already over, so the first Update runs the
		// leave sequence. Destroy(_spider) removes the SpiderBreakable component, not its
		// GameObject.
		if (_questDone)
		{
			Debug.Log("Spider defeated");
			_questDone = false;
			WarriorLeave();
			Destroy(_spider);
			Destroy(GetComponent<BoxCollider>());
			if (_door != null)
			{
				Destroy(_door);
			}
		}
        
        // Fallback for a slow server: if the interaction started at 10.0, input is released on the
        // first frame after 15.0, but only if it is still blocked.
        if(_interactionTimerStarted && Time.time - _interactionTimer > 5)
        {
            Debug.LogError("We unlocked inputs because the server interaction with the warrior took too long (more than "+5+" seconds)");
            GameFlow.HUDWindow.OpenLoadingTimer(false);
            if (GameFlow.HUDWindow.IsInputBlocked())
            {       	
                //It is possible that no other code is blocking the input, so it wont be killed.
                //This code will give up if it has to stay trapped too much time
                GameFlow.HUDWindow.BlockPlayerInput(false);
            }
            _interactionTimerStarted = false;
        }
    }

    void UpdateFog()
    {
        // Fog changes only while the follow camera has a plane controller.
        if (GameFlow.CameraManager.GetFollowCam().PlaneController != null)
        {
            if(_startFogInterpolation && _fogInterpolation < 1f)
            {
                _fogInterpolation += Time.deltaTime;
                // The flag clears once the fraction passes 1, which lets the Leaving branch count
                // down afterward.
                _startFogInterpolation = _fogInterpolation <= 1f ? true : false;
            }
            else if (_state == StateEnum.Leaving && _fogInterpolation > 0f)
            {
                _fogInterpolation -= Time.deltaTime;
            }
            
            _fogInterpolation = Mathf.Clamp(_fogInterpolation, 0f, 1f);
            // Fade receives the complement; for example, a fraction of 0.4 gives Fade(0.6), so a
            // full fraction gives 0.
            GameFlow.CameraManager.GetFollowCam().PlaneController.Fade(1f-_fogInterpolation);
        }
    }
    
    /// <summary>
    /// Stops the interaction timer and loading indicator for any menu. Only the dialog box menu
    /// unsubscribes the handler and initializes the leaving conversation, so that part runs once
    /// per subscription.
    /// </summary>
    public void OnMenuInstantiated_Dialog(string menuName, object data)
    {
        _interactionTimerStarted = false;
        
        GameFlow.HUDWindow.OpenLoadingTimer(false);
        
        if (menuName == GameFlow.HUDWindow.DialogBox.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= new HUDWindow.MenuInstantiateEventHandler(OnMenuInstantiated_Dialog);
            GameFlow.HUDWindow.DialogBox.Menu.GetComponent<UIDialogBox>().InitializeDialogBox(gameObject, _npc.GetComponent<NPCController>().NpcName, _leavingConversation, false, VoiceOverController.VOContext.NoContext, 0);
        }
    }
}
