/// <summary>
/// Base collision switch whose virtual enable(bool) is a no-op for subclasses to override.
/// </summary>
public class ICollisions
{
    public ICollisions()
    {
    }

    public virtual void enable(bool enable)
    {
    }
}
