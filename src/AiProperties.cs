/// <summary>
/// Base type for the AI property sets, giving subclasses the ';' delimiter.
/// </summary>
public class AiProperties
{
    protected const char PROPERTIES_DELIMITER = ';';

    public AiProperties()
    {
    }
}
