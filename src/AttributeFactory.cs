/*
 * Maps types to attribute classes and text to values. StringToObject parses the text of a saved
 * value for one of the supported T, using the invariant culture. CreateAttribute picks
 * AttributeEnum, AttributeArray or a constructed AttributeBase<T> for a System.Type, and the XML
 * loaders call it with the type read from each item.
 */
using System;
using System.Globalization;
using UnityEngine;

public class AttributeFactory
{
  public AttributeFactory()
  {
  }

  public static object StringToObject<T>(string value)
  {
    //let's make a simple if() else, since Convert.ToType() for this case, on few operations is the same.
    if(typeof(T) == typeof(int)) {
      // All numeric parses use the invariant culture, so text saved as 1.5 reads the same whatever
      // the machine's culture.
      return Convert.ToInt32(value, NumberFormatInfo.InvariantInfo);
    }
    else if(typeof(T) == typeof(double)) {
      return Convert.ToDouble(value, NumberFormatInfo.InvariantInfo);
    }
    else if(typeof(T) == typeof(float)) {
      return Convert.ToSingle(value, NumberFormatInfo.InvariantInfo);
    }
    else if(typeof(T) == typeof(string)) {
      return value;
    }
    else if(typeof(T) == typeof(bool)) {
      return Convert.ToBoolean(value, NumberFormatInfo.InvariantInfo);
    }
    else if(typeof(T) == typeof(UnityEngine.Vector2)) {
      // returning a vector here
      float[] values = AttributeBase<UnityEngine.Vector2>.GetValuesFromString(value);                    
      // A count other than the expected one logs a warning and returns null instead of a partial
      // vector.
      if(values.Length != 2) {
        Debug.LogWarning("string value of vector2 should have 2 values.");
        return null;
      }

      return new UnityEngine.Vector2(values[0], values[1] );
    }
    else if(typeof(T) == typeof(UnityEngine.Vector3)) {
      float[] values = AttributeBase<UnityEngine.Vector3>.GetValuesFromString(value);      
      if(values.Length != 3) {
        Debug.LogWarning("string value of vector3 should have 3 values.");
        return null;
      }
      return new UnityEngine.Vector3(
          values[0],
          values[1],
          values[2] );            
    }                      
    else if(typeof(T) == typeof(UnityEngine.Color)) {
      float[] values = AttributeBase<UnityEngine.Color>.GetValuesFromString(value);              
      if(values.Length != 4) {
        Debug.LogWarning("string value of color should have 3 values.");
        return null;
      }
      return new UnityEngine.Color(
          values[0],
          values[1],
          values[2],
          values[3] );      
    }     

    Debug.LogWarning(string.Format("StringToObject({0}), unsupported type conversion", value));
    // Any other T logs a warning and returns default(T), which is null for reference types such as
    // System.Enum or object.
    return default(T);    
  }

  public static IComponentAttribute CreateAttribute(string attributeName, System.Type type)
  {
    IComponentAttribute newAttr = null;
  
    // typeof(System.Enum) and typeof(System.Array) report IsEnum and IsArray as false, so they are
    // tested directly. These are the type names that AttributeEnum and AttributeArray write.
    if(type.IsEnum || type == typeof(System.Enum)) {
      newAttr = new AttributeEnum(attributeName);
    }
    else if(type.IsArray || type == typeof(System.Array)) {
      newAttr = new AttributeArray(attributeName);
    }
    else if(
            type == typeof(int) ||
            type == typeof(float) ||
            type == typeof(string) ||
            type == typeof(double) ||
            type == typeof(bool) ||
            type == typeof(UnityEngine.Vector2) ||
            type == typeof(UnityEngine.Vector3) ||
            type == typeof(UnityEngine.Color))
    {
      // create generic types class
      System.Type constructedType = typeof(AttributeBase<>).MakeGenericType(new System.Type[] { type });

      // create! instantiate this type and pass the name
      newAttr = (IComponentAttribute)System.Activator.CreateInstance(constructedType, attributeName);
    }

    // Other types, including plain classes and structs, get no attribute, and the caller receives
    // null after the warning.
    if(newAttr == null) {
      Debug.LogWarning(
          string.Format("AttributeFactory: Trying to create an unknown attribute type ({0})",
                        type.ToString())); 
    }
      
    return newAttr;
  }

  public static IComponentAttribute CreateAttribute(string attributeName, object value)
  {
    IComponentAttribute newAttr = null;
    // value must be non-null and of a supported type, otherwise GetType or the Data assignment
    // throws.
    newAttr = CreateAttribute(attributeName, value.GetType()); 
    
    newAttr.Data = value;

    return newAttr;
  }
}
