/*
 * Holds the seven tuning values for an AI's aggro phase and converts them to and from one
 * ';'-delimited string. Values come either from the constructor arguments or from parsing the
 * string that ToString produces. Floats are written and read in the invariant culture, and the two
 * flags are stored as 1 or 0. The parser and ToString walk the fields in the same fixed order, so
 * adding or moving a field means changing both together.
 */
using System;
using System.Text;
using System.Globalization;

public class AggroProperties : AiProperties
{
    public float aggro_AttackSpeed;
    public float aggro_MoveBeyondTargetDistance;
    public bool aggro_StayOnPatrolPath;
    public float aggro_AttackBeyondPatrolLine;
    public bool aggro_UseAttackBeyondPatrolLine;
    public float aggro_DetectionRangeUpY;
    public float aggro_DetectionRangeDownY;

    // Constructors
    public AggroProperties(float aggro_AttackSpeed, 
        float aggro_MoveBeyondTargetDistance, 
        bool aggro_StayOnPatrolPath, 
        float aggro_AttackBeyondPatrolLine, 
        bool aggro_UseAttackBeyondPatrolLine,
        float aggro_DetectionRangeUpY,
        float aggro_DetectionRangeDownY)
    {
        this.aggro_AttackSpeed = aggro_AttackSpeed;
        this.aggro_MoveBeyondTargetDistance = aggro_MoveBeyondTargetDistance;
        this.aggro_StayOnPatrolPath = aggro_StayOnPatrolPath;
        this.aggro_AttackBeyondPatrolLine = aggro_AttackBeyondPatrolLine;
        this.aggro_UseAttackBeyondPatrolLine = aggro_UseAttackBeyondPatrolLine;
        this.aggro_DetectionRangeUpY = aggro_DetectionRangeUpY;
        this.aggro_DetectionRangeDownY = aggro_DetectionRangeDownY;
    }

    // The AggroProperties are represented by one string
    public AggroProperties(string str)
    {
        // Fields are read by position in ToString order. A string with fewer than seven parts
        // throws on indexing, and a non-numeric part throws from Parse.
        string[] split = str.Split(PROPERTIES_DELIMITER);
        int i = 0;     
        aggro_AttackSpeed = float.Parse(split[i++], CultureInfo.InvariantCulture); 
        aggro_MoveBeyondTargetDistance = float.Parse(split[i++], CultureInfo.InvariantCulture); 
        // Only the integer 1 gives true; "0" and any other integer, such as "2", give false.
        aggro_StayOnPatrolPath = int.Parse(split[i++], CultureInfo.InvariantCulture) == 1;
        aggro_AttackBeyondPatrolLine = float.Parse(split[i++], CultureInfo.InvariantCulture);
        aggro_UseAttackBeyondPatrolLine = int.Parse(split[i++], CultureInfo.InvariantCulture) == 1;
        aggro_DetectionRangeUpY = float.Parse(split[i++], CultureInfo.InvariantCulture);
        aggro_DetectionRangeDownY = float.Parse(split[i++], CultureInfo.InvariantCulture);
    }

    // Return the format of a string for AggroProperties
    override public string ToString()
    {
        // Floats are written with the invariant culture, matching the parser, so under a
        // comma-decimal culture "1.5" is still written as "1.5" and parses back.
        return new StringBuilder().Append(aggro_AttackSpeed.ToString(CultureInfo.InvariantCulture)).Append(PROPERTIES_DELIMITER).Append(aggro_MoveBeyondTargetDistance.ToString(CultureInfo.InvariantCulture)).Append(PROPERTIES_DELIMITER).Append(aggro_StayOnPatrolPath ? 1 : 0).Append(PROPERTIES_DELIMITER).Append(aggro_AttackBeyondPatrolLine.ToString(CultureInfo.InvariantCulture)).Append(PROPERTIES_DELIMITER).Append(aggro_UseAttackBeyondPatrolLine ? 1 : 0).Append(PROPERTIES_DELIMITER).Append(aggro_DetectionRangeUpY.ToString(CultureInfo.InvariantCulture)).Append(PROPERTIES_DELIMITER).Append(aggro_DetectionRangeDownY.ToString(CultureInfo.InvariantCulture)).ToString();
    }

}
