using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

public partial class UIPowerJewelMenu
{
	// Number of badges per tribe (5 jewels each, 40 jewels at most); their labels are named by
	// level, which the inspector reads back.
	private const int BADGE_COUNT = 8;

	/// <summary>
	/// Finds the widgets and localizes the texts once, then (on every call, as badge points come
	/// in) takes the jewel counts from the character and shows a tribe: the player's own on the
	/// first call, the one shown afterwards.
	/// </summary>
	private void Start()
	{
		bool firstStart = !_init;
		if(!_init)
		{
			_addJewelButton = transform.FindChild("AddJewel").GetComponent<UIButton>();
			_removeJewelButton = transform.FindChild("RemoveJewel").GetComponent<UIButton>();
			_availableJewelCountLabel = transform.FindChild("AvailableJewelCount").GetComponent<UILabel>();
			_backgroundLabel = transform.FindChild("Background").GetComponent<UILabel>();
			_playerTitleLabel = transform.FindChild("PlayerTitle").GetComponent<UILabel>();
			_playerTitleTextLabel = transform.FindChild("PlayerTitleText").GetComponent<UILabel>();
			_bookTribeTitle = transform.FindChild("BookTribeTitle").GetComponent<UILabel>();
			_highestBadgeTitle = transform.FindChild("HighestBadgeTitle").GetComponent<UILabel>();
			_damageIconLabel = transform.FindChild("DamageIcon").GetComponent<UILabel>();
			_damageTextLabel = transform.FindChild("DamageText").GetComponent<UILabel>();
			_damageValueLabel = transform.FindChild("DamageValue").GetComponent<UILabel>();
			_resistanceIconLabel = transform.FindChild("ResistanceIcon").GetComponent<UILabel>();
			_resistanceTextLabel = transform.FindChild("ResistanceText").GetComponent<UILabel>();
			_resistanceValueLabel = transform.FindChild("ResistanceValue").GetComponent<UILabel>();

			Transform badges = transform.FindChild("Badges");
			_badgeLabels = new UILabel[BADGE_COUNT];
			for(int i = 0; i < BADGE_COUNT; i++)
			{
				_badgeLabels[i] = badges.FindChild((i + 1).ToString()).GetComponent<UILabel>();
			}

			GameGlobals.LocalizationHandler.GetUIText(_currentTribeBookTitle, out _currentTribeBookTitle);
			GameGlobals.LocalizationHandler.GetUIText(_confirmApplyBadgeChange, out _confirmApplyBadgeChange);
			GameGlobals.LocalizationHandler.GetUIText(_currentHighestBadgeLevel, out _currentHighestBadgeLevel);
			GameGlobals.LocalizationHandler.GetUIText(_currentHighestBadgeLevelInsp, out _currentHighestBadgeLevelInsp);
			GameGlobals.LocalizationHandler.GetUIText(_noBadgeCompletedText, out _noBadgeCompletedText);
			GameGlobals.LocalizationHandler.GetUIText(_playerTitleText, out _playerTitleText);
			GameGlobals.LocalizationHandler.GetUIText(_tribeMemberAreKnow, out _tribeMemberAreKnow);
			GameGlobals.LocalizationHandler.GetUIText(_changeTribeAvailableInsp, out _changeTribeAvailableInsp);
			GameGlobals.LocalizationHandler.GetUIText(_changeTribeNotAvailableInsp, out _changeTribeNotAvailableInsp);

			for(int i = 0; i < TabButton.Length; i++)
			{
				if(TabButton[i] != null)
				{
					string tribeName;
					GameGlobals.LocalizationHandler.GetUIText((TribeType)i + "_TRIBE_NAME_SINGULAR", out tribeName);
					_localizedTribeName[(TribeType)i] = tribeName;
				}
			}
			_init = true;
		}

		// OnDisable unsubscribes; removing first keeps a single subscription across rebuilds.
		GameGlobals.CharacterHandler.OnAssignBadgePoints -= OnAssignBadgePoints;
		GameGlobals.CharacterHandler.OnAssignBadgePoints += OnAssignBadgePoints;

		// Every tribe with a tab gets its current count, 0 when it has no progression yet.
		CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
		Dictionary<TribeType, TribeData> progression = character.getTribeProgression();
		_currentAvailableJewelCount = character.AvailableBadgePoints();
		_jewelInitialySetForTribe.Clear();
		_jewelCurrentlySetForTribe.Clear();
		for(int i = 0; i < TabButton.Length; i++)
		{
			if(TabButton[i] != null)
			{
				TribeData tribeData;
				int jewels = progression.TryGetValue((TribeType)i, out tribeData) ? tribeData.BadgePoints : 0;
				_jewelInitialySetForTribe[(TribeType)i] = jewels;
				_jewelCurrentlySetForTribe[(TribeType)i] = jewels;
			}
		}

		TribeType tribe = _currentTribe;
		if(firstStart)
		{
			// The player's own tribe, or ENERGIS as in ChangeTribeTab when it has no tab. The shown
			// tribe starts there too, so ChangeTribeTab finds a tab to hand back.
			tribe = character.Allegiance;
			if((int)tribe >= TabButton.Length || TabButton[(int)tribe] == null)
				tribe = TribeType.ENERGIS;
			_currentTribe = tribe;
		}
		ChangeTribeTab(tribe);
	}

	/// <summary>
	/// Compares each tribe's completed badges with those it had when the menu was filled. Both
	/// maps hold, for each tribe that changed, the badge level it now ends at.
	/// </summary>
	private void CalculateChanges()
	{
		_badgesGained = new Dictionary<TribeType, int>();
		_badgesLost = new Dictionary<TribeType, int>();
		foreach(TribeType tribeType in _jewelCurrentlySetForTribe.Keys)
		{
			int initialBadge = _jewelInitialySetForTribe[tribeType] / 5;
			int currentBadge = _jewelCurrentlySetForTribe[tribeType] / 5;
			if(currentBadge > initialBadge)
				_badgesGained[tribeType] = currentBadge;
			else if(currentBadge < initialBadge)
				_badgesLost[tribeType] = currentBadge;
		}
	}
}
