/*
 * Holds stomper attack settings. The semicolon-separated text form carries only attackDuration, so
 * the other three fields stay zero when the object is built from a string.
 */
using System;
using System.Globalization;
using System.Text;

public class StomperProperties : AiProperties
{
	public float attackDuration;
	public float impactTime;
	public float damageDistance;
	public float damageOffset;
	
	public StomperProperties(float attackDuration, float impactTime, float damageDistance, float damageOffset)
	{
        this.attackDuration = attackDuration;
        this.impactTime = impactTime;
        this.damageDistance = damageDistance;
        this.damageOffset = damageOffset;		
	}
	
	/// <summary>
	/// Only the first piece is read, so text like 1.5; gives attackDuration 1.5.
	/// </summary>
	public StomperProperties(string str)
	{
		string[] fields = str.Split(';');
		int index = 0;
		
        this.attackDuration = float.Parse(fields[index++], CultureInfo.InvariantCulture);		
	}
	
	public override string ToString()
	{
		return new StringBuilder()
			.Append(attackDuration.ToString(CultureInfo.InvariantCulture)).Append(';')
			.ToString();
	}
}
