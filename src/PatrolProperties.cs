/*
 * Holds patrol speed, a smooth-move flag, an end-of-path wait, X and Y distances, a forced X
 * direction and an initial progress ratio, and converts them to and from ';'-separated text. The
 * field order is the declaration order in both directions.
 */
using System;
using System.Text;
using System.Globalization;

public class PatrolProperties : AiProperties 
{
    public float patrol_MoveSpeed;
    public bool patrol_SmoothMove;
    public float patrol_EndPathWaitTime;
    public float patrolDistanceX;
    public float patrolDistanceY;
    public int patrolForceDirectionX;
    public float patrolInitialProgressRatio;

    public PatrolProperties( float patrol_MoveSpeed, bool patrol_SmoothMove, float patrol_EndPathWaitTime, float patrolDistanceX, float patrolDistanceY, int patrolForceDirectionX, float patrolInitialProgressRatio )
    {
        this.patrol_MoveSpeed = patrol_MoveSpeed;
        this.patrol_SmoothMove = patrol_SmoothMove;
        this.patrol_EndPathWaitTime = patrol_EndPathWaitTime;
        this.patrolDistanceX = patrolDistanceX;
        this.patrolDistanceY = patrolDistanceY;
        this.patrolForceDirectionX = patrolForceDirectionX;
        this.patrolInitialProgressRatio = patrolInitialProgressRatio;
    }

    /// <summary>
    /// Needs at least seven fields. Example: "2.5;1;0.5;4;0;-1;0.25;" gives speed 2.5, smooth true,
    /// wait 0.5, distances 4 and 0, force direction -1 and ratio 0.25. Fewer fields throw
    /// IndexOutOfRangeException.
    /// </summary>
    public PatrolProperties( string str )
    {
        string[] fields = str.Split( ';' );

        int i = 0;

        patrol_MoveSpeed = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        // Only exactly 1 gives true, so "2" reads as false.
        patrol_SmoothMove = int.Parse( fields[i++], CultureInfo.InvariantCulture ) == 1;

        patrol_EndPathWaitTime = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        patrolDistanceX = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        patrolDistanceY = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        // Parsed as an integer, so a negative value such as "-1" is accepted but "-1.0" throws
        // FormatException.
        patrolForceDirectionX = int.Parse( fields[i++], CultureInfo.InvariantCulture );

        patrolInitialProgressRatio = float.Parse( fields[i++], CultureInfo.InvariantCulture );
    }

    public override string ToString()
    {
        // Floats are written with the invariant culture, so the text round-trips whatever the
        // machine's decimal separator.
        return new StringBuilder().Append( patrol_MoveSpeed.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( patrol_SmoothMove ? 1 : 0 ).Append( ';' ).Append( patrol_EndPathWaitTime.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( patrolDistanceX.ToString( CultureInfo.InvariantCulture ) ).Append( ';' )
            .Append( patrolDistanceY.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( patrolForceDirectionX.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( patrolInitialProgressRatio.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).ToString();
    }
}
