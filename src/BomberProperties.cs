/*
 * Holds three bomber timing and radius values and converts them to and from a ';'-delimited string
 * in the invariant culture.
 */
using System;
using System.Text;
using System.Globalization;

public class BomberProperties : AiProperties
{
    public float inTime;
    public float loopTime;
    public float bombRadius;

    public BomberProperties(float inTime, float loopTime, float bombRadius)
    {
        this.inTime = inTime;
        this.loopTime = loopTime;
        this.bombRadius = bombRadius;
    }

    public BomberProperties(string str)
    {
        string[] split = str.Split(PROPERTIES_DELIMITER);
        int i = 0;
        inTime = float.Parse(split[i++], CultureInfo.InvariantCulture);
        loopTime = float.Parse(split[i++], CultureInfo.InvariantCulture);
        bombRadius = float.Parse(split[i++], CultureInfo.InvariantCulture);
    }

    override public string ToString()
    {
        // A delimiter follows every value, including the last, so parsing sees four parts and
        // reads only the first three.
        return (new StringBuilder()).Append(inTime.ToString(CultureInfo.InvariantCulture)).Append(PROPERTIES_DELIMITER).Append(loopTime.ToString(CultureInfo.InvariantCulture)).Append(PROPERTIES_DELIMITER)
                .Append(bombRadius.ToString(CultureInfo.InvariantCulture)).Append(PROPERTIES_DELIMITER).ToString();
    }
}
