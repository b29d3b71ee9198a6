/*
 * Holds the settings of a shooting attack and serializes them as one semicolon-separated line. The
 * field constructor and the string constructor fill the same eleven fields. ToString writes them
 * in declaration order with a trailing semicolon, and the string constructor reads them back by
 * position. Any new field must be added at the same place in both the parser and ToString, or
 * every later field shifts by one.
 */
using System;
using System.Globalization;
using System.Text;

public class ShootingProperties : AiProperties
{
	/// <summary>
	/// An integer count that comes first in the text form; it is parsed with int.Parse, so a value
	/// like 3.0 throws.
	/// </summary>
	public int shooting_NbBulletsPerRound;
	public float shooting_FireSpreadAngle;
	public float shooting_DelayBetweenBullet;
	public float shooting_DelayShoot_Anim;
	public int shooting_NbFireRounds;
	public float shooting_DelayBetweenFireRound;
	public float shooting_StartCoolDownTime;
	public float shooting_EndCoolDownTime;
    public float shooting_ProjectileSpeed;
    /// <summary>
    /// Written as 1 or 0 in the text form, as the tenth field.
    /// </summary>
    public bool shooting_FireSpreadClockwise;
    public float shooting_FireSpreadStartAngle;
	
	public ShootingProperties(int shooting_NbBulletsPerRound, float shooting_FireSpreadAngle, float shooting_DelayBetweenBullet,
		float shooting_DelayShoot_Anim, int shooting_NbFireRounds, float shooting_DelayBetweenFireRound, float shooting_StartCoolDownTime,
		float shooting_EndCoolDownTime, float shooting_ProjectileSpeed, bool shooting_FireSpreadClockwise, float shooting_FireSpreadStartAngle)
	{
		this.shooting_NbBulletsPerRound = shooting_NbBulletsPerRound;
		this.shooting_FireSpreadAngle = shooting_FireSpreadAngle;
		this.shooting_DelayBetweenBullet = shooting_DelayBetweenBullet;
		this.shooting_DelayShoot_Anim = shooting_DelayShoot_Anim;
		this.shooting_NbFireRounds = shooting_NbFireRounds;
		this.shooting_DelayBetweenFireRound = shooting_DelayBetweenFireRound;
		this.shooting_StartCoolDownTime = shooting_StartCoolDownTime;
		this.shooting_EndCoolDownTime = shooting_EndCoolDownTime;
		this.shooting_ProjectileSpeed = shooting_ProjectileSpeed;
        this.shooting_FireSpreadClockwise = shooting_FireSpreadClockwise;
        this.shooting_FireSpreadStartAngle = shooting_FireSpreadStartAngle;
	}
	
	
	/// <summary>
	/// Parsing is positional with invariant culture and needs eleven pieces. Fewer throws
	/// IndexOutOfRangeException, and a malformed number throws FormatException. The empty piece
	/// left by ToString's trailing semicolon is never read.
	/// </summary>
	public ShootingProperties(string str)
	{

		string[] fields = str.Split(';');
		int index = 0;
		
		this.shooting_NbBulletsPerRound = int.Parse(fields[index++], CultureInfo.InvariantCulture);
		this.shooting_FireSpreadAngle = float.Parse(fields[index++], CultureInfo.InvariantCulture);
		this.shooting_DelayBetweenBullet = float.Parse(fields[index++], CultureInfo.InvariantCulture);
		this.shooting_DelayShoot_Anim = float.Parse(fields[index++], CultureInfo.InvariantCulture);
		this.shooting_NbFireRounds = int.Parse(fields[index++], CultureInfo.InvariantCulture);
		this.shooting_DelayBetweenFireRound = float.Parse(fields[index++], CultureInfo.InvariantCulture);
		this.shooting_StartCoolDownTime = float.Parse(fields[index++], CultureInfo.InvariantCulture);
		this.shooting_EndCoolDownTime = float.Parse(fields[index++], CultureInfo.InvariantCulture);
		this.shooting_ProjectileSpeed = float.Parse(fields[index++], CultureInfo.InvariantCulture);
        // The flag is stored as an integer; only 1 maps to true.
        this.shooting_FireSpreadClockwise = (int.Parse(fields[index++], CultureInfo.InvariantCulture) == 1) ? true : false;
        this.shooting_FireSpreadStartAngle = float.Parse(fields[index++], CultureInfo.InvariantCulture);
	}
	
	/// <summary>
	/// Integer counts are appended unformatted, while floats use invariant culture so the output
	/// parses back on any locale. Example: 3 bullets and a spread angle of 45.5 begin the line with
	/// 3;45.5; and a clockwise spread puts 1 in the tenth field.
	/// </summary>
	public override string ToString()
	{
		return new StringBuilder()
			.Append(shooting_NbBulletsPerRound).Append(';')
			.Append(shooting_FireSpreadAngle.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(shooting_DelayBetweenBullet.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(shooting_DelayShoot_Anim.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(shooting_NbFireRounds).Append(';')
			.Append(shooting_DelayBetweenFireRound.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(shooting_StartCoolDownTime.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(shooting_EndCoolDownTime.ToString(CultureInfo.InvariantCulture)).Append(';')
			.Append(shooting_ProjectileSpeed.ToString(CultureInfo.InvariantCulture)).Append(';')
            .Append(shooting_FireSpreadClockwise ? 1 : 0).Append(';')
            .Append(shooting_FireSpreadStartAngle.ToString(CultureInfo.InvariantCulture)).Append(';')
			.ToString();
	}
}
