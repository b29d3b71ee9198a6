/*
 * Holds the settings of a projectile attack and converts them to and from one semicolon-separated
 * line. ToString writes the eight fields in declaration order, using invariant-culture numbers and
 * a trailing semicolon. The string constructor reads them back by position in that same order, so
 * the two must change together.
 */
using System.Globalization;
using System.Text;

public class ProjectileProperties : AiProperties
{
    public string projectilePrefabName;
	public float projectileSpeed;
	public float projectileAngle;
	public int projectileCntPerRound;
	public float delayPerShot;
	public float delayBetweenFireRounds;
	public float gravity;
	public bool isTracking;

    public ProjectileProperties(string projectilePrefabName,
		float projectileSpeed, float projectileAngle, int projectileCntPerRound, 
		float delayPerShot, float delayBetweenFireRounds, float gravity, bool isTracking)
	{
        this.projectilePrefabName = projectilePrefabName;
        this.projectileSpeed = projectileSpeed;
        this.projectileAngle = projectileAngle;
        this.projectileCntPerRound = projectileCntPerRound;
        this.delayPerShot = delayPerShot;
        this.delayBetweenFireRounds = delayBetweenFireRounds;
        this.gravity = gravity;
        this.isTracking = isTracking;
	}

	/// <summary>
	/// Reads fields by position, so fewer than eight pieces throws IndexOutOfRangeException and a
	/// non-numeric piece throws FormatException. Extra pieces are ignored, such as the empty one
	/// after ToString's final semicolon.
	/// </summary>
	public ProjectileProperties(string str)
    {
		string[] fields = str.Split(';');
		int index = 0;

        this.projectilePrefabName = fields[index++];
        this.projectileSpeed = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.projectileAngle = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.projectileCntPerRound = int.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.delayPerShot = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.delayBetweenFireRounds = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        this.gravity = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        // Only the text 1 gives true; 0 or any other integer gives false.
        this.isTracking = int.Parse(fields[index++], CultureInfo.InvariantCulture) == 1;
	}

	public override string ToString()
	{
		// Invariant culture writes a decimal point whatever the machine locale, e.g. 2.5 rather
		// than 2,5, so the string constructor can parse it back.
		return new StringBuilder()
            .Append(projectilePrefabName).Append(';')
            .Append(projectileSpeed.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(projectileAngle.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(projectileCntPerRound).Append(';')
			.Append(delayPerShot.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(delayBetweenFireRounds.ToString(CultureInfo.InvariantCulture)).Append(';')
            .Append(gravity.ToString(CultureInfo.InvariantCulture)).Append(';')
            .Append(isTracking ? 1 : 0).Append(';')
            .ToString();
	}
}
