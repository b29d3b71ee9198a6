using System;

/// <summary>
/// Marks a property as one of the prefab download attributes.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
public class MQAttributePrefabDownload : MQAttribute
{
  public MQAttributePrefabDownload()
  {
  }
}
