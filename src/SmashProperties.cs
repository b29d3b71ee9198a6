	
/// <summary>
/// Smash attack with no settings of its own.
/// </summary>
public class SmashProperties : AiProperties {
	public SmashProperties(){}
}
