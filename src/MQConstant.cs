/// <summary>
/// Marks an editable property whose value stays constant.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
public class MQConstant : MQAttribute
{
  public MQConstant()
  {
  }
}
