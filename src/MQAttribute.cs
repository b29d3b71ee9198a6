using System;

/// <summary>
/// Base marker for properties exposed as editable attributes. It may be applied once per property.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
public class MQAttribute : System.Attribute
{
  public MQAttribute() {
  }
}
