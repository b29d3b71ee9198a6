/*
 * Turns a System.Array attribute into an XML item whose children each hold one element, and turns
 * that XML back into an array. ToXmlNode writes each element's runtime type and text under its
 * index. FromXmlNode rebuilds each child through AttributeFactory and the child's own FromXmlNode,
 * then packs the results into a new array.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class AttributeArray : AttributeBase<System.Array>
{
    public AttributeArray(string name):base(name) {
    }

    public override XmlNode ToXmlNode(XmlDocument doc, XmlNode parent) {
    	// A null array produces no node at all, so nothing is written for it.
    	if(_value == null) {
    		return null;
    	}
    	
        XmlElement entityElement = doc.CreateElement("item");

        XmlAttribute nameAttribute = doc.CreateAttribute("name");
        nameAttribute.Value = _name;
        entityElement.Attributes.Append(nameAttribute);

        XmlAttribute typeAttribute = doc.CreateAttribute("type");
        // This fixed type name makes AttributeFactory.CreateAttribute pick AttributeArray again
        // when the item is loaded.
        typeAttribute.Value = "System.Array";
        entityElement.Attributes.Append(typeAttribute);
    	
    	if (_value.Length == 0)
    		return entityElement;

    	int i=0;
    	foreach(object go in _value) {
    	        XmlElement subEntityElement = doc.CreateElement("SubElement");

        		XmlAttribute nameAttribute0 = doc.CreateAttribute("name");
        		// Children are named by their position, so an int[] {4, 7} gives SubElements named
        		// 0 and 1, each with type System.Int32.
        		nameAttribute0.Value = i.ToString();
        		subEntityElement.Attributes.Append(nameAttribute0);

        		XmlAttribute typeAttribute0 = doc.CreateAttribute("type");
        		typeAttribute0.Value = go.GetType().ToString();
        		// Unity types get ", UnityEngine" appended, as AttributeBase writes them, so that
        		// Type.GetType finds them on load.
        		if(typeAttribute0.Value.Contains("UnityEngine.")) {
        			typeAttribute0.Value += ", UnityEngine";
        		}
        		subEntityElement.Attributes.Append(typeAttribute0);

        		subEntityElement.InnerText = go.ToString();
        		entityElement.AppendChild(subEntityElement);
        	i++;
    	}
    	return entityElement;
    }
    
	public override void FromXmlNode(XmlNode node) {
		_name = node.Attributes.GetNamedItem("name").Value;
		List<IComponentAttribute> loadedAttributes = new List<IComponentAttribute>();		
		Type typeFound = Type.GetType(string.Empty);
		foreach(XmlNode childNode in node.ChildNodes) {
			XmlAttributeCollection attribute = childNode.Attributes;
			string attributeName = attribute.GetNamedItem("name").Value;
			string attributeTypeString = attribute.GetNamedItem("type").Value;
			Type attributeType = Type.GetType(attributeTypeString);
				
			IComponentAttribute arrayAttribute = AttributeFactory.CreateAttribute(attributeName, attributeType);			
			arrayAttribute.FromXmlNode(childNode);
			loadedAttributes.Add(arrayAttribute);	
			typeFound = arrayAttribute.Data.GetType();
		}
	
		if(loadedAttributes.Count > 0) {
			// The element type comes from the last child's loaded Data, so children of type
			// System.Int32 with text 4 and 7 give an int[] {4, 7}. With no children, _value is
			// left as it was.
			Array valueArray = Array.CreateInstance(typeFound, loadedAttributes.Count);		
			int i=0;
			foreach(IComponentAttribute attr in loadedAttributes) {
				valueArray.SetValue(attr.Data, i++);
			}
			_value = valueArray;
		}

	 }
}
