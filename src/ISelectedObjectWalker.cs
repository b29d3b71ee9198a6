/// <summary>
/// Same shape as the ObjectInfo walker, but Walk takes a SelectedObject by reference.
/// </summary>
public interface ISelectedObjectWalker
{
    bool Walk(PrefabInfo prefab, ref SelectedObject obj); 
    bool SetupFromPrefab(PrefabInfo prefab);
}
