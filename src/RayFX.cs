/// <summary>
/// Holds two radii and three angle fields; defines no behaviour.
/// </summary>
public class RayFX
{
	public float outerRadius = 2;
	public float innerRadius = 0;
	public float theta1;
	public float theta2;
	public float theta3;
}
