using System;

/// <summary>
/// Marks a field as one of the prefab download attributes.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
public class MQAttributePrefabDownload : MQAttribute
{
  public MQAttributePrefabDownload()
  {
  }
}
