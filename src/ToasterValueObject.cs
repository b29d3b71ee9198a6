/*
 * Carries everything a toaster needs: text, icon, button labels, confirmation type, target
 * position, lifetime, progress counts and callbacks. The defaults produce a six-second toaster
 * pointing at the social icon, with no buttons and Action set to IGNORE. The helper methods derive
 * the display choices from these fields.
 */
using UnityEngine;
using System;

public class ToasterValueObject
{
	#region Delegates
	public delegate void OnActionDelegate(ToasterValueObject vo);
	public delegate bool CanDisplayToasterDelegate(ToasterValueObject vo);
	#endregion
	#region Constants
	public const string DEFAULT_BUTTON_TEXT_ACCEPT = "ACCEPT";
	public const string DEFAULT_BUTTON_TEXT_DENY = "NOT NOW";
	#endregion
	#region Enums
	public enum ToasterProgressStatus
	{
		STARTED,
		NOT_STARTED, 
		COMPLETED
	}
	
	public enum ToasterAction //0 = dismiss, 1 = accept, 2 = deny, 3 = ignore.
	{
		DISMISS = 0,
		ACCEPT = 1,
		DENY = 2,
		IGNORE = 3
	}
	
	public enum ToasterPositionTypes //Determines where the toaster "points" at.
	{
		BADGE_ICON,
		INVENTORY_ICON,
		ACHIEVEMENT_ICON,
		FRIENDS_BOOK,
		PET_MASTERS_ICON,
		SOCIAL_ICON,
		NOTIFICATION_MAIL_ICON,
		LEADERBOARD_ICON,
        GAMES_ICON
	}
	#endregion
	#region Class Variables
	/// <summary>
	/// The button labels default to "ACCEPT" and "NOT NOW" unless a caller replaces them.
	/// </summary>
	public string ButtonTextAccept = DEFAULT_BUTTON_TEXT_ACCEPT;
	public string ButtonTextDeny = DEFAULT_BUTTON_TEXT_DENY;
    public CanDisplayToasterDelegate CanDisplay;
	public ConfirmationDefines.ConfirmationTypes ConfirmationType = ConfirmationDefines.ConfirmationTypes.NONE;
	public String IconName = string.Empty;
	public object PassThruData;
	/// <summary>
	/// The action stays IGNORE until a response sets it; the friend and group handlers compare it
	/// against ACCEPT and DENY.
	/// </summary>
	public ToasterAction Action = ToasterAction.IGNORE;
    public OnActionDelegate OnAction;
	public String Title;
	public TextAnchor TextAlignment = TextAnchor.MiddleLeft;
	public int TotalForCompletion;
	public int TotalProgress;
	/// <summary>
	/// The friend and group invitation toasters raise this to 10 seconds.
	/// </summary>
	public float TtlSeconds = 6f; //time to live
	public ToasterPositionTypes ToasterPosition = ToasterPositionTypes.SOCIAL_ICON;
    public bool allowToasterInPetArena = false;
	#endregion
	#region Constructors
	public ToasterValueObject()
	{
	}

    /// <summary>
    /// Evaluate the celebration progress
    /// </summary>
    public ToasterProgressStatus GetProgressStatus()
    {
        ToasterProgressStatus status = ToasterProgressStatus.STARTED;

        // The zero check runs first, so 0 of 0 is NOT_STARTED. For example, 3 of 5 is STARTED, and
        // 5 or 6 of 5 is COMPLETED.
        if (this.TotalProgress == 0)
        {
			status = ToasterProgressStatus.NOT_STARTED;
        }
        else if (this.TotalProgress >= this.TotalForCompletion)
        {
			status = ToasterProgressStatus.COMPLETED;
        }

        return status;
    }

    /// <summary>
    /// Evaluate if this toaster object has action buttons
    /// </summary>
    public bool HasActionButtons()
    {
        // The friend and group invitations set a confirmation type, which is what gives them
        // buttons.
        return this.ConfirmationType != ConfirmationDefines.ConfirmationTypes.NONE;
    }

    /// <summary>
    /// Evaluate if this toaster object has icon to show
    /// </summary>
    public bool HasIcon()
    {
        // A null or empty name means no icon is shown.
        return string.IsNullOrEmpty(this.IconName) == false;
    }

    /// <summary>
    /// Evaluate if this toaster object belong to bottom action hub (SOCIAL_ICON or GAMES_ICON)
    /// </summary>
	public bool IsForBottomActionHub()
	{
		return this.ToasterPosition == ToasterPositionTypes.SOCIAL_ICON || this.ToasterPosition == ToasterPositionTypes.GAMES_ICON;
	}
	
	public override string ToString()
	{
		// Action is printed under the label AcceptDenyStatusType, and ConfirmationType under
		// AcceptDenyConfirmationType.
		return String.Format("[ToasterValueObject: Title={0}; IconName={1}; TotalProgress={2}; " +
            "TotalForCompletion={3}; AcceptDenyConfirmationType={4}; AcceptDenyStatusType={5}; ToasterPosition={6}, PassThruData={7}]",
		    Title, IconName, TotalProgress, TotalForCompletion, ConfirmationType, Action, ToasterPosition, PassThruData);
	}
	#endregion
}
