/// <summary>
/// Base bomber whose virtual bomb(direction) does nothing until a subclass overrides it.
/// </summary>
public class IBomber
{
    public IBomber()
    {
    }

    public virtual void bomb(int direction)
    {
    }
}
