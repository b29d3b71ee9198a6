/*
 * Announces an available quest with a toast and, when the player accepts, opens the quest
 * description menu filled in with that quest. The id is stored when the quest is announced and
 * read later by the menu-instantiated callback, so the latest announcement wins if several arrive
 * before an accept.
 */
using UnityEngine;
using System;

public class QuestToaster {


    #region member variables

    /// <summary>
    /// Stays -1 until the first OnActivityQuestAvailable call.
    /// </summary>
    private int _questId = -1;

    #endregion


    #region member functions

    public QuestToaster() {
    }

    public void OnActivityQuestAvailable(string questName, int questId) {
        _questId = questId;
        ToasterValueObject toasterValueObject = new ToasterValueObject();
        toasterValueObject.Title = questName + " is available for you";
        toasterValueObject.ConfirmationType = ConfirmationDefines.ConfirmationTypes.QuestAvailable;
        toasterValueObject.ToasterPosition = ToasterValueObject.ToasterPositionTypes.SOCIAL_ICON;
        toasterValueObject.TtlSeconds = 10f;
        GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterValueObject);
    }

    public void HandleAcceptDenyGroupRequest(ToasterValueObject toasterValueObject) {
        if (toasterValueObject.Action == ToasterValueObject.ToasterAction.ACCEPT) {
            // Removing before adding keeps at most one subscription of this handler, even if
            // accept is handled twice. Subscribing before OpenMenu means an instantiation event
            // raised during that call is still caught.
            GameFlow.HUDWindow.MenuInstantiateDone -= new HUDWindow.MenuInstantiateEventHandler(OnMenuInstantiated_QuestDescription);
            GameFlow.HUDWindow.MenuInstantiateDone += new HUDWindow.MenuInstantiateEventHandler(OnMenuInstantiated_QuestDescription);
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.QuestDescription);
        }
    }

    private void OnMenuInstantiated_QuestDescription(string menuName, System.Object data) {
        if (menuName == GameFlow.HUDWindow.QuestDescription.MenuName) {
            // Unsubscribes itself so that later openings of the menu do not run this setup again.
            GameFlow.HUDWindow.MenuInstantiateDone -= new HUDWindow.MenuInstantiateEventHandler(OnMenuInstantiated_QuestDescription);
            GameFlow.HUDWindow.QuestDescription.Menu.GetComponent<UIQuestDescription>().SetQuestDescription(GameFlow.HUDWindow.gameObject, _questId, true);
        }
    }

    #endregion
}
