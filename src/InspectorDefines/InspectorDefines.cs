/*
 * Declares five small inspector enums: edition and frame styling, how the inspector is triggered,
 * what kind of object is inspected, and where it is positioned. Normal is the zero default for
 * both styling enums.
 */
using UnityEngine;

namespace InspectorDefines {
	public enum InspectorSpecialEditionType
	{
		Normal,
		Premium,
		LimitedTime,
		DiscountSale
 	}
 	
 	public enum InspectorFrameType
	{
		Normal,
		Premium
	}
	
	public enum TriggeredTechnique
	{
		MousePosition,
		KeyPressed
	}
	
	public enum InspectedObjectType
	{
		InGameObject,
		UIElement,
		InventoryItem,
		HotkeyItem
	}
	
	public enum PositioningStrategy
	{
		MousePointer,
		ObjectPosition
	}

}
