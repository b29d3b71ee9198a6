/*
 * Defines two enums with the same slot numbering, listed out of numeric order. SlotHead takes 0
 * implicitly, and the explicit values cover 1 to 9 with no gaps or repeats.
 */
using UnityEngine;

namespace CustomDefines
{
	public enum CharacterEquipments
	{
        SlotHead,
        SlotLegs = 3,
        SlotBody = 2,
        UpperFaceAddOn = 5,
        LowerFaceAddOn = 6,
        EarsAddOn = 4,
        WristAddOn = 7,
        BackpackAddOn = 8,
        TailAddOn = 9,
        Hair = 1,
        /// <summary>
        /// Count is 10, one past TailAddOn at 9, so it matches the ten slot values 0 to 9.
        /// </summary>
        Count = 10
    }
	
	public enum CharacterLightEquipments
	{
		SlotHead,
        SlotLegs = 3,
        SlotBody = 2,
        UpperFaceAddOn = 5,
        LowerFaceAddOn = 6,
        EarsAddOn = 4,
        WristAddOn = 7,
        BackpackAddOn = 8,
        TailAddOn = 9,
        Hair = 1,
        Count = 10
	}
}
