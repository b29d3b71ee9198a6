/*
 * Lets the player spread a pool of available jewel points over tribes, at five points per badge
 * level and at most forty per tribe, and shows the result for the selected tribe tab as badge
 * slots, bonus stat labels and a player title. Add and Remove clicks go through JewelUpdate, which
 * changes the shared counters; UpdateJewelStatus then redraws the slots and buttons and recomputes
 * the bonuses. Switching tabs through ChangeTribeTab swaps textures and redraws the same way. On
 * exit the per-tribe totals are sent to the character handler, and if _badgesGained is non-empty a
 * completion popup is opened and filled once its menu is instantiated. The class also supplies
 * inspector text for badge slots and the jewel buttons, and substitutes tribe tokens in tutorial
 * text.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

public partial class UIPowerJewelMenu : TutorialElement,
								IInspectable
{
	// Handle Power Jewel background images swaps
	public Texture2D[] PowerJewelTextures;	// PJ textures array (0 = unacquired, 1 = PJ type 1, 2 = PJ type 2...)

	// WFP icons
	[System.Serializable]
	public class BadgeIcons
	{
		/// <summary>
		/// Index i holds the icon for completed badge level i + 1. The inspector reads it at
		/// intName - 1, and UpdateJewelStatus reads it at slot i.
		/// </summary>
		public Texture2D[] BadgeIconList = null;	
	}
	/// <summary>
	/// Indexed by (int)TribeType, so its order must follow the enum.
	/// </summary>
	public List<BadgeIcons> CompletedBadges = null;

	/// <summary>
	/// Indexed by (int)TribeType. A null entry makes ChangeTribeTab fall back to ENERGIS.
	/// </summary>
	public UIButton[] TabButton = null;				// switch between Power Jewel tabs
	/// <summary>
	/// Indexed by (int)TribeType, like TabButton. A null entry also triggers the ENERGIS fallback.
	/// </summary>
	public Texture2D[] BackgroundList = null;		// wallpapers
	
	public Color PositiveStatsColor;

	/// <summary>
	/// Localization keys indexed by (int)_currentTribe, used for the Add button's inspector name
	/// and description.
	/// </summary>
	public string[] AddBtnINSP = null;
	/// <summary>
	/// Same indexing as AddBtnINSP, for the Remove button.
	/// </summary>
	public string[] RemoveBtnINSP = null;
	
	// private members
	private bool _init = false;
	/// <summary>
	/// Refreshed on every UpdateJewelStatus call and used to enable the buttons and their tooltips.
	/// </summary>
	private bool _isCurrentTribeUnlocked = false;
	private UIButton _addJewelButton = null;
	private UIButton _removeJewelButton = null;
	private UILabel _availableJewelCountLabel = null;
	private UILabel _backgroundLabel = null;

	private UILabel _playerTitleLabel = null;		// "Vahu"
	private UILabel _playerTitleTextLabel = null;	// "Current PJ player title for _tribe..."
	
	private UILabel _bookTribeTitle = null;			// "-[ TRIBE PLANET JEWEL UNITE ]-"
	private UILabel _highestBadgeTitle = null;		// "Celestrian Badge Level 3"
	
	// bonus stats
	private UILabel _damageIconLabel = null;
	private UILabel _damageTextLabel = null;
	private UILabel _damageValueLabel = null;
	private UILabel _resistanceIconLabel = null;
	private UILabel _resistanceTextLabel = null;
	private UILabel _resistanceValueLabel = null;
	
	// badge levels
	private UILabel[] _badgeLabels = null;
	/// <summary>
	/// The pool of unassigned points. Add takes one from it and Remove gives one back.
	/// </summary>
	private int _currentAvailableJewelCount = 0;
	private TribeType _currentTribe = TribeType.PC;

	/// <summary>
	/// Holds the hover texture taken from the active tab, so it can be restored when another tab is
	/// chosen.
	/// </summary>
	private Texture2D _currentTabHoverTexture = null;
	private Dictionary<TribeType, int> _jewelInitialySetForTribe = new Dictionary<TribeType, int>();
	/// <summary>
	/// Points assigned per tribe. Every tribe shown must already have a key, because the indexer
	/// throws on a missing key. Its keys also decide which tribes ExitButtonClicked sends.
	/// </summary>
	private Dictionary<TribeType, int> _jewelCurrentlySetForTribe = new Dictionary<TribeType, int>();

	/// <summary>
	/// Read by every tribe-name format call. A missing tribe key throws.
	/// </summary>
	private Dictionary<TribeType, string> _localizedTribeName = new Dictionary<TribeType, string>();

	/// <summary>
	/// Each of these strings is passed to string.Format or used as display text.
	/// </summary>
	private string _currentTribeBookTitle = "PJ_CurrentTribeBookTitle";
	private string _confirmApplyBadgeChange = "PJ_ConfirmApplyBadgeChange";
	private string _currentHighestBadgeLevel = "PJ_CurrentHighestBadgeLevel";
	private string _currentHighestBadgeLevelInsp = "PJ_CurrentHighestBadgeLevelInsp";
	private string _noBadgeCompletedText = "PJ_NoBadgeCompletedText";
	private string _playerTitleText = "PJ_PlayerTitleText";
	private string _tribeMemberAreKnow = "PJ_TribeMemberAreKnow";
	private string _changeTribeAvailableInsp = "PJ_ChangeTribeAvailableInsp";
	private string _changeTribeNotAvailableInsp = "PJ_ChangeTribeNotAvailableInsp";
	
	/// <summary>
	/// Built and sorted in ExitButtonClicked, then handed to the popup in
	/// OpenMenuBadgeCompletedPopup once that menu exists.
	/// </summary>
	private List<BadgeCompletedPopup.BadgeCompletedPopupData> _badgeCompletedPopupDataList = null;
	
	private Dictionary<TribeType, int> _badgesLost = null;
	/// <summary>
	/// Only the gained map is read here: a non-empty map triggers the completion popup on exit.
	/// </summary>
	private Dictionary<TribeType, int> _badgesGained = null;
	
	
	// Inspector information
	void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
		if(inspectorInfos.InspectedObject != null)
		{
			int intName = -1;
			// Badge slots are recognized by a name that parses as their level number. For example,
			// the slot named "3" shows icon BadgeIconList[2] and the level 3 stat values.
			if(int.TryParse(inspectorInfos.InspectedObject.name, out intName))
			{
				inspectorInfos.InspectedName = string.Format(_currentHighestBadgeLevelInsp, _localizedTribeName[_currentTribe], intName);

				BadgeRewardsXML.BadgeRewardInfo badgeRewardInfo = GameFlow.BadgeRewardsXML.GetBadgeRewardInfo(_currentTribe, intName);

				// The name must lie between 1 and the icon count, otherwise the index throws.
				inspectorInfos.InspectedIcon = CompletedBadges[(int)_currentTribe].BadgeIconList[intName - 1];
				if(badgeRewardInfo != null)
				{
					inspectorInfos.Description = string.Format(_tribeMemberAreKnow + TextProcessor.NEW_LINE_SEPERATOR + "<F2>{0}", TextProcessor.NEW_LINE_SEPERATOR + TextProcessor.NEW_LINE_SEPERATOR + badgeRewardInfo.TitleName); 
					inspectorInfos.Description += TextProcessor.LINE_SEPERATOR;
					
					Elemental tribeElement = StatusEffects.GetTribeAssociatedElement(_currentTribe);
					ItemEffectType tribeEffectType = GameFlow.StatusEffects.GetEffect(tribeElement, ItemEffectCategory.DAMAGE);
					// The effect icon index is shifted down by one to address EffectIconList. The
					// draw id is shifted up by one and zero-padded to two digits for the icon tag,
					// so a returned 4 is written as "05".
					int iconIndex = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(tribeEffectType) - 1;
					int drawID = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.EffectIconList[iconIndex]) + 1;
					inspectorInfos.Description += string.Format("<icon index = {0} size = 040X040><color = 88ff88><F2>+{1} </color><F1><t:.2>{2}", drawID.ToString().PadLeft(2, '0'), GameFlow.StatisticData.GetValue((ItemEffectType)tribeEffectType, WorldStatisticsGroup.WorldBadgeEffects, intName).ToString(), GameFlow.StatusEffects.GetEffectLocalizedName(tribeEffectType)) + TextProcessor.NEW_LINE_SEPERATOR;
					
					// The resistance line repeats the damage line's steps but adds no trailing
					// line break.
					ItemEffectType tribeEffectTypeResistance = GameFlow.StatusEffects.GetEffect(tribeElement, ItemEffectCategory.RESISTANCE);
					iconIndex = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(tribeEffectTypeResistance) - 1;
					drawID = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.EffectIconList[iconIndex]) + 1;
					inspectorInfos.Description += string.Format("<icon index = {0} size = 040X040><color = 88ff88><F2>+{1} </color><F1><t:.2>{2}", drawID.ToString().PadLeft(2, '0'), GameFlow.StatisticData.GetValue((ItemEffectType)tribeEffectTypeResistance, WorldStatisticsGroup.WorldBadgeEffects, intName).ToString(), GameFlow.StatusEffects.GetEffectLocalizedName(tribeEffectTypeResistance));
				}
			}
			else
			if(inspectorInfos.InspectedObject.name == "AddJewel")
			{
				GameGlobals.LocalizationHandler.GetUIText(AddBtnINSP[(int)_currentTribe], out inspectorInfos.InspectedName, out inspectorInfos.Description);
			}
			else
			if(inspectorInfos.InspectedObject.name == "RemoveJewel")
			{
				GameGlobals.LocalizationHandler.GetUIText(RemoveBtnINSP[(int)_currentTribe], out inspectorInfos.InspectedName, out inspectorInfos.Description);
			}
			else
			{
				// Objects that are neither badge slots nor the jewel buttons get an empty name.
				inspectorInfos.InspectedName = string.Empty;
			}
		}
		else
		{
			inspectorInfos.InspectedName = string.Empty;
		}
	}
	
	void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}
	
	void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}

	// Event Dispatch

	public void OnAssignBadgePoints(CharacterData characterData, bool auto)
	{
		// Both arguments are ignored; the handler simply re-runs Start.
		Start();
	}

	#region implement TutorialElement abstract function

	public override string ProcessText(string text)
	{
		string TRIBE_NAME_SINGULAR;
		string TRIBE_NAME_PLURAL;
		string TRIBE_NAME_ELEMENT;
		
		// Each key is the tribe enum's name plus a fixed suffix, and the looked-up text replaces
		// the matching token below.
		GameGlobals.LocalizationHandler.GetUIText(_currentTribe.ToString() + "_TRIBE_NAME_SINGULAR", out TRIBE_NAME_SINGULAR);
		GameGlobals.LocalizationHandler.GetUIText(_currentTribe.ToString() + "_TRIBE_NAME_PLURAL", out TRIBE_NAME_PLURAL);
		GameGlobals.LocalizationHandler.GetUIText(_currentTribe.ToString() + "_TRIBE_ELEMENT", out TRIBE_NAME_ELEMENT);

		string result = text.Replace("<TOKEN_TRIBE_NAME_SINGULAR>", TRIBE_NAME_SINGULAR);
		result = result.Replace("<TOKEN_TRIBE_NAME_PLURAL>", TRIBE_NAME_PLURAL);
		result = result.Replace("<TOKEN_TRIBE_ELEMENT>", TRIBE_NAME_ELEMENT);
		
		return result;
	}

	#endregion

	#region MonoBehaviour

	private void OnDisable()
	{
		// Detaches the handler so that a disabled menu stops reacting to badge assignment events.
		GameGlobals.CharacterHandler.OnAssignBadgePoints -= OnAssignBadgePoints;
	}
	#endregion

	private void JewelUpdate(string updateStatus)
	{
		/*
			A deux niveaux :
			- Nombre de points disponibles
			- Nombre de points attribues sur chaque tribu
		*/

		if(updateStatus == "Add")
		{
			// There is no bounds check here. The counters stay in range only because
			// UpdateJewelStatus disables Add when the pool is empty or the tribe is at 40, and
			// disables Remove at 0.
			_currentAvailableJewelCount--;
			_jewelCurrentlySetForTribe[_currentTribe]++;
			// The tutorial step is checked only when adding, before the display refresh.
			CheckTutorialStepCompletion();

			UpdateJewelStatus();
		}
		else
		if(updateStatus == "Remove")
		{
			_currentAvailableJewelCount++;
			_jewelCurrentlySetForTribe[_currentTribe]--;
			UpdateJewelStatus();
		}
	}
	
	// change jewel image background to illustrate number of badge point placed for current tribe
	// change increment or decrement available badge point counter
	// change background color of available, power jewel to close and add jewel tooltips
	private void UpdateJewelStatus()
	{
		// For 12 points, the badge level is 2 and the remainder is 2: slots 0 and 1 show completed
		// icons, slot 2 shows PowerJewelTextures[2], and later slots show the empty texture.
		int currentHighestBadge = _jewelCurrentlySetForTribe[_currentTribe] / 5;
		int extraPowerJewel = _jewelCurrentlySetForTribe[_currentTribe] % 5;
		// The partial slot is skipped once the badge level reaches the slot count.
		if(currentHighestBadge < _badgeLabels.Length)
			_badgeLabels[currentHighestBadge].ChangeNormalBackground(PowerJewelTextures[extraPowerJewel]);
		
		for(int i = currentHighestBadge - 1; i >= 0; i--)
		{
			_badgeLabels[i].ChangeNormalBackground(CompletedBadges[(int)_currentTribe].BadgeIconList[i]);
		}
		
		for(int i = currentHighestBadge + 1; i < _badgeLabels.Length; i++)
		{
			_badgeLabels[i].ChangeNormalBackground(PowerJewelTextures[0]);
		}

		_availableJewelCountLabel.SetText(_currentAvailableJewelCount.ToString());

		// Update status buttons
		_isCurrentTribeUnlocked = IsTribeUnlocked(_currentTribe);
		
		// Adding needs an unlocked tribe, a non-empty pool and fewer than 40 points on this tribe.
		bool enableAddButton = _isCurrentTribeUnlocked && _currentAvailableJewelCount > 0 && _jewelCurrentlySetForTribe[_currentTribe] < 40;
		_addJewelButton.SetEnableUI(enableAddButton);
		_addJewelButton.SetColor(enableAddButton ? Color.white : Color.gray);
		
		// Display tooltips on utility buttons only if they are locked
		_addJewelButton.gameObject.GetComponent<UIInspector>().enabled = !_isCurrentTribeUnlocked;
		
		bool enableRemoveButton = _isCurrentTribeUnlocked && _jewelCurrentlySetForTribe[_currentTribe] > 0;
		_removeJewelButton.SetEnableUI(enableRemoveButton);
		_removeJewelButton.SetColor(enableRemoveButton ? Color.white : Color.gray);
		// Display tooltips on utility buttons only if they are locked
		_removeJewelButton.gameObject.GetComponent<UIInspector>().enabled = !_isCurrentTribeUnlocked;

		// Bonuses and change tracking run last, after the counters and buttons reflect the new
		// totals.
		ComputeJewelBonuses();
		CalculateChanges();
	}
	
	private bool IsTribeUnlocked(A2m.Server.TribeType tribeType)
	{
		bool isTribeUnlocked = true;
		return isTribeUnlocked;
	}
	
	// set helmet icon and text
	// set shield icon and text
	// set player title text and description
	private void ComputeJewelBonuses()
	{
		// Uses the same division by five as UpdateJewelStatus, so the title and the slots always
		// agree.
		int highestCompletedBadge = _jewelCurrentlySetForTribe[_currentTribe] / 5;
		string badgeText = highestCompletedBadge > 0 ? string.Format(_currentHighestBadgeLevel, _localizedTribeName[_currentTribe], highestCompletedBadge) : _noBadgeCompletedText;
		_highestBadgeTitle.SetText(badgeText);

		BadgeRewardsXML.BadgeRewardInfo badgeReward = GameFlow.BadgeRewardsXML.GetBadgeRewardInfo(_currentTribe, highestCompletedBadge);
		
		// A null reward clears both title labels.
		_playerTitleTextLabel.SetText(badgeReward != null ? string.Format(_playerTitleText, _localizedTribeName[_currentTribe]) : string.Empty);
		_playerTitleLabel.SetText(badgeReward != null ? badgeReward.TitleName : string.Empty);
		
		Elemental tribeElement = StatusEffects.GetTribeAssociatedElement(_currentTribe);
		ItemEffectType damageEffectType = GameFlow.StatusEffects.GetEffect(tribeElement, ItemEffectCategory.DAMAGE);
		SetEffectDisplay(damageEffectType, highestCompletedBadge, _damageIconLabel, _damageTextLabel, _damageValueLabel);
		
		ItemEffectType resistanceEffectType = GameFlow.StatusEffects.GetEffect(tribeElement, ItemEffectCategory.RESISTANCE);
		SetEffectDisplay(resistanceEffectType, highestCompletedBadge, _resistanceIconLabel, _resistanceTextLabel, _resistanceValueLabel);
	}
	
	private void SetEffectDisplay(ItemEffectType tribeEffectType, int highestCompletedBadge, UILabel iconLabel, UILabel textLabel, UILabel valueLabel)
	{
		// Applies the same minus-one shift as the inspector to index EffectIconList.
		int iconIndex = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(tribeEffectType) - 1;
		
		iconLabel.ChangeNormalBackground((Texture2D) GameFlow.HUDWindow.EffectIconList[iconIndex]);
		textLabel.SetText(GameFlow.StatusEffects.GetEffectLocalizedName(tribeEffectType));
		
		float currentBonusValue = GameFlow.StatisticData.GetValue((ItemEffectType)tribeEffectType, WorldStatisticsGroup.WorldBadgeEffects, highestCompletedBadge);
	
		// Positive values get PositiveStatsColor and a plus sign. Zero or negative values stay
		// white and unsigned. For example, 2.6 is shown as "+3".
		valueLabel.SetColor(currentBonusValue > 0 ? PositiveStatsColor : Color.white);
		valueLabel.SetText((currentBonusValue > 0 ? "+" : string.Empty) + Mathf.RoundToInt(currentBonusValue).ToString());
	}
	
	// respond to clicks on PJ tab buttons
	private void ChangeTribeTab(string tabIndexClicked)
	{
		int tabIndex = 0;
		// The tab button passes its index as text. Non-numeric text is ignored, and clicking the
		// tab already shown does nothing.
		if(int.TryParse(tabIndexClicked, out tabIndex))
		{
			if(_currentTribe != (TribeType)tabIndex)
			{
				ChangeTribeTab((TribeType)tabIndex);
			}
		}
	}
	
	// switch graphicbackground to another tribe (graphically)
	public void ChangeTribeTab(TribeType tribeType)
	{
		if(TabButton[(int)tribeType] == null || BackgroundList[(int)tribeType] == null)
		{
			tribeType = TribeType.ENERGIS;
		}
		
		// Restores the previous tab's hover texture before storing the new tab's one. The null
		// check skips the restore on the first switch.
		if(_currentTabHoverTexture != null)
		{
			TabButton[(int)_currentTribe].HoverFX = _currentTabHoverTexture;
		}
		_currentTabHoverTexture = TabButton[(int)tribeType].HoverFX;
		TabButton[(int)tribeType].HoverFX = null;
		TabButton[(int)tribeType].ChangeNormalBackground((Texture2D)null);
		
		// This must run before _currentTribe changes: the old tab regains its inspector and the
		// newly active tab loses it.
		TabButton[(int)_currentTribe].gameObject.GetComponent<UIInspector>().enabled = true;
		_currentTribe = tribeType;
		TabButton[(int)_currentTribe].gameObject.GetComponent<UIInspector>().enabled = false;
		// Refreshes the inspector because PreProcessInspectorContent depends on _currentTribe.
		GameFlow.HUDWindow.Inspector.UpdateInspectedInformation();
		
		_bookTribeTitle.SetText(string.Format(_currentTribeBookTitle, _localizedTribeName[_currentTribe]));
		_backgroundLabel.ChangeNormalBackground(BackgroundList[(int)_currentTribe]);
		
		UpdateJewelStatus();
	}
	
	// apply all badge modifications on next heartbeats
	// close menu
	private void ExitButtonClicked ()
	{
		// Sends every tribe's current total, not only the changed ones.
		Dictionary<TribeType, TribeData> badgeAssignments = new Dictionary<TribeType, TribeData>();
		foreach(TribeType tribetype in _jewelCurrentlySetForTribe.Keys)
		{
			badgeAssignments.Add(tribetype, new TribeData(tribetype, _jewelCurrentlySetForTribe[tribetype]));
		}
		GameGlobals.CharacterHandler.SendAssignBadges(badgeAssignments);

		if(_badgesGained.Count > 0)
		{
			// Removing before adding keeps the handler subscribed once, even if the exit runs
			// again.
			GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuBadgeCompletedPopup;
			GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuBadgeCompletedPopup;

		
			_badgeCompletedPopupDataList = new List<BadgeCompletedPopup.BadgeCompletedPopupData>();
			foreach(TribeType tribetype in _badgesGained.Keys)
			{
				_badgeCompletedPopupDataList.Add(new BadgeCompletedPopup.BadgeCompletedPopupData(tribetype, _badgesGained[tribetype]));
			}

			// Sorts highest badge level first.
			BadgeCompletedSorter bcSorter = new BadgeCompletedSorter();
			_badgeCompletedPopupDataList.Sort(bcSorter);
	
			for(int i = 0; i < _badgeCompletedPopupDataList.Count; i++)
			{
				// Moves the player's allegiance tribe to the front while the others keep their
				// sorted order. Only the first match is moved.
				if(_badgeCompletedPopupDataList[i].TribeType == GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance)
				{
					BadgeCompletedPopup.BadgeCompletedPopupData tmp = new BadgeCompletedPopup.BadgeCompletedPopupData(_badgeCompletedPopupDataList[i].TribeType,
			                                                                                                   _badgeCompletedPopupDataList[i].BadgeLevel);
					_badgeCompletedPopupDataList.RemoveAt(i);
					_badgeCompletedPopupDataList.Insert(0, tmp);
					break;
				}
			}

			// The popup's data is delivered later, when MenuInstantiateDone reports this menu.
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.BadgeCompletedPopup);
		}

		// The menu closes whether or not a popup was opened.
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.PowerJewelMenu);
	}
	
	public void OpenMenuBadgeCompletedPopup(string menuOpened, object data)
	{
		// Other menus are ignored, and the handler stays subscribed until the popup itself is
		// reported.
		if(menuOpened == GameFlow.HUDWindow.BadgeCompletedPopup.MenuName)
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuBadgeCompletedPopup;
			GameFlow.HUDWindow.BadgeCompletedPopup.Menu.GetComponent<BadgeCompletedPopup>().SetPopupData(_badgeCompletedPopupDataList);

		}
		
	}
	
	private void CheckTutorialStepCompletion()
	{
		int maxJewels = 40;
		// Fires "JewelSpent" once the pool is empty or the current tribe has reached the 40-point
		// cap.
		if(_currentAvailableJewelCount == 0 || _jewelCurrentlySetForTribe[_currentTribe] >= maxJewels)
		{
			TutorialContextChange("JewelSpent");
		}
	}
}

public class BadgeCompletedSorter : System.Collections.Generic.IComparer<BadgeCompletedPopup.BadgeCompletedPopupData>
{
	public int Compare(BadgeCompletedPopup.BadgeCompletedPopupData a, BadgeCompletedPopup.BadgeCompletedPopupData b)
	{
		// Arguments are swapped to sort descending; levels 2, 5, 3 become 5, 3, 2.
		return b.BadgeLevel.CompareTo(a.BadgeLevel);
	}
	
}
