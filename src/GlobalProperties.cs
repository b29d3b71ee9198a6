/*
 * Holds fifteen AI settings: detection ranges in front and behind, view and shoot offsets, a
 * script name, a projectile prefab name and several flags. It converts them to and from a
 * ';'-separated string whose field order is the declaration order of the fields. The text
 * constructor and ToString must change together, because each relies on the position of every
 * field.
 */
using System;
using System.Text;
using System.Globalization;

public class GlobalProperties : AiProperties 
{
    public bool Global_DetectionLimitedByPatrolLine;
    public float Global_BackDetectionRangeX;
    public float Global_ViewOffsetY;
    public float Global_BackDetectionRangeUpY;
    public float Global_BackDetectionRangeDownY;
    public float Global_ShootOffsetX;
    public float Global_ShootOffsetY;
    public float Global_FrontDetectionRangeX;
    public float Global_FrontDetectionRangeUpY;
    public float Global_FrontDetectionRangeDownY;
    public string Global_Script;
    public string Global_ShootingProjectilePrefabName;
    public bool Global_DisableCollision;
    public bool Global_DetectionSourceOnPatrolLine;
    public float Aggro_AttackBeyondPatrolLine;

    public GlobalProperties( bool Global_DetectionLimitedByPatrolLine, float Global_BackDetectionRangeX, float Global_ViewOffsetY, float Global_BackDetectionRangeUpY, float Global_BackDetectionRangeDownY, float Global_ShootOffsetX, 
        float Global_ShootOffsetY, float Global_FrontDetectionRangeX, float Global_FrontDetectionRangeUpY, float Global_FrontDetectionRangeDownY, string Global_Script, string Global_ShootingProjectilePrefabName, bool Global_DisableCollision,
        bool Global_DetectionSourceOnPatrolLine, float Aggro_AttackBeyondPatrolLine )
    {
        this.Global_DetectionLimitedByPatrolLine = Global_DetectionLimitedByPatrolLine;
        this.Global_BackDetectionRangeX = Global_BackDetectionRangeX;
        this.Global_ViewOffsetY = Global_ViewOffsetY;
        this.Global_BackDetectionRangeUpY = Global_BackDetectionRangeUpY;
        this.Global_BackDetectionRangeDownY = Global_BackDetectionRangeDownY;
        this.Global_ShootOffsetX = Global_ShootOffsetX;
        this.Global_ShootOffsetY = Global_ShootOffsetY;
        this.Global_FrontDetectionRangeX = Global_FrontDetectionRangeX;
        this.Global_FrontDetectionRangeUpY = Global_FrontDetectionRangeUpY;
        this.Global_FrontDetectionRangeDownY = Global_FrontDetectionRangeDownY;
        this.Global_Script = Global_Script;
        this.Global_ShootingProjectilePrefabName = Global_ShootingProjectilePrefabName;
        this.Global_DisableCollision = Global_DisableCollision;
        this.Global_DetectionSourceOnPatrolLine = Global_DetectionSourceOnPatrolLine;
        this.Aggro_AttackBeyondPatrolLine = Aggro_AttackBeyondPatrolLine;
    }

    /// <summary>
    /// Needs at least fifteen fields. The empty sixteenth field produced by ToString's trailing ';'
    /// is never read. Missing fields throw IndexOutOfRangeException, and badly formatted numbers
    /// throw FormatException.
    /// </summary>
    public GlobalProperties( string str ) 
    {
        string[] fields = str.Split( ';' );

        int i = 0;

        // Flags are parsed as integers and become true only for exactly 1. Values such as "0", "2"
        // or "-1" give false, while "true" throws FormatException.
        Global_DetectionLimitedByPatrolLine = int.Parse( fields[i++], CultureInfo.InvariantCulture ) == 1;

        // The back and front ranges come in separate blocks. The back X, view offset and back
        // up/down Y fields come before the shoot offsets, and the front X and front up/down Y
        // fields come after them. The constructor reads them in that interleaved order.
        Global_BackDetectionRangeX = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        Global_ViewOffsetY = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        Global_BackDetectionRangeUpY = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        Global_BackDetectionRangeDownY = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        Global_ShootOffsetX = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        Global_ShootOffsetY = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        Global_FrontDetectionRangeX = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        Global_FrontDetectionRangeUpY = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        Global_FrontDetectionRangeDownY = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        // Both names are read verbatim. A ';' inside either would shift the three fields after it.
        Global_Script = fields[i++];

        Global_ShootingProjectilePrefabName = fields[i++];

        // Same 1-only rule as the first flag. Example: "1" gives true, and "0" or any other
        // integer gives false.
        Global_DisableCollision = int.Parse( fields[i++], CultureInfo.InvariantCulture ) == 1;

        Global_DetectionSourceOnPatrolLine = int.Parse( fields[i++], CultureInfo.InvariantCulture ) == 1;

        // Read as a float, unlike the flags around it, so this field must be written as a number
        // such as "0.5".
        Aggro_AttackBeyondPatrolLine = float.Parse( fields[i++], CultureInfo.InvariantCulture );
    }

    public override string ToString()
    {
        // Booleans are written as 1/0 to match the parser. Floats are formatted with the invariant
        // culture, so they are read back by the invariant parser.
        return new StringBuilder().Append( Global_DetectionLimitedByPatrolLine ? 1 : 0 ).Append( ';' ).Append( Global_BackDetectionRangeX.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( Global_ViewOffsetY.ToString( CultureInfo.InvariantCulture ) ).Append( ';' )
            .Append( Global_BackDetectionRangeUpY.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( Global_BackDetectionRangeDownY.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( Global_ShootOffsetX.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( Global_ShootOffsetY.ToString( CultureInfo.InvariantCulture ) ).Append( ';' )
            .Append( Global_FrontDetectionRangeX.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( Global_FrontDetectionRangeUpY.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( Global_FrontDetectionRangeDownY.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( Global_Script ).Append( ';' )
            .Append( Global_ShootingProjectilePrefabName ).Append( ';' ).Append( Global_DisableCollision ? 1 : 0 ).Append( ';' ).Append( Global_DetectionSourceOnPatrolLine ? 1 : 0 ).Append( ';' ).Append( Aggro_AttackBeyondPatrolLine.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).ToString();
    }
}
