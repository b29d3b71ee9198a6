/*
 * Runs one party loot-roll entry: an optional item wheel, a countdown meter, the roll or pass
 * choice, and a highlight animation that picks the winner among party status slots.
 * InitializeInfos sets the pending loot and, when droppable items are given, spins a two-slot
 * wheel through them that ends on the dropped item. Start subscribes to the loot handler and
 * starts the countdown, which rolls automatically when it runs out. Once OnRollResult arrives,
 * Update cycles a highlight over members and ShowResult flashes the winner. Two seconds later
 * LootZone is asked to remove this entry by its object name.
 */
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/Others/UILootElement")]
public class UILootElement : MonoBehaviour
{
	private enum TransitionStatus
	{
		Increase,
		Fade,
		Hide,
		Idle
	};
	
	private enum LootStatus
	{
		Roll,
		Pass
	}
	
	private enum WheelState
	{
		None,
		Spinning,
		Slowing
	}
	
	/// <summary>
	/// Indexed by LootStatus: Roll uses entry 0 and Pass uses entry 1.
	/// </summary>
	public UnityEngine.Texture2D[]		LootStatusIcon = new UnityEngine.Texture2D[2];
	public UILabel						ItemIconLabel;
	public UILabel 						RarityIconLabel;
	public UILabel 						ItemName;
	public UILabel						LootMeterOff;
	public Texture2D[]					HighlightTexture;
	public Texture2D					FlashWinner;
	public Texture2D[]					Backgrounds;
	public UILabel[]					IconLabels = new UILabel[2];
	public UILabel[]					RarityLabels = new UILabel[2];
	public UIContainer[]				IconContainer = new UIContainer[2];
	/// <summary>
	/// Window rects of both wheel slots saved in InitializeInfos; the wheel animates from them and
	/// restores them.
	/// </summary>
	private Rect[]						_startPositionContainer = new Rect[2];
	private Rect[]						_startPositionItemIcon = new Rect[2];
	private Rect[]						_startPositionRarityLabel = new Rect[2];
	/// <summary>
	/// Four status slots, with members filling the last ones: member index i uses slot i + 4 -
	/// member count, so with 2 members indexes 0 and 1 use slots 2 and 3.
	/// </summary>
	private UILabel[]					_lootStatus = new UILabel[4];
	private const int					NUMBER_OF_TURNS = 3;
	private const float					TIME_ICON_SHOWED_PER_TURN = 0.2f;
	
	[System.NonSerialized]
	public GameObject					LootZone;
	public UIContainer					LootSelectionDisplay;
	
	private UITransitionHandler			_lootMeterOffTransition;
	private float 						_startTime;
	/// <summary>
	/// Seconds the result stays on screen before the entry asks to be removed.
	/// </summary>
	private float						_lootResultDuration = 2.0f;
	private float						_resultStartTime;
	private bool 						_timerStarted;
	private bool						_resultTimerStarted;
	private int 						_pendingLootId;
	private A2m.Server.ItemDescription 	_itemDescription;
	private int 						_count;
	/// <summary>
	/// Loot id mapped to winning user id, kept from OnRollResult until ShowResult; while it is
	/// non-null Update runs the winner highlight.
	/// </summary>
	private Dictionary<int, int>		_resultWinners = null;
	/// <summary>
	/// Position of the winner in PartyMembers; it stays -1 if no member matches.
	/// </summary>
	private int							_indexWinner = -1;
	/// <summary>
	/// Member currently highlighted by the result animation; _timeRoll holds when it last moved and
	/// indexRound counts passes over the party.
	/// </summary>
	private int							_indexRoll=0;
	private float						_timeRoll=0f;
	private int							indexRound=0;
	/// <summary>
	/// Grows by one per step after the fixed rounds, and each step pushes _timeRoll forward by half
	/// of it in seconds, so gaps run 0.2, 0.7, 1.2 s and so on.
	/// </summary>
	private int							_indexReduceTime;
	
