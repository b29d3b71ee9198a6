using System;
using System.Xml;

/// <summary>
/// Saves enums with type "System.Enum" so that the factory picks this class, and keeps the real
/// enum type in specificType.
/// </summary>
public class AttributeEnum : AttributeBase<System.Enum>
{

    public AttributeEnum(string name) : base(name)
    {
    }
    
    public override XmlNode ToXmlNode(XmlDocument doc, XmlNode parent)
    {
        XmlElement entityElement = doc.CreateElement("item");

        XmlAttribute nameAttribute = doc.CreateAttribute("name");
        nameAttribute.Value = _name;
        entityElement.Attributes.Append(nameAttribute);

        XmlAttribute typeAttribute = doc.CreateAttribute("type");
        // setting the type as a System.Enum
        typeAttribute.Value = "System.Enum";
        entityElement.Attributes.Append(typeAttribute);

        // A value that loaded as null (a member renamed since) is saved with no specificType,
        // which FromXmlNode reads back as no value.
        if (_value == null)
        {
            return entityElement;
        }

        // setting the specifict type Name
        XmlAttribute specificTypeAttribute = doc.CreateAttribute("specificType");
        specificTypeAttribute.Value = _value.GetType().ToString();
	if(specificTypeAttribute.Value.Contains ("UnityEngine.")){
            specificTypeAttribute.Value += ", UnityEngine";
        }       
        entityElement.Attributes.Append(specificTypeAttribute);

        entityElement.InnerText = _value.ToString();
        return entityElement;
    }
    
    public override void FromXmlNode(XmlNode node)
    {
        _name = node.Attributes.GetNamedItem("name").Value;
        XmlNode specificTypeNameNode = node.Attributes.GetNamedItem("specificType");
        // Without specificType, _value keeps whatever it held before.
        if ( specificTypeNameNode != null )
        {
            string typeName = specificTypeNameNode.Value;
            string enumValue = node.InnerText;
            Type enumType = Type.GetType(typeName);
            // Enum.IsDefined checks the name exactly, so a renamed or missing member loads as null
            // rather than throwing.
            _value = ParseName( enumType, enumValue );
        }
    }

    // The attributes panel's text, read by name as a saved value is; a name that is no member throws,
    // as a mistyped number does, and the value stays.
    public override void FromString(string strData)
    {
        _value = ParseName( _value.GetType(), strData ) ?? throw new ArgumentException( strData + " is no " + _value.GetType() );
    }

    static Enum ParseName(Type enumType, string enumValue)
    {
        if ( enumType != null && Enum.IsDefined( enumType, enumValue ) )
        {
            return (Enum)Enum.Parse( enumType, enumValue );
        }
        return null;
    }
}
