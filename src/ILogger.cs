/// <summary>
/// Base logger whose four virtual level methods do nothing, so an instance that is not subclassed
/// discards every message it receives.
/// </summary>
public class ILogger
{
    public ILogger()
    {
    }

    public virtual void error(string str, object objectContext)
    {
    }

    public virtual void warn(string str, object objectContext)
    {
    }

    public virtual void info(string str, object objectContext)
    {
    }

    public virtual void debug(string str, object objectContext)
    {
    }
}
