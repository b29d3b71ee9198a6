/*
 * Holds look-around timing, direction integers, an initial progress ratio and a snap flag, and
 * converts them to and from ';'-separated text. Both directions use the same five-field order:
 * lookTime;startDirection;forceDirection;progressRatio;snap.
 */
using System;
using System.Text;
using System.Globalization;

public class LookAroundProperties : AiProperties 
{
    public float lookAround_LookTime;
    public int lookAround_StartDirection;
    public int lookAround_ForceDirection;
    public float lookAround_InitialProgressRatio;
    public bool lookAround_SnapOnGround;

    public LookAroundProperties( float lookAround_LookTime, int lookAround_StartDirection, int lookAround_ForceDirection, float lookAround_InitialProgressRatio, bool lookAround_SnapOnGround  )
    {
        this.lookAround_LookTime = lookAround_LookTime;
        this.lookAround_StartDirection = lookAround_StartDirection;
        this.lookAround_ForceDirection = lookAround_ForceDirection;
        this.lookAround_InitialProgressRatio = lookAround_InitialProgressRatio;
        this.lookAround_SnapOnGround = lookAround_SnapOnGround;
    }

    /// <summary>
    /// Example: "1.5;1;0;0.25;1;" gives look time 1.5, start direction 1, force direction 0, ratio
    /// 0.25 and snap true. Missing fields throw IndexOutOfRangeException.
    /// </summary>
    public LookAroundProperties( string str )
    {
        string[] fields = str.Split( ';' );

        int i = 0;

        lookAround_LookTime = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        // The direction fields are integers, so "1.0" throws FormatException.
        lookAround_StartDirection = int.Parse( fields[i++], CultureInfo.InvariantCulture );

        lookAround_ForceDirection = int.Parse( fields[i++], CultureInfo.InvariantCulture );

        lookAround_InitialProgressRatio = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        // Snap is true only for exactly 1; any other integer gives false.
        lookAround_SnapOnGround = int.Parse( fields[i++], CultureInfo.InvariantCulture ) == 1;
    }

    public override string ToString()
    {
        // Floats are written and read back with the invariant culture, so round trips do not
        // depend on the current culture.
        return new StringBuilder().Append( lookAround_LookTime.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( lookAround_StartDirection ).Append( ';' ).Append( lookAround_ForceDirection ).Append( ';' )
            .Append( lookAround_InitialProgressRatio.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( lookAround_SnapOnGround ? 1 : 0 ).Append( ';' ).ToString();
    }
}
