/*
 * Holds one named, typed value of an editable component attribute and moves it between that value
 * and an XML item element or plain text. The value sits in _value as T, and Data exposes it
 * untyped, casting on set. ToXmlNode writes the name, runtime type and text. FromXmlNode reads
 * them back through AttributeFactory.StringToObject. The enum, array and object attribute classes
 * override both methods.
 */
using System;
using System.Xml;
using System.Globalization;
using UnityEngine;
using System.Collections.Generic;

public class AttributeBase<T> : ICloneable, IComponentAttribute
{
    protected T _value;
    protected string _name;
    /// <summary>
    /// When this equals typeof(MQAttributeSerializePrefabValue), ToXmlNode saves the value held by
    /// the accessor's SerializePrefabValueAttributes instead of _value.
    /// </summary>
    protected System.Type _attributeType;
    protected DataComponentAccessor _dataComponentAccessor;
    protected bool _editable = true;

    public AttributeBase(string name)
    {
        _name = name;        
    }

    public System.Type AttributeType {
        get {
            return _attributeType;
        }
        set {
            _attributeType = value;
        }
    }
    
    public object Data {
        get {
            return _value;
        }
        set {
            // The cast throws InvalidCastException when the value is not a T, and assigning null
            // to a value-type T throws as well.
            _value = (T)value;
        }
    }

    public DataComponentAccessor DataComponentAccessor
    {
        get
        {
            return _dataComponentAccessor;
        }
        set
        {
            _dataComponentAccessor = value;
        }
    }
    public bool IsEditable()
    {
        return _editable;
    }

    public void SetEditable(bool val)
    {
        _editable = val;
    }

    public object Clone()
    {   
        // the copy is of the attribute's own class (AttributeEnum, AttributeArray...), which writes and reads it
        AttributeBase<T> newValue = (AttributeBase<T>)Activator.CreateInstance(GetType(), _name);
        newValue.Data = this.Data;
        return newValue;
    }

    // FromString
    public virtual void FromString(string strData)
    {
        // Read as FromXmlNode reads a saved value (invariant culture, vectors and colours too); text that
        // is no T throws and the value stays.
        _value = (T)AttributeFactory.StringToObject<T>(strData);
    }
    
    // toXmlNode
    public virtual XmlNode ToXmlNode(XmlDocument doc, XmlNode parent)
    {
        XmlElement entityElement = doc.CreateElement("item");

        XmlAttribute nameAttribute = doc.CreateAttribute("name");
        nameAttribute.Value = _name;
        entityElement.Attributes.Append(nameAttribute);

        XmlAttribute typeAttribute = doc.CreateAttribute("type");
        // _value must not be null here, because its runtime type names the item.
        typeAttribute.Value = _value.GetType().ToString();
	    if(typeAttribute.Value.Contains ("UnityEngine.")){
            typeAttribute.Value += ", UnityEngine";
        }       
        entityElement.Attributes.Append(typeAttribute);

        if ( this.AttributeType == typeof(MQAttributeSerializePrefabValue) )
        {
            Dictionary<string, IComponentAttribute> serializePrefabValueAttributes = _dataComponentAccessor.SerializePrefabValueAttributes;
            // The accessor must be set and must hold an entry under this attribute's name,
            // otherwise the lookup throws.
            entityElement.InnerText = StringConversion.ToString( serializePrefabValueAttributes[_name].Data );
        }
        else
        {
            entityElement.InnerText = StringConversion.ToString(_value);
        }       
        return entityElement;
    }
    
    // FromXmlNode
    public virtual void FromXmlNode(XmlNode node)
    {
        _name = node.Attributes.GetNamedItem("name").Value;
        _value = (T)AttributeFactory.StringToObject<T>(node.InnerText);
    }
    
    public static float[] GetValuesFromString(string strData)
    {
        // remove the rgba thing
        strData = strData.Replace("RGBA", string.Empty);

        char[] charsToTrim = {'(', ')'};
        string[] delimStr = {", "};
        // A Color string RGBA(1.000, 0.500, 0.000, 1.000) becomes 1.000, 0.500, 0.000, 1.000 after
        // the replace and the trim, then splits into the four floats 1, 0.5, 0 and 1. The
        // separator must be a comma followed by a space.
        strData = strData.Trim(charsToTrim);

        string[] data = strData.Split(delimStr, StringSplitOptions.RemoveEmptyEntries);

        float[] valuesFound = new float[data.Length];

        int idx=0;
        foreach(string word in data)
        {
            valuesFound[idx] = Convert.ToSingle(word, NumberFormatInfo.InvariantInfo);
            idx++;
        }
        return valuesFound;
    }
}
