/*
 * Converts booleans, numbers, strings and 2D or 3D vectors to and from culture-invariant text.
 * Vectors are written as "(x, y)" or "(x, y, z)", and FromString reads that same format.
 * FromString does not throw on a failed parse; it returns a zero vector or the type's default
 * value instead.
 */
using System;
using System.Globalization;
using UnityEngine;

public class StringConversion
{
    private static char[] _charactersArrayBeginEnd = new char[] { '(', ')' };
    private static string _vectorElementsSeparator = ", ";
    /// <summary>
    /// Invariant formatting keeps '.' as the decimal mark, so numbers never contain the comma that
    /// separates vector elements.
    /// </summary>
    private static NumberFormatInfo _numberFormatInfo = NumberFormatInfo.InvariantInfo;


    public static string ToString(bool value)
    {
        return value.ToString(_numberFormatInfo);
    }
    public static string ToString(Int32 value)
    {
        return value.ToString(_numberFormatInfo);
    }

    public static string ToString(Single value)
    {
        return value.ToString(_numberFormatInfo);
    }
    public static string ToString(Double value)
    {
        return value.ToString(_numberFormatInfo);
    }
    public static string ToString(string value)
    {
        return value.ToString(_numberFormatInfo);
    }
    /// <summary>
    /// For example, the vector (1.5, -2) becomes "(1.5, -2)".
    /// </summary>
    public static string ToString(UnityEngine.Vector2 value)
    {
        return '(' + value.x.ToString(_numberFormatInfo) + _vectorElementsSeparator
            + value.y.ToString(_numberFormatInfo) + ')';
    }
    public static string ToString(UnityEngine.Vector3 value)
    {
        return '(' + value.x.ToString(_numberFormatInfo) + _vectorElementsSeparator
            + value.y.ToString(_numberFormatInfo) + _vectorElementsSeparator
            + value.z.ToString(_numberFormatInfo) + ')';
    }
    /// <summary>
    /// Chooses the matching overload by the runtime type's full name; other types fall back to
    /// their own ToString. A null value fails at GetType.
    /// </summary>
    public static string ToString(System.Object value)
    {
        string TypeString = value.GetType().ToString();
        switch (TypeString)
        {
            case "System.Boolean":
                return ToString((bool)value);
            case "System.Int32":
                return ToString((Int32)value);
            case "System.Single":
                return ToString((Single)value);
            case "System.Double":
                return ToString((Double)value);
            case "System.String":
                return ToString((string)value);
            case "UnityEngine.Vector2, UnityEngine":
            case "UnityEngine.Vector2":
                return ToString((Vector2)value);
            case "UnityEngine.Vector3, UnityEngine":
            case "UnityEngine.Vector3":
                return ToString((Vector3)value);
            default:
                return value.ToString();
        }
    }
    /// <summary>
    /// Chooses the parse path by the full name of T; types not listed return default(T).
    /// </summary>
    public static T FromString<T>(string str)
    {
        string strtype = typeof(T).ToString();

        try
        {
            switch (strtype)
            {
                case "System.Boolean":
                case "System.Int32":
                case "System.Single":
                case "System.Double":
				case "System.String":
				case "System.Enum":
					// Convert.ChangeType parses with the invariant format; for example "1.5" read
					// as Single gives 1.5.
					return (T)System.Convert.ChangeType (str, typeof(T), _numberFormatInfo);
                case "UnityEngine.Vector2, UnityEngine":
                case "UnityEngine.Vector2":
                    // Trims the parentheses, then splits on both ',' and ' ' with empty entries
                    // removed, which turns "(1.5, -2)" into "1.5" and "-2". Any parts beyond the
                    // first two are ignored.
                    str = str.Trim(_charactersArrayBeginEnd);
                    string[] partsVector2 = str.Split(_vectorElementsSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    return (T)(System.Object)(new Vector2
                        (FromString<Single>(partsVector2[0]),
                        FromString<Single>(partsVector2[1])));
                case "UnityEngine.Vector3, UnityEngine":
                case "UnityEngine.Vector3":
                    str = str.Trim(_charactersArrayBeginEnd);
                    string[] partsVector3 = str.Split(_vectorElementsSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    return (T)(System.Object)(new Vector3
                        (FromString<Single>(partsVector3[0]),
                        FromString<Single>(partsVector3[1]),
                        FromString<Single>(partsVector3[2])));
            }
        }
        catch
        {
            // A parse failure, including too few parts, gives a zero vector for vector types;
            // other types fall through to default(T).
            switch (strtype)
            {
                
                case "UnityEngine.Vector2, UnityEngine":
                case "UnityEngine.Vector2":
                    return (T)(System.Object)(new Vector2());
                case "UnityEngine.Vector3, UnityEngine":
                case "UnityEngine.Vector3":
                    return (T)(System.Object)(new Vector3());
            }
        }
        return default(T);
    }
}	
