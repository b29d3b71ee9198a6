/*
 * Notification event kinds; NoType is zero and so is the default value.
 */
using A2m.Server;
using UnityEngine;

public enum NotificationEventType
{
	NoType,
	MainEvent,
	SecondaryEvent,
	TimedSocialEvent,
	BattleBox,
	Gift,
	LevelUp,
	NewNCMallItems,
	SpecialItem,
	TribeUpsell,
	Migration,
	CheatPopup,
	ReadyDelayedItem
}
