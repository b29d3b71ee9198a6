/*
 * Handles an NPC that offers or follows up a quest, using the quest state captured when the
 * interaction was built. After the dialog, an AVAILABLE quest opens the quest description menu,
 * and an ACCEPTED quest sends "QuestInProcessing" and goes to the contextual ending. Closing the
 * description menu makes the quest active, and Stop does the same for an AVAILABLE quest the menu
 * did not activate.
 */
using UnityEngine;
using A2m.Server;

public class QuestGiverInteraction : INPCInteraction
{
	private QuestStatus 				_quest;
	private QuestStatus.QuestState 		_questState;
	/// <summary>
	/// Keeps Stop from activating the quest a second time after the menu has already done it.
	/// </summary>
	private bool						activeQuestSent;
	
	public QuestGiverInteraction(NPCController npcController, QuestStatus quest, Conversation conversation)
	: base(npcController, conversation)
	{
		_quest = quest;
		// The state is captured once, so later changes to the quest object do not change this
		// interaction's flow.
		_questState = _quest.Status;
	}
	
	public override void OnNpcDialogClose()
	{
		// Other states do nothing here, and the base handling of "Once" dialogs is not run by this
		// override.
		switch(_questState)
		{
		case QuestStatus.QuestState.AVAILABLE:			
			_menuWanted = GameFlow.HUDWindow.QuestDescription.MenuName;
			GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_QuestDescription;
			GameFlow.HUDWindow.MenuInstantiateDone += OnMenuInstantiated_QuestDescription;

			if(!GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.QuestDescription))
				Stop();
			break;
			
		case QuestStatus.QuestState.ACCEPTED:
			_npcController.SendMessage("QuestInProcessing", null, SendMessageOptions.DontRequireReceiver);
			PlayCustomIteractionEnding();
			break;
		}
	}
	
	public void OnMenuInstantiated_QuestDescription(string menuName, object data)
	{
		if(menuName == GameFlow.HUDWindow.QuestDescription.MenuName)
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_QuestDescription;
			GameFlow.HUDWindow.QuestDescription.Menu.GetComponent<UIQuestDescription>().SetQuestDescription(_npcController.gameObject, _quest);
		}
	}
	
	public override void OnNpcInteractionMenuClose()
	{
		GameFlow.HUDWindow.PlayUISound("OnAccept");
		activeQuestSent = true;
		GameFlow.QuestManager.SetActiveQuest(_quest.Id);
		_npcController.SendMessage("QuestAccepted", _quest.Id, SendMessageOptions.DontRequireReceiver);
		PlayCustomIteractionEnding();
	}
	
	public override void Stop()
	{
		base.Stop();

		// An AVAILABLE quest still becomes active when the interaction stops without the
		// description menu being accepted.
		if(_questState == QuestStatus.QuestState.AVAILABLE
		   && !activeQuestSent)
		{
			GameFlow.QuestManager.SetActiveQuest(_quest.Id);
			_npcController.SendMessage("QuestAccepted", _quest.Id, SendMessageOptions.DontRequireReceiver);
		}
		
		GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_QuestDescription;
	}
}
