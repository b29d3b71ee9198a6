/*
 * Anchor point that holds decor only: Start fixes its category to decor, and AcceptsObject adds a
 * decor-type filter on top of the base anchor checks.
 */
using UnityEngine;

public class DecorAnchorPoint : AnchorPoint 
{
    [MQ]
    public HousingDecorDefines.HousingDecorType[] AcceptedObjectTypes;
    
    public override void Start () 
    {
        base.Start();
        
        // Always decor
        Category = HousingObjectDefines.HousingObjectCategory.Deco;
    }
    
    public override bool AcceptsObject (HousingObject obj)
    {
        if (!base.AcceptsObject(obj))
        {
            return false;
        }
        
        // Always decor
        HousingDecor decorObj = (HousingDecor) obj;
        // Unity's bool conversion rejects a null or destroyed object here.
        if (!decorObj)
        {
            return false;
        }
        
        // With the filter on, the object's type must appear in AcceptedObjectTypes; an empty array
        // rejects every object.
        if (TestObjectType)
        {
            bool found = false;
            foreach (HousingDecorDefines.HousingDecorType type in AcceptedObjectTypes)
            {
                if (type == decorObj.ObjectType)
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
