/// <summary>
/// Collects conditions through AddCondition, tests objects with Matches and reports a prefab name.
/// </summary>
public interface IPrefabSelectorsSelector
{
    bool Matches(object obj);
    void AddCondition(IPrefabSelectorsCondition condition);
    string GetPrefabName();
}
