/*
 * Contract for a cloneable attribute holding an untyped value with its Type and accessor, parsable
 * from a string, round-tripped through XML nodes, with an editable flag.
 */
using System;
using System.Xml;

public interface IComponentAttribute : ICloneable
{
    object Data { get; set; }
    Type AttributeType { get; set; }
    DataComponentAccessor DataComponentAccessor { get; set; }

    void FromString(string strData);
    bool IsEditable();
    void SetEditable(bool val);
    XmlNode ToXmlNode(XmlDocument doc, XmlNode parent);
    void FromXmlNode(XmlNode node);
}
