/*
 * Anchor point that holds furniture only: Start fixes its category to furniture, and AcceptsObject
 * narrows the base anchor checks with a furniture-type filter.
 */
using UnityEngine;

public class FurnitureAnchorPoint : AnchorPoint 
{
    [MQ]
    public HousingFurnitureDefines.HousingFurnitureType[] AcceptedObjectTypes;
    
    public override void Start () 
    {
        base.Start();
        
        // Always furniture
        Category = HousingObjectDefines.HousingObjectCategory.Furniture;
    }
    
    public override bool AcceptsObject (HousingObject obj)
    {
        if (!base.AcceptsObject(obj))
        {
            return false;
        }
        
        // Always furniture
        HousingFurniture furnitureObj = (HousingFurniture) obj;
        // Unity's bool conversion turns a null or destroyed object into a rejection.
        if (!furnitureObj)
        {
            return false;
        }
        
        // When the filter is on, the object's type must match an entry of AcceptedObjectTypes; an
        // empty array accepts nothing.
        if (TestObjectType)
        {
            bool found = false;
            foreach (HousingFurnitureDefines.HousingFurnitureType type in AcceptedObjectTypes)
            {
                if (type == furnitureObj.ObjectType)
                {
                    found = true;
                    break;
                }
            }
            
            if (!found)
            {
                return false;
            }
        }
        
        return true;
    }
}
