/*
 * Keeps an editable text form of a component attribute's value while the user types, and writes it
 * back to the attribute on request. UpdateStringIntermediate accepts new text for int and float
 * values only if it can still grow into a number, and accepts it unconditionally for the other
 * supported types. ApplyStringToAttribute then replaces partial numbers such as "-" with "0" and
 * passes the text to the attribute's FromString. Any exception is logged rather than rethrown.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

public class EditableAsStringAttribute
{
    public IComponentAttribute attr;
    private string _translatedName;
    private string _strvalue;

    public EditableAsStringAttribute(IComponentAttribute aattr)
    {
        attr = aattr;
        _strvalue = StringConversion.ToString(attr.Data);
        _translatedName = null;
    }

    #region properties

    public string StringValue { get { return _strvalue; } }

    public string TranslatedName
    {
        get { return _translatedName; }
        set { _translatedName = value; }
    }

    #endregion properties

    public void ApplyStringToAttribute()
    {
        try
        {
            CompleteUnfinishedString();
            attr.FromString(_strvalue);
        }
        catch (System.Exception ex)
        {
            GameFlow.Log("ApplyAttribute():" + attr.Data.ToString() + "->" + ex.ToString());
        }
    }

    public void UpdateStringIntermediate(string newString)
    {
        // Enums are mapped to one name because their runtime type name is the specific enum type,
        // which no case would match.
        string type = attr.Data is Enum ? "System.Enum" : attr.Data.GetType().ToString();
        string validFloatPattern = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;

        switch (type)
        {
            case "System.Int32":
                // Partial input such as "" or "-" passes so typing can continue; "1-2" is rejected
                // and the old text kept.
                Regex intRegex = new Regex(@"^[-]?[0-9]*$");
                if (intRegex.IsMatch(newString))
                { _strvalue = newString; }
                break;
            case "System.Single":
                // "-3.", "." and "2.5" match, while "1.2.3" does not.
                Regex floatRegex = new Regex(@"^[-]?[0-9]*[" + validFloatPattern + @"]?[0-9]*$");
                if (floatRegex.IsMatch(newString))
                { _strvalue = newString; }
                break;
            case "System.String":
            case "System.Boolean":
            case "UnityEngine.Vector2":
            case "UnityEngine.Vector3":
            case "UnityEngine.Color":
            case "System.Enum":
                _strvalue = newString;
                break;
            // Any other value type is unsupported here and throws.
            default: throw new Exception("invalid type [" + type + "] in ObjectAttributesEditor.ValidateStringIntermediate");
        }
    }

    /// <summary>
    /// Text that is still only a sign or separator cannot be parsed, so it becomes "0". With a '.'
    /// separator, "-." becomes "0" but "3." is left as is.
    /// </summary>
    private void CompleteUnfinishedString()
    {
        string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; //decimalSeparator needs to be the locale one, and NOT the invariant one
        if (attr.Data.GetType() == typeof(int))
        {
            if (_strvalue == string.Empty || _strvalue == "-")
            { _strvalue = "0"; }
        }
        if (attr.Data.GetType() == typeof(float))
        {
            if (_strvalue == string.Empty || _strvalue == "-" || _strvalue == decimalSeparator || _strvalue == "-" + decimalSeparator)
            { _strvalue = "0"; }
        }
    }
}
