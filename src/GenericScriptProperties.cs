/*
 * Holds three behavior names, an aware-behavior duration and two health-regeneration integers for
 * a script-driven AI. It converts them to and from a ';'-separated string. The string constructor
 * reads fields in exactly the order ToString writes them.
 */
using System;
using System.Text;
using System.Globalization;

public class GenericScriptProperties : AiProperties 
{
    public string genericScript_AttackBehavior;
    public string genericScript_AwareBehavior;
    public string genericScript_UnawareBehavior;
    public float genericScript_AwareBehaviorDuration;
    public int genericScript_HealthRegenerationAmount;
    public int genericScript_HealthRegenerationFrequency;

    public GenericScriptProperties( string genericScript_AttackBehavior, string genericScript_AwareBehavior, string genericScript_UnawareBehavior, float genericScript_AwareBehaviorDuration, int genericScript_HealthRegenerationAmount,
        int genericScript_HealthRegenerationFrequency )
    {
        this.genericScript_AttackBehavior = genericScript_AttackBehavior;
        
        this.genericScript_AwareBehavior = genericScript_AwareBehavior;
        
        this.genericScript_UnawareBehavior = genericScript_UnawareBehavior;

        this.genericScript_AwareBehaviorDuration = genericScript_AwareBehaviorDuration;
        
        this.genericScript_HealthRegenerationAmount = genericScript_HealthRegenerationAmount;

        this.genericScript_HealthRegenerationFrequency = genericScript_HealthRegenerationFrequency;
    }

    /// <summary>
    /// Reads the first six fields by position and ignores any extra ones. Fewer than six fields
    /// throw IndexOutOfRangeException, and a non-numeric number field throws FormatException.
    /// Example: "Attack;Aware;Idle;2.5;10;3;" gives duration 2.5, amount 10 and frequency 3.
    /// </summary>
    public GenericScriptProperties( string str )
    {
        string[] fields = str.Split( ';' );

        int i = 0;

        // Names are taken verbatim. A name containing ';' would split into two fields and shift
        // every later value.
        genericScript_AttackBehavior = fields[i++];

        genericScript_AwareBehavior = fields[i++];

        genericScript_UnawareBehavior = fields[i++];

        genericScript_AwareBehaviorDuration = float.Parse( fields[i++], CultureInfo.InvariantCulture );

        // int.Parse rejects decimals, so "10.0" throws FormatException.
        genericScript_HealthRegenerationAmount = int.Parse( fields[i++], CultureInfo.InvariantCulture );

        genericScript_HealthRegenerationFrequency = int.Parse( fields[i++], CultureInfo.InvariantCulture );
    }

    public override string ToString()
    {
        // The numbers are appended with invariant culture, so the float comes out as "1.5" under any
        // culture and float.Parse with invariant culture reads it back as 1.5.
        // The trailing ';' adds an empty last field, which the parser ignores.
        return new StringBuilder().Append( genericScript_AttackBehavior ).Append( ';' ).Append( genericScript_AwareBehavior ).Append( ';' ).Append( genericScript_UnawareBehavior ).Append( ';' )
            .Append( genericScript_AwareBehaviorDuration.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( genericScript_HealthRegenerationAmount.ToString( CultureInfo.InvariantCulture ) ).Append( ';' ).Append( genericScript_HealthRegenerationFrequency.ToString( CultureInfo.InvariantCulture ) ).Append( ';' )
            .ToString();
    }
}
