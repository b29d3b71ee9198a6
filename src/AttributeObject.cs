/*
 * Saves an arbitrary object as an item whose children are its public fields. Each field is written
 * by the attribute that AttributeFactory creates for the field's type. Loading creates a fresh
 * instance of the saved type with its parameterless constructor. It then copies each child back
 * into the field of the same name.
 */
using System;
using System.Xml;
using System.Reflection;

public class AttributeObject : AttributeBase<object> 
{

	public AttributeObject(string name): base(name)
	{
	}

	public override XmlNode ToXmlNode(XmlDocument doc, XmlNode parent) {
    	if(_value == null) {
    		return null;
    	}
    	
        XmlElement entityElement = doc.CreateElement("item");

        XmlAttribute nameAttribute = doc.CreateAttribute("name");
        nameAttribute.Value = _name;
        entityElement.Attributes.Append(nameAttribute);

        XmlAttribute typeAttribute = doc.CreateAttribute("type");
        typeAttribute.Value = _value.GetType().ToString();
        entityElement.Attributes.Append(typeAttribute);
        
        FieldInfo[] fields = _value.GetType().GetFields();
        foreach(FieldInfo field in fields) {
            IComponentAttribute attr = AttributeFactory.CreateAttribute(field.Name, field.FieldType);
            attr.Data = field.GetValue(_value); 
			// The accessor is passed on, so a child that reads prefab values through it finds the
			// same one.
			attr.DataComponentAccessor = this.DataComponentAccessor;
            entityElement.AppendChild( attr.ToXmlNode( doc, entityElement ));
        }
 
        return entityElement;
    }
    
    public override void FromXmlNode(XmlNode node) {
        _name = node.Attributes.GetNamedItem("name").Value;
        string typeToLoad = node.Attributes.GetNamedItem("type").Value;
        
        Type valueType = Type.GetType(typeToLoad);
        // A type that cannot be resolved leaves the attribute's value unchanged.
        if(valueType == null) {
        	return;
        }

        try {
        	// This needs a public parameterless constructor. On failure the error is logged and
        	// _value keeps what it held before.
        	_value = Activator.CreateInstance(valueType);
        }
        catch {
        	UnityEngine.Debug.LogError("Could not create instance of type: " + valueType.ToString());
        }
        
        if(_value == null) {
        	return;
        }
        	
        FieldInfo[] fields = _value.GetType().GetFields();
    	foreach(XmlNode childNode in node.ChildNodes) {
			XmlAttributeCollection attribute = childNode.Attributes;
    		string attributeName = attribute.GetNamedItem("name").Value;

    		FieldInfo findField = null;
    		// Child items are matched to fields by exact name, and items that name no field are
    		// skipped.
    		foreach(FieldInfo i in fields) {
    			if(i.Name == attributeName) {
    				findField = i;
    				break;
    			}
    		}
    				
	    	if(findField != null) {
	    		string attributeTypeString = attribute.GetNamedItem("type").Value;
				Type attributeType = Type.GetType(attributeTypeString);
				
				IComponentAttribute arrayAttribute = AttributeFactory.CreateAttribute(attributeName, attributeType);			
				arrayAttribute.FromXmlNode(childNode);
								
				try {
					// A value that cannot be stored in the field is logged, and the remaining
					// fields still load.
					findField.SetValue(_value, arrayAttribute.Data);
				}
				catch {
					UnityEngine.Debug.LogError("Could not parse value: " + arrayAttribute.Data.ToString());
				}	    		
	    	}
    	}
    }
}
