/// <summary>
/// Subclass of LocalTriggerController that adds no members of its own.
/// </summary>
public class WowMoment : LocalTriggerController
{
}
