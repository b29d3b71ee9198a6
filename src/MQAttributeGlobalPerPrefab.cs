using System;

/// <summary>  Attribute is global for all instances of this Prefab.
/// So if one is changed all are changed.
/// </summary>  
[System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
public class MQAttributeGlobalPerPrefab : MQAttribute
{
  /// <summary>
  /// Applies once per property and covers all instances of the prefab.
  /// </summary>
  public MQAttributeGlobalPerPrefab()
  {
  }
}
