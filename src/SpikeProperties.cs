/*
 * Holds the settings of a spike attack and serializes them as one semicolon-separated line of
 * eleven fields. ToString writes the fields in declaration order, with invariant culture and a
 * trailing semicolon. The string constructor reads them back by position in that same order. Both
 * must stay in step when a field is added or moved.
 */
using System.Globalization;
using System.Text;

public class SpikeProperties : AiProperties
{
    public float speedForward;
	public float speedBackward;
	public float inDurationForward;
	public float attackDuration;
	public float attackShootTime;
	public float inDurationBackward;
	public float spreadAngle;
	public float detectionRadius;
	/// <summary>
	/// The two projectile counts are the only integer fields, ninth and tenth in the text form.
	/// They are parsed with int.Parse, so a value like 2.0 throws.
	/// </summary>
	public int targettedProjectileCount;
	public int randomProjectileCount;
	public float projectileSpeed;
	
	/// <summary>
	/// Stores every argument unchanged; no range checks are made.
	/// </summary>
	public SpikeProperties(float speedForward, float speedBackward, float inDurationForward, float attackDuration, float attackShootTime,
		float inDurationBackward, float spreadAngle, float detectionRadius, int targettedProjectileCount, int randomProjectileCount, float projectileSpeed)
    {
        this.speedForward = speedForward;
        this.speedBackward = speedBackward;
        this.inDurationForward = inDurationForward;
        this.attackDuration = attackDuration;
        this.attackShootTime = attackShootTime;
        this.inDurationBackward = inDurationBackward;
        this.spreadAngle = spreadAngle;
        this.detectionRadius = detectionRadius;
        this.targettedProjectileCount = targettedProjectileCount;
        this.randomProjectileCount = randomProjectileCount;
        this.projectileSpeed = projectileSpeed;
    }

	/// <summary>
	/// Needs at least eleven pieces: fewer throws IndexOutOfRangeException, and a malformed number
	/// throws FormatException. Pieces after the eleventh are ignored, including the empty one from
	/// the trailing semicolon.
	/// </summary>
	public SpikeProperties(string str)
    {
		string[] fields = str.Split(';');
		int index = 0;
		
        this.speedForward = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.speedBackward = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.inDurationForward = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.attackDuration = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.attackShootTime = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.inDurationBackward = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.spreadAngle = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.detectionRadius = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.targettedProjectileCount = int.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.randomProjectileCount = int.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.projectileSpeed = float.Parse(fields[index++], CultureInfo.InvariantCulture);
	}
	
	/// <summary>
	/// Example: speeds 1.5 and 2 with all else zero give 1.5;2;0;0;0;0;0;0;0;0;0; which the string
	/// constructor parses back to the same values.
	/// </summary>
	public override string ToString()
    {
		return new StringBuilder()
		    .Append(speedForward.ToString(CultureInfo.InvariantCulture)).Append(';')
            .Append(speedBackward.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(inDurationForward.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(attackDuration.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(attackShootTime.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(inDurationBackward.ToString(CultureInfo.InvariantCulture)).Append(';')
            .Append(spreadAngle.ToString(CultureInfo.InvariantCulture)).Append(';')
            .Append(detectionRadius.ToString(CultureInfo.InvariantCulture)).Append(';')
            .Append(targettedProjectileCount).Append(';')
            .Append(randomProjectileCount).Append(';')
            .Append(projectileSpeed.ToString(CultureInfo.InvariantCulture)).Append(';').ToString();
	}
}
