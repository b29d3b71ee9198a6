/// <summary>
/// A condition tested against any object, whose GetType returns a string.
/// </summary>
public interface IPrefabSelectorsCondition
{
    bool Matches(object obj);
    string GetType();
}
