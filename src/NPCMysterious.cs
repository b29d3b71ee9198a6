/*
 * Drives the mysterious NPC through a scripted spider fight. It registers seven named clips and
 * finds a TriggerWowManager by ManagerID. It reacts to quest and fight events by resizing box
 * colliders, moving itself and a cape, and toggling its visibility. Setup is lazy and runs on the
 * first Update, so the public methods that use the cached controllers depend on that Update having
 * run. SpiderFightStart collapses the arena trigger and the NPC's own interaction zone after
 * saving their sizes, and SpiderFightOver or QuestInProcessing later restores or collapses them
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("GameObjects/WowMoment/NPCMysterious")]
public class NPCMysterious : MonoBehaviour
{
	
	public Vector2 PositionOnceSpiderLeft = new Vector2(23,48);
	public string ManagerID;

	public AnimationClip AnimationJump;
	public AnimationClip AnimationJumpIn;
    public AnimationClip AnimationAttackLoop;
    public AnimationClip AnimationHitLoop;
    public AnimationClip AnimationHurt;
    public AnimationClip AnimationLeave;
    public AnimationClip AnimationLeft;
    
    private bool _init = false;	
	private bool _deactivateIcon = false;

	private AnimationController _animationController;
	private EmotionController _emotionController;
	private NPCController _NPCController;
    private List<string> _animations = new List<string>();

	private Renderer[] _npcRenderer = null;
	
	private TriggerWowManager _wowManager = null;	
	
	private GameObject _interactionTrigger = null;

	// Npc interaction
	private InteractionKeyTrigger _npcInteractionKeyTrigger = null;
	// Spider interaction in order to range the collider zone
	private Vector3 _backupInteractionColliderZoneDimensions = Vector3.zero;
	/// <summary>
	/// Saved size of the InteractionZone child's box collider; Vector3.zero means nothing was
	/// saved, and both restore paths then leave the box alone.
	/// </summary>
	private Vector3 _backupColliderZoneDimensions = Vector3.zero;
	
	/// <summary>
	/// Runs setup once and then returns true on every call, so Update updates the UI from the first
	/// frame on.
	/// </summary>
	private bool Init()
	{
		if ( !_init ) 
		{
			_animationController = GetComponent<AnimationController>();
			_emotionController = GetComponent<EmotionController>();
			_NPCController = GetComponent<NPCController>();
			// @WOW : need the NPCKeyInteraction to be able to destroy the UI key once the user accepted the quest then say hello.
			_npcInteractionKeyTrigger = GetComponentInChildren<InteractionKeyTrigger>(); 
			_npcRenderer = GetComponentsInChildren<Renderer>(true);


			AddAnim(AnimationJump,           "jump",   WrapMode.Once);
			AddAnim(AnimationJumpIn,         "jumpIn", WrapMode.Once);
			AddAnim(AnimationAttackLoop,     "attack", WrapMode.Loop);
			AddAnim(AnimationHitLoop,        "tickle", WrapMode.Loop);
			AddAnim(AnimationHurt,           "hurt",   WrapMode.Once);
			AddAnim(AnimationLeave,          "leave",  WrapMode.ClampForever);
			AddAnim(AnimationLeft,           "left",   WrapMode.Loop);

			_animationController.RegisterAnimation(gameObject.animation);

			_init = true;
		}
		
		return _init;
	}
	
	private void AddAnim(AnimationClip animClip , string animName,  WrapMode wrapMode)
	{
		if( _animationController.AddAnim(animClip, animName, wrapMode ))
		{
			_animations.Add(animName);
        }
    }    

    public void PlayAnimationWow(string name)
    {
        if ( _animations.Contains(name) )
        {
            _animationController.CrossFade(name, 0.1f );
        }
    }
    
    public void PlayQueueWow(string name)
    {
        if ( _animations.Contains(name) )
        {
            _animationController.CrossFadeQueued(name, 0.1f );
        }
    }

    void Update()
    {
		if(Init())
		{
			UpdateNpcUI();
		}
    }
    
    public void HideMe()
    {
		// HideMe and ShowMe pass opposite flag pairs to the NPC controller's visibility override;
		// ShowMe ends every SpiderFightOver.
		_NPCController.SetVisibilityOverride(true, false);
    }
    
    public void ShowMe()
    {
		_NPCController.SetVisibilityOverride(false, true);
    }
    
    public void QuestAccepted(int questId)
    {
		try 
		{
			// WowManager is resolved lazily and may be null when no scene object matches
			// ManagerID. Only the quest the manager needs hides the interaction key and advances
			// the manager, and any exception is logged instead of thrown.
			if (WowManager != null) 
			{
				if (questId == WowManager.QuestIDNeeded)
				{	
					GameFlow.HUDWindow.InteractionKey.DisplayKey(false, _npcInteractionKeyTrigger);
					WowManager.QuestAccepted();
				}	
			}
		} 
		catch (System.Exception e) 
		{
			Debug.Log("Exception in QuestAccepted: " + e);	
		}
    }
    
    public void DeactivateNPCIcon()
    {
        // Only sets a flag; UpdateNpcUI hides the icon and name tag while it is set and clears it
        // once the left clip plays.
        _deactivateIcon = true;
    }
    
    public void SpiderFightStart(GameObject obj)
    {
		_interactionTrigger = obj;
	
		if (_interactionTrigger != null)
		{
			var arenaCollider = _interactionTrigger.GetComponent<BoxCollider>();
			// The arena size is saved before zeroing so the defeat branch of SpiderFightOver can
			// put it back.
			_backupInteractionColliderZoneDimensions = arenaCollider.size;
			arenaCollider.size = Vector3.zero;
		}
    
		var InteractionZone = transform.FindChild("InteractionZone_NPC_CRS_Mysterious(Clone)");
		var collider = InteractionZone.GetComponent<BoxCollider>();
		_backupColliderZoneDimensions = collider.size;
		collider.size = Vector3.zero;
    
		HideMe();
    }
    
    public void SpiderFightOver(CapeMysterious cape)
    {		
		// With the player in the new zone and a cape given, both are moved; otherwise the
		// interaction key is re-enabled and the arena collider restored.
		if (GameFlow.HUDWindow.PlayerInTheNewNewbZone && cape != null) // @WOW : BM victorious 
		{
			var monkey = transform.FindChild("Monkey_REF:Monkey1");
			var collider = transform.FindChild("InteractionZone_NPC_CRS_Mysterious(Clone)");

			// @WOW : we want the cape to open the dialog.
			cape.transform.localPosition = new Vector3(PositionOnceSpiderLeft.x, PositionOnceSpiderLeft.y, 0);
			// PositionOnceSpiderLeft becomes local x and y with z forced to 0, so the default
			// (23,48) puts cape and NPC at (23,48,0); the monkey and zone children keep x and y
			// but get z 0.
			transform.localPosition = new Vector3(PositionOnceSpiderLeft.x, PositionOnceSpiderLeft.y, 0);
			monkey.localPosition = new Vector3(monkey.localPosition.x, monkey.localPosition.y, 0);
			collider.localPosition = new Vector3(collider.localPosition.x, collider.localPosition.y, 0);

			// @WOW : reinitialize the trigger zone.
			if (_backupColliderZoneDimensions != Vector3.zero)
			{
				var clliderZone = collider.GetComponent<BoxCollider>();
				clliderZone.size = _backupColliderZoneDimensions;
				// Once the zone is restored, the icon and name tag are recentred on x 0 at their
				// current height.
				_emotionController.UiIconObject.transform.localPosition = new Vector3(0, _emotionController.UiIconObject.transform.localPosition.y, 0);
				if (_NPCController.NameTagObject != null) 
				{
					_NPCController.NameTagObject.transform.localPosition = new Vector3(0, _NPCController.NameTagObject.transform.localPosition.y, 0);
				}
			}
		}
		else // @WOW : if the player loose the battle with the spider, the npc say a goodbye message : "that's what happens when you attack an OOB head on".
		{
			// @WOW : reactivate the npc next to the cape so that the player can ask for "off of the cave"
			_npcInteractionKeyTrigger.enabled = true;
			var collider = transform.FindChild ("InteractionZone_NPC_CRS_Mysterious(Clone)");
			if (_backupColliderZoneDimensions != Vector3.zero)
			{
				var clliderZone = collider.GetComponent<BoxCollider>();
				clliderZone.size = _backupColliderZoneDimensions;
				_emotionController.UiIconObject.transform.localPosition = new Vector3(0, _emotionController.UiIconObject.transform.localPosition.y, 0);
				if (_NPCController.NameTagObject != null) 
				{
					_NPCController.NameTagObject.transform.localPosition = new Vector3(0, _NPCController.NameTagObject.transform.localPosition.y, 0);
				}
			}
			
			
			
			// Only this branch gives the arena trigger back its saved size; after the other branch
			// it stays at zero.
			if (_interactionTrigger != null)
			{
				var arenaCollider = _interactionTrigger.GetComponent<BoxCollider>();
				arenaCollider.size = _backupInteractionColliderZoneDimensions;	
			}
		}
		
		ShowMe();
    }
    
    private void UpdateNpcUI()
    {
		// The icon and name tag show only when the NPC is neither interacting nor has its icon
		// deactivated, and they are switched only when their state differs.
		bool visible = !(_NPCController.IsInteracting || _deactivateIcon);
	
		if (_emotionController != null && _emotionController.UiIconObject != null && visible != _emotionController.UiIconObject.active)
            _emotionController.UiIconObject.SetActiveRecursively(visible);
            
        if (_NPCController != null && _NPCController.NameTagObject != null && visible != _NPCController.NameTagObject.active)
			_NPCController.NameTagObject.SetActiveRecursively(visible);
			
		// @WOW : this is required because the npc dialog appears only after his leave animation is finished.
		if (_deactivateIcon && _animationController.IsPlaying("left"))
		{
			_deactivateIcon = false;
		}
    }
    
    public void QuestInProcessing()
    {		
		if (WowManager != null) 
		{
			var specificTask = GameFlow.QuestManager.ActiveQuestID;
			// While the manager's quest is active, the tickle loop starts and the zone collapses,
			// overwriting the saved size; an already zero zone saves zero, which later restores
			// skip.
			if (specificTask == WowManager.QuestIDNeeded)
			{
				WowManager.StartTickleLoop();
				
				var interactionZone = transform.FindChild ("InteractionZone_NPC_CRS_Mysterious(Clone)");
				var collider = interactionZone.GetComponent<BoxCollider>();
				_backupColliderZoneDimensions = collider.size;
				collider.size = Vector3.zero;
			}	
		}
    }
    
    public void NpcInteraction(bool interacting)
    {
		// @WOW : when the player first speak to the npc, make him hide in the cave.
		if (interacting && _animationController.IsPlaying("leave"))
		{
			// Interacting during leave jumps to the looping left clip without a fade; at other
			// times nothing changes.
			_animationController.Play("left");
		}
    }
	
	 public TriggerWowManager WowManager
    {
        get
        {
            // Looked up again on each access until a component is found, so a missing object
            // returns null and is retried later.
            if (_wowManager == null)
            {
                GameObject wowManagerAsGO = GameFlow.GetSceneObject(ManagerID);
            
                if (wowManagerAsGO != null)
                { 
                    _wowManager = wowManagerAsGO.GetComponent<TriggerWowManager>();
                }
            }
            
            return _wowManager;
        }
    }
}
