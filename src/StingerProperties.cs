/*
 * Holds the speeds, durations and damage settings of a stinger attack, and converts the first six
 * fields to and from a semicolon-separated line. damageDistance is set only through the field
 * constructor. The text form neither writes nor reads it, so an object built from a string keeps
 * it at zero.
 */
using System.Globalization;
using System.Text;

public class StingerProperties : AiProperties
{
	public float speedForward;
	public float speedBackward;
	public float inDurationForward;
	public float attackDuration;
	public float damageAttackTimeOffset;
	public float inDurationBackward;
    public float damageDistance;
	
	
	public StingerProperties(float speedForward, float speedBackward, float inDurationForward, float attackDuration, 
		float damageAttackTimeOffset, float inDurationBackward, float damageDistance)
	{
        this.speedForward = speedForward;
        this.speedBackward = speedBackward;
        this.inDurationForward = inDurationForward;
        this.attackDuration = attackDuration;
        this.damageAttackTimeOffset = damageAttackTimeOffset;
        this.inDurationBackward = inDurationBackward;
        this.damageDistance = damageDistance;
	}
	
	/// <summary>
	/// Reads six pieces by position with invariant culture. Fewer throws IndexOutOfRangeException,
	/// and extra pieces, such as the empty one after ToString's final semicolon, are ignored.
	/// </summary>
	public StingerProperties(string str)
	{
		string[] fields = str.Split(';');
		int index = 0;
		
        this.speedForward = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.speedBackward = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.inDurationForward = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.attackDuration = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.damageAttackTimeOffset = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.inDurationBackward = float.Parse(fields[index++], CultureInfo.InvariantCulture);
	}
	
	/// <summary>
	/// The order here must match the parser: both speeds, forward duration, attack duration, time
	/// offset, then backward duration.
	/// </summary>
	public override string ToString()
	{
		return new StringBuilder()
		    .Append(speedForward.ToString(CultureInfo.InvariantCulture)).Append(';')
            .Append(speedBackward.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(inDurationForward.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(attackDuration.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(damageAttackTimeOffset.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(inDurationBackward.ToString(CultureInfo.InvariantCulture)).Append(';').ToString();
	}
}
