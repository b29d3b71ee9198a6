using System;
using UnityEngine;
using A2m.Server;

public partial class UIQuestPending
{
	/// <summary>
	/// Receives the name of the menu being opened; other names are ignored. The widgets are found
	/// once, then each opening takes the tracked quest and shows the tab of its tribe.
	/// </summary>
	public void OpenMenu(string menuName)
	{
		if(menuName != GameFlow.HUDWindow.QuestPending.MenuName)
			return;

		if(!_initialized)
		{
			_uiContainer = GetComponent<UIContainer>();
			_questScrollView = QuestScrollView.GetComponent<UIScrollViewContainer>();
			_uiQuestLineMap = GetComponentInChildren<UIQuestLineMap>();
			_scrollUpButton = transform.FindChild("ScrollUp").GetComponent<UIButton>();
			_scrollDownButton = transform.FindChild("ScrollDown").GetComponent<UIButton>();
			_tribeName = transform.FindChild("TribeName").GetComponent<UILabel>();
			_background = transform.FindChild("Background").GetComponent<UILabel>();
			_legendImage = transform.FindChild("LegendImage").GetComponent<UILabel>();
			_monkeyLabel = transform.FindChild("MonkeyLabel").GetComponent<UILabel>();
			_monkeyBackground = transform.FindChild("MonkeyBackground").GetComponent<UILabel>();
			// The legend shows only while its button is hovered (SetLegendImageDisplay).
			_legendImage.SetDisplay(false);

			// Tabs are named after their tribe, as SetTribe and SetTabState match them.
			foreach(UIButton tabButton in TabButton)
			{
				if(Enum.IsDefined(typeof(TribeType), tabButton.name))
				{
					TribeType tribe = (TribeType)Enum.Parse(typeof(TribeType), tabButton.name);
					_tribeTabs[tribe] = tabButton;
					string tribeName;
					GameGlobals.LocalizationHandler.GetUIText(tribe + "_TRIBE_NAME_SINGULAR", out tribeName);
					_tribeNames[tribe] = tribeName;
				}
			}
			_initialized = true;
		}

		_uiQuestLineMap.Init();
		_setActiveQuestOnClose = false;
		_overrideQuestList.Clear();
		_currentActiveQuestID = GameFlow.QuestManager.ActiveQuestID;
		SetTabState();
		SetTribe(GetCurrentTribe().ToString());
		// SetTribe queues a redraw only on a tribe change; the list is redrawn on every opening.
		_redrawQuest = true;
	}
}
