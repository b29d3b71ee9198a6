using System;

/// <summary> Attribute is a copy of another attribute named MQAttributePrefabValue
/// (which means, it is the initial state of that attribute inside the prefab)
/// and will be serialized in the level.
/// Additional property of the attribute (like if Unity has a limitation on MaterialColor attribute)
/// </summary>  
[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
public class MQAttributeSerializePrefabValue : MQAttribute
{
  /// <summary>
  /// AttributeBase.ToXmlNode checks for this type and writes the matching accessor value in place
  /// of its own.
  /// </summary>
  public MQAttributeSerializePrefabValue()
  {
  }
}
