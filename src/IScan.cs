/// <summary>
/// Base scanner whose two virtual target lookups return null unless a subclass overrides them.
/// </summary>
public class IScan
{
	public IScan()
	{
	}

    public virtual vector3 findTarget(float clockTime)
    {
        return null;
    }

    public virtual vector3 findClosestTarget(float radius)
    {
        return null;
    }
}
