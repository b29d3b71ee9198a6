/// <summary>
/// Pairs a prefab setup step with a Walk that may modify an ObjectInfo by reference, both returning
/// a bool.
/// </summary>
public interface IObjectInfoWalker
{
    bool Walk(PrefabInfo prefab, ref ObjectInfo obj); 
    bool SetupFromPrefab(PrefabInfo prefab);
}
