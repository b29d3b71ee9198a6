/*
 * Names furniture kinds from None at 0 to Table at 7, and Count equals 8.
 */
namespace HousingFurnitureDefines {
	public enum HousingFurnitureType {
		None,
		Couch,
		Bed,
		Shelf,
		Chair,
		Carpet,
		Lamp,
		Table,
		Count
	};
}
