/*
 * Declares three enums: the kinds of confirmation prompt, the possible answers to a status
 * request, and which button was picked. None of them sets explicit values, so each member's value
 * is its zero-based position in the list, and inserting a member shifts every later value.
 */
using UnityEngine;

namespace ConfirmationDefines {
	public enum ConfirmationTypes
	{
		AbuseReport,
        AddFriend,
        Binding,
        Block,
        ChangeAllegiance,
        DelayedLevelChange,
        DoNotDisturb,
        Downloader,
        FastTravel,
        GroupInvite,
        GuestPassUse,
        HideChatBubble,
        LeaveGroup,
        LookingForGroup,
        LostApplicationFocus,
        ZenveLin,
        OptionSettings,
        OptionNotAvailable,
        PremiumDisplay,
        Quantity,
        QuestCancel,
        RemoveFriend,
        RemovePartyMember,
        ReportBug,
        Trading,
        Trash,
        Vendor,
        VendorIndication,
        MiniQuest,
        DoNotMorph,
        QuestAvailable,
        TravelToTimedEvent,
        PetBattle,
        InventoryItemReady,
        Accept,
        Deny,
		AcceptDeny,
		/// <summary>
		/// NONE is last, so its value, 37, equals the number of prompt kinds listed before it.
		/// </summary>
		NONE		
	}
	
	public enum StatusAnswer
	{
		Accept,
        Reject,
        IsBusy,
        DoNotDisturb
    }
	
	public enum ConfirmationButton
	{
		Yes,
        No,
        Nothing
    }
	
    
}
