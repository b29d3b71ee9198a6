/*
 * Moves a saved object into the prefab's frame. Rotation becomes the prefab's initial rotation
 * times the object's, position shifts by the instantiation offset, and scale multiplies per axis,
 * so (2,1,1) and (1,3,1) give (2,3,1).
 */
using UnityEngine;

public class ConvertLEDataV1 : IObjectInfoWalker
{
    public ConvertLEDataV1() {
    }

    bool IObjectInfoWalker.SetupFromPrefab(PrefabInfo prefab)
    {
        return true;
    }
    
    
    bool IObjectInfoWalker.Walk(PrefabInfo prefab, ref ObjectInfo obj)
    {
        Quaternion qFrom = Quaternion.Euler(prefab.PrefabInitialRotation);
        Quaternion qTo = qFrom * Quaternion.Euler(obj.Rotation);
        obj.Rotation = qTo.eulerAngles;

        obj.Position += prefab.OffsetInstantiation;
        obj.Scale = Vector3.Scale(prefab.PrefabInitialScale, obj.Scale);
        return true;
    }
}