	private UIContainer					_lootChoiceContainer;
	
	private int							_indexFlash = 0;
	private float						_flashTimer;
	
	/// <summary>
	/// The winner text is kept so the flash can blank ItemName and restore it.
	/// </summary>
	private string						_winText = string.Empty;
	
	// Wheel animation variables
	private float						_startTimeOfWheel = 0;
	/// <summary>
	/// Items the wheel cycles through; InitializeInfos moves the dropped item to the end.
	/// </summary>
	private List<ItemDescription>		_itemDroppable;
	private WheelState					state;
	private int							currentIndexNumber = 0;
	/// <summary>
	/// Index of the dropped item in _itemDroppable, which InitializeInfos makes the last index.
	/// </summary>
	private int							winningIndex;
	/// <summary>
	/// Counts wraps of currentIndexNumber to 0; spinning lasts NUMBER_OF_TURNS wraps before it
	/// slows.
	/// </summary>
	private int							currentTurn = 0;

	
	private void Awake()
	{
		_lootMeterOffTransition = LootMeterOff.GetComponent<UITransitionHandler>();
	}
	
	private void Start()
	{
		// These handlers are removed in OnDisable.
		GameGlobals.LootHandler.OnRollResult += OnRollResult;
		GameGlobals.LootHandler.OnPlayerWantToRoll += OnPlayerWantToRoll;
		GameGlobals.LootHandler.OnPlayerPassRoll += OnPlayerPassRoll;
		_startTime = Time.time;
		_timerStarted = true;
		// The meter shrinks to zero width over 1 s, after any OffsetDuration set in
		// InitializeInfos.
		_lootMeterOffTransition.SetScaleXTransition(LootMeterOff.RenderWindow.WindowParams.width, 0f, 1);
		_lootStatus[0] = transform.FindChild("1_LootItemDisplay/2_PlayerLootStatus01").GetComponent<UILabel>();
		_lootStatus[1] = transform.FindChild("1_LootItemDisplay/3_PlayerLootStatus02").GetComponent<UILabel>();
		_lootStatus[2] = transform.FindChild("1_LootItemDisplay/4_PlayerLootStatus03").GetComponent<UILabel>();
		_lootStatus[3] = transform.FindChild("1_LootItemDisplay/5_PlayerLootStatus04").GetComponent<UILabel>();
		_lootChoiceContainer = transform.FindChild("2_LootSelectionDisplay").GetComponent<UIContainer>();
	}

