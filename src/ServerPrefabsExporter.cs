using System.Collections.Generic;

[UnityEngine.AddComponentMenu("Miscellaneous/ServerPrefabsExporter")]
public class ServerPrefabsExporter : UnityEngine.MonoBehaviour 
{
	/// <summary>
	/// Lists of prefabs names
	/// </summary>
	public List<string> Enemies;
	public List<string> Hazards;
	public List<string> Projectiles;
}
