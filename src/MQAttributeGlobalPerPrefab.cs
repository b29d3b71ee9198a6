using System;

/// <summary>  Attribute is global for all instances of this Prefab.
/// So if one is changed all are changed.
/// </summary>  
[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
public class MQAttributeGlobalPerPrefab : MQAttribute
{
  /// <summary>
  /// Applies once per field and covers all instances of the prefab.
  /// </summary>
  public MQAttributeGlobalPerPrefab()
  {
  }
}
