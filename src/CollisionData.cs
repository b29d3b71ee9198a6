/// <summary>
/// Serializable data component holding one collision mask string, empty by default.
/// </summary>
[System.Serializable]
public class CollisionData : DataComponentAccessor
{
    [MQ]
    public string CollisionMask = string.Empty;
}
