using System;

/// <summary>
/// Base marker for fields exposed as editable attributes. It may be applied once per field.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
public class MQAttribute : System.Attribute
{
  public MQAttribute() {
  }
}
