/// <summary>
/// Marks an editable field whose value stays constant.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
public class MQConstant : MQAttribute
{
  public MQConstant()
  {
  }
}