	private void Update()
	{
		// The countdown ends after the meter transition plus the wheel's offset time; with no
		// choice made by then, the player rolls automatically.
		if (_timerStarted && Time.time > (_startTime + _lootMeterOffTransition.Duration + computeOffsetTime()))
		{
			_timerStarted = false;
			RollItem();
			
		}
		
		else if (_resultTimerStarted && Time.time > (_resultStartTime + _lootResultDuration))
		{
			_resultTimerStarted = false;
			// Once the result has shown for _lootResultDuration, LootZone removes this entry by
			// name; no receiver is required.
			LootZone.SendMessage("RemoveLootItem", gameObject.name, SendMessageOptions.DontRequireReceiver);
		}
		
		if (_resultWinners != null)
		{
			// With one member or fewer there is nothing to cycle, so the winner is highlighted and
			// shown at once.
			if (GameFlow.PartyManager.GetNbPartyMembers() <= 1)
			{
				_lootStatus[_indexWinner + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Style.normal.background = HighlightTexture[_indexWinner];
				ShowResult();
				return;
			}
			else if (indexRound < NUMBER_OF_TURNS && _timeRoll + TIME_ICON_SHOWED_PER_TURN < Time.time)
			{
				_timeRoll = Time.time;
				_lootStatus[_indexRoll + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Style.normal.background = null;
				_indexRoll++;
				if (_indexRoll >= GameFlow.PartyManager.GetNbPartyMembers())
				{
					_indexRoll = 0;
					indexRound++;
				}
				_lootStatus[_indexRoll + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Style.normal.background = HighlightTexture[_indexRoll];	
			}
			else if (indexRound >= NUMBER_OF_TURNS && _timeRoll + TIME_ICON_SHOWED_PER_TURN < Time.time)
			{	
				// Second phase: stepping goes on with growing delays until the highlight rests on
				// the winner. The first step after the fixed rounds always moves, and stepping
				// continues while the item wheel is running, so the result waits for the wheel.
				if (_indexRoll != _indexWinner || indexRound == NUMBER_OF_TURNS || state != WheelState.None)
				{
					indexRound++;
					_timeRoll = Time.time + _indexReduceTime/2f;
					_indexReduceTime++;
					_lootStatus[_indexRoll + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Style.normal.background = null;
					_indexRoll++;
					if (_indexRoll >= GameFlow.PartyManager.GetNbPartyMembers())
					{
						_indexRoll = 0;
					}
					_lootStatus[_indexRoll + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Style.normal.background = HighlightTexture[_indexRoll];
				}
				else
				{
					ShowResult();
				}
			}
		}
		
		// Every 0.09 s after ShowResult the name with its highlight alternates with blank text and
		// the flash texture. Indexes 0 to 6 give seven toggles ending on the name and highlight,
		// then _flashTimer = 0 stops it.
		if (_resultTimerStarted && _flashTimer != 0 && (_flashTimer+0.09f) < Time.time  )
		{
			if (_indexFlash % 2 == 0)
			{
				ItemName.SetText(_winText);
				_lootStatus[_indexWinner + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Style.normal.background = HighlightTexture[_indexWinner];
			}
			else
			{
				ItemName.SetText(" ");
				_lootStatus[_indexWinner + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Style.normal.background = FlashWinner;
			}
			_indexFlash ++;
			_flashTimer = Time.time;
			if (_indexFlash > 6)
			{
				_flashTimer = 0;
			}
		}
		
		
		if (state == WheelState.Spinning)
		{
			// While spinning, the wheel moves one item every 0.2 s, and each return to index 0
			// counts a turn.
			if (Time.time - _startTimeOfWheel >= TIME_ICON_SHOWED_PER_TURN)
			{
				currentIndexNumber = getNextIndex();
				initiateWheel();
				if (currentIndexNumber == 0)
					currentTurn++;
				_startTimeOfWheel = Time.time;
			}
			// Runs every frame to interpolate slot sizes between steps.
			updateIconPosition(TIME_ICON_SHOWED_PER_TURN);
			if (currentTurn >= NUMBER_OF_TURNS)
				state = WheelState.Slowing;
		}
		else if (state == WheelState.Slowing)
		{
			// This uses integer division. With winningIndex as the last index, (currentIndexNumber
			// + 1) / (winningIndex + 1) is 0 except on that last index, so steps take 0.2 s and
			// the step on the dropped item takes 0.4 s.
			if (Time.time - _startTimeOfWheel >= TIME_ICON_SHOWED_PER_TURN * (1 + (currentIndexNumber + 1) / (winningIndex + 1)))
			{
				currentIndexNumber = getNextIndex();
				// Moving off the dropped item skips the redraw, so the slots keep showing it.
				if (getPreviousIndex() != winningIndex)
					initiateWheel();
				if (currentIndexNumber == 0)
					currentTurn++;
				_startTimeOfWheel = Time.time;
			}
			updateIconPosition(TIME_ICON_SHOWED_PER_TURN * (1 + (currentIndexNumber + 1) / (winningIndex + 1)));
			// Stops once the wheel has passed the dropped item after more than NUMBER_OF_TURNS
			// turns. The current slot goes back to its start rect and the dropped item is shown.
			if (currentTurn > NUMBER_OF_TURNS && getPreviousIndex() == winningIndex)
			{
				IconContainer[1].RenderWindow.WindowParams = _startPositionContainer[1];
				IconLabels[1].RenderWindow.WindowParams = _startPositionItemIcon[1];
				RarityLabels[1].RenderWindow.WindowParams = _startPositionRarityLabel[1];
				state = WheelState.None;
				
				LootMeterOff.SetDisplay(true);
				SetLootToItemDropped();
			}
		}
	}
	
	private void updateIconPosition(float turnLenght)
	{
		// The ratio runs from 0 at a step's start to 1 at its end; at 0.25 a 64-unit icon gives
		// the outgoing icon 48 and the incoming icon 16.
		float currentLenght = Time.time - _startTimeOfWheel;
		float currentRatio = currentLenght / turnLenght;
		
		// Set position and size of the previous items
		RarityLabels[0].RenderWindow.WindowParams.height = (1-currentRatio)*_startPositionRarityLabel[0].height;
		RarityLabels[0].RenderWindow.WindowParams.width = (1-currentRatio)*_startPositionRarityLabel[0].width;
		IconLabels[0].RenderWindow.WindowParams.height = (1-currentRatio)*_startPositionItemIcon[0].height;
		IconLabels[0].RenderWindow.WindowParams.width = (1-currentRatio)*_startPositionItemIcon[0].width;
		// The outgoing container rises by up to a quarter of its height, while the incoming one
		// slides from its height down to 0.
		IconContainer[0].RenderWindow.WindowParams.y = currentRatio *(-_startPositionContainer[0].height/4);
		
		// Set position and size of the current items
		RarityLabels[1].RenderWindow.WindowParams.height = currentRatio * _startPositionRarityLabel[1].height;
		RarityLabels[1].RenderWindow.WindowParams.width = currentRatio * _startPositionRarityLabel[1].width;
		IconLabels[1].RenderWindow.WindowParams.height = currentRatio * _startPositionItemIcon[1].height;
		IconLabels[1].RenderWindow.WindowParams.width = currentRatio * _startPositionItemIcon[1].width;
		IconContainer[1].RenderWindow.WindowParams.y = (1-currentRatio)* _startPositionContainer[1].height;
	}
	
	
	private void LootAction(string action)
	{
		// Stopping the timer keeps Update from rolling automatically after the player has chosen.
		_timerStarted = false;
		_lootChoiceContainer.SetDisplay(false);
		// Contains is used instead of equality, so button names carrying the _count suffix from
		// SetLootToItemDropped still match.
		if (action.Contains("Roll"))
		{
			RollItem();
		}
		else if (action.Contains("Pass"))
		{
			PassItem();
		}
	}
	
	private void RollItem()
	{
		GameGlobals.LootHandler.SendWantToRollFor(_pendingLootId);
		
		foreach(UIPartyMember member in GameFlow.PartyManager.PartyMembers)
		{
			// Marks the local player's slot as rolling right away; MemberNumber is 1-based.
			if (member.UserId == GameGlobals.CharacterInfos.PlayerInfos.User.GetId())
			 _lootStatus[member.MemberNumber - 1 + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Content.image = LootStatusIcon[(int)LootStatus.Roll];
		}
	}
	
	private void OnRollResult(Dictionary<int, int> result)
	{
		// Results for other loot entries are ignored; the dictionary is kept so ShowResult can
		// read the winner later.
		if (result.ContainsKey(_pendingLootId))
		{
			_resultWinners = result;
			
			for(int i = 0; i < GameFlow.PartyManager.PartyMembers.Length; i++)
			{
				if (GameFlow.PartyManager.PartyMembers[i].UserId == _resultWinners[_pendingLootId])
				{
					_indexWinner = i;
				}
			}
			
			// Starts the highlight cycle from now.
			_timeRoll = Time.time;
		}
	}
	
	private void ShowResult()
	{
		if (_resultWinners != null)
		{
			foreach(UIPartyMember member in GameFlow.PartyManager.PartyMembers)
			{
				if (member.UserId == _resultWinners[_pendingLootId])
				{
					ItemName.SetText(member.Name + " Wins !");
					_winText = member.Name + " Wins !";
				}
			}
			
			_lootStatus[_indexWinner + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Style.normal.background = FlashWinner;
			_flashTimer = Time.time;
			_indexFlash = 0;
			
			_resultStartTime = Time.time;
			_resultTimerStarted = true;
			// Clearing the winners ends the highlight cycle in Update, and the result and flash
			// timers take over.
			_resultWinners = null;
		}
	}
	
	private void OnPlayerWantToRoll(int userId, int itemId)
	{
		// Shows the Roll icon for the member who rolled for this loot; events for other items are
		// ignored.
		if (itemId == _pendingLootId)
		{
			foreach(UIPartyMember member in GameFlow.PartyManager.PartyMembers)
			{
				if (member.UserId == userId)
					_lootStatus[member.MemberNumber - 1 + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Content.image = LootStatusIcon[(int)LootStatus.Roll];
			}
		}
	}
	
	private void OnPlayerPassRoll(int userId, int pendingLootId)
	{
		// Same as OnPlayerWantToRoll, but shows the Pass icon.
		if (pendingLootId == _pendingLootId)
		{
			foreach(UIPartyMember member in GameFlow.PartyManager.PartyMembers)
			{
				if (member.UserId == userId)
					_lootStatus[member.MemberNumber - 1 + (4 - GameFlow.PartyManager.GetNbPartyMembers())].Content.image = LootStatusIcon[(int)LootStatus.Pass];
			}
		}
	}
	
	private void PassItem()
	{
		GameGlobals.LootHandler.SendPassFor(_pendingLootId);
		// Passing removes the entry at once, without waiting for a result.
		LootZone.SendMessage("RemoveLootItem", gameObject.name, SendMessageOptions.DontRequireReceiver);
	}
	
	private void OnDisable()
	{
		GameGlobals.LootHandler.OnRollResult -= OnRollResult;
		GameGlobals.LootHandler.OnPlayerWantToRoll -= OnPlayerWantToRoll;
		GameGlobals.LootHandler.OnPlayerPassRoll -= OnPlayerPassRoll;
	}
	
	public void InitializeInfos(int pendingLootId, ItemDescription itemDescription, int count, List<ItemDescription> itemDroppable)
	{
		_pendingLootId = pendingLootId;
		GameFlow.Log("InitializeInfos Loot" + itemDescription.ItemName + " " + itemDescription.ItemId + " multi : "+(itemDroppable.Count>1));
		_itemDescription = itemDescription;
		_itemDroppable = itemDroppable;
		_count = count;
		
		//Set Background
		UILabel background = transform.FindChild("5_LootBackground").GetComponent<UILabel>();
		// The background is chosen by party size, so Backgrounds needs one texture per member
		// count starting at 1.
		background.Style.normal.background = Backgrounds[GameFlow.PartyManager.GetNbPartyMembers()-1];
		
		// With no droppable items there is no wheel: the dropped item is shown at once and
		// computeOffsetTime gives 0.
		if (itemDroppable.Count == 0)
		{
			state = WheelState.None;
			SetLootToItemDropped();
		}
		else
		{
			// Remove then Add moves the dropped item to the end, or appends it, so winningIndex is
			// the last index; this changes the caller's list.
			_itemDroppable.Remove(itemDescription);
			_itemDroppable.Add(itemDescription);
			winningIndex = itemDroppable.IndexOf(itemDescription);
			state = WheelState.Spinning;
			// Initialize Wheel
			_startTimeOfWheel = Time.time;
			// Delays the meter by 0.6 s per wheel item, matching the extra wait in Update's
			// countdown.
			_lootMeterOffTransition.OffsetDuration = computeOffsetTime();
			LootMeterOff.SetDisplay(false);
			for(int i =0; i<IconLabels.Length; i++)
			{
				// Rects are saved before any animation so initiateWheel and the stop in Update can
				// restore them.
				_startPositionContainer[i] = this.IconContainer[i].RenderWindow.WindowParams;
				_startPositionItemIcon[i] = this.IconLabels[i].RenderWindow.WindowParams;
				_startPositionRarityLabel[i] = this.RarityLabels[i].RenderWindow.WindowParams;
			}
			
			initiateWheel();
		}
	}
	
	private float computeOffsetTime()
	{
		// Three items give 1.8 s. This reads _itemDroppable, so InitializeInfos must run before
		// Update's countdown check.
		return _itemDroppable.Count * 0.6f;
	}
	
	private void initiateWheel()
	{
		for (int i = 0; i < IconLabels.Length; i++)
		{
			// Each step restores the start rects, then slot 0 gets the previous item and slot 1
			// the current one; at the start these are the last item, the dropped one, and index 0.
			IconLabels[i].RenderWindow.WindowParams = _startPositionItemIcon[i];
			IconContainer[i].RenderWindow.WindowParams = _startPositionContainer[i];
			RarityLabels[i].RenderWindow.WindowParams = _startPositionRarityLabel[i];
		}
		
		IconLabels[0].Style.normal.background = GameFlow.IconBankManager.GetItemIcon(_itemDroppable[getPreviousIndex()].PrefabName);
		IconLabels[1].Style.normal.background = GameFlow.IconBankManager.GetItemIcon(_itemDroppable[currentIndexNumber].PrefabName);
		// Rarity ids are 1-based, hence the -1.
		RarityLabels[0].Style.normal.background = GameFlow.HUDWindow.ItemRarityBackground[_itemDroppable[getPreviousIndex()].RarityId - 1];
		RarityLabels[1].Style.normal.background = GameFlow.HUDWindow.ItemRarityBackground[_itemDroppable[currentIndexNumber].RarityId - 1];
		ItemName.SetText(_itemDroppable[currentIndexNumber].ItemName);
	}
	
	private void SetLootToItemDropped()
	{
		// Hides the outgoing slot and fills the main labels and the inspector with the dropped
		// item.
		IconContainer[0].SetDisplay(false);
		ItemName.SetText(_itemDescription.ItemName);
		ItemIconLabel.Style.normal.background = GameFlow.IconBankManager.GetItemIcon(_itemDescription.PrefabName);
		ItemIconLabel.GetComponent<UIItemInspector>().SetItem(_itemDescription);
		RarityIconLabel.Style.normal.background = GameFlow.HUDWindow.ItemRarityBackground[_itemDescription.RarityId - 1];
		// Add index to button name to allow deleting at the right time
		UIButton[] buttons = LootSelectionDisplay.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons)
		{
			button.name = button.name+"_"+_count;
		}
	}
	
	private void QuitMenu(string lootName)
	{
		// Acts only on the entry whose object name matches. During the countdown, leaving passes
		// on the item; while the result shows, it removes the entry early.
		if (lootName == gameObject.name)
		{
			if (_timerStarted)
			{
				_timerStarted = false;
				PassItem();
			}
			else if (_resultTimerStarted)
			{
				_resultTimerStarted = false;
				LootZone.SendMessage("RemoveLootItem", gameObject.name, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	private int getNextIndex()
	{
		// Steps wrap around: with 4 items the next of 3 is 0 and the previous of 0 is 3.
		return ((currentIndexNumber == _itemDroppable.Count-1) ? 0 : currentIndexNumber + 1);
	}
	
	private int getPreviousIndex()
	{
		return ((currentIndexNumber == 0) ? _itemDroppable.Count -1 : currentIndexNumber-1);
	}
}
