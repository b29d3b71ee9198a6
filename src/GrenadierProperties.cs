/*
 * Holds grenadier timing, projectile count, speed and maximum height, and converts them to and
 * from ';'-separated text. The text form has six fields:
 * inTime;loopTime;outTime;projCount;projSpeed;maxHeight. isTracking has no field in it.
 */
using System;
using System.Text;
using System.Globalization;

public class GrenadierProperties : AiProperties 
{
    public float inTime;
    public float loopTime;
    public float outTime;
    public bool isTracking;
    public int projCount;
    public float projSpeed;
    public float maxHeight;

    public GrenadierProperties( float inTime, float loopTime, float outTime, bool isTracking, int projCount, float projSpeed, float maxHeight )
    {
        this.inTime = inTime;
        this.loopTime = loopTime;
        this.outTime = outTime;
        this.isTracking = isTracking;
        this.projCount = projCount;
        this.projSpeed = projSpeed;
        this.maxHeight = maxHeight;
    }

    /// <summary>
    /// Example: "0.5;2;0.3;3;8;4;" gives inTime 0.5, loopTime 2, outTime 0.3, projCount 3,
    /// projSpeed 8 and maxHeight 4.
    /// </summary>
    public GrenadierProperties( string str )
    {
        string[] fields = str.Split( ';' );

        int i = 0;

        inTime = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        loopTime = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        outTime = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        // No field is consumed here, so i stays on projCount. An instance built from text
        // therefore always has isTracking false.
        isTracking = false;

        projCount = int.Parse( fields[i++], CultureInfo.InvariantCulture );

        projSpeed = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        maxHeight = float.Parse( fields[i++], CultureInfo.InvariantCulture );
    }

    public override string ToString()
    {
        return new StringBuilder().Append( inTime.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( loopTime.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( outTime.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( projCount.ToString( CultureInfo.InvariantCulture ) ).Append( ';' )
            .Append( projSpeed.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( maxHeight.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).ToString();
    }
}
