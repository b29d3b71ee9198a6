/// <summary>
/// Base runnable whose virtual run() does nothing until a subclass overrides it.
/// </summary>
public class IRunnable
{
    public IRunnable()
    {
    }

    public virtual void run()
    {
    }
}
