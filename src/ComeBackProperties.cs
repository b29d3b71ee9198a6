/*
 * Holds the come-back move speed and converts it to and from a string. ToString writes only the
 * number in the invariant culture, and the parser reads the first ';'-separated part and ignores
 * any others.
 */
using System;
using System.Text;
using System.Globalization;

public class ComeBackProperties : AiProperties
{
    public float comeBack_MoveSpeed;
    
    public ComeBackProperties(float comeBack_MoveSpeed)
    {
        this.comeBack_MoveSpeed = comeBack_MoveSpeed;
    }
    public ComeBackProperties(string str)
    {
        string[] split = str.Split(PROPERTIES_DELIMITER);
        int i = 0;
        comeBack_MoveSpeed = float.Parse(split[i++], CultureInfo.InvariantCulture); 
    }
    
    
    // Return the format of a string for ComeBackProperties
    override public string ToString()
    {
        return (new StringBuilder())
        .Append(comeBack_MoveSpeed.ToString(CultureInfo.InvariantCulture)).ToString();
    }
    
}
