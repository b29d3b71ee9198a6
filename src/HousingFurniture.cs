/*
 * Housing object that also carries a furniture type.
 */
using A2m.Server;

public class HousingFurniture : HousingObject
{
	public HousingFurnitureDefines.HousingFurnitureType ObjectType;
}
