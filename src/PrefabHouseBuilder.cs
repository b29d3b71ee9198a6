/*
 * Component that stores a level-editor map texture and a BuilderType category for a prefab.
 */
using UnityEngine;

[AddComponentMenu("PrefabInfos/PrefabHouseBuilder")]
public class PrefabHouseBuilder : MonoBehaviour
{
	public Texture2D TextureLevelEditorMap;
	public BuilderType Type;
	
	private PrefabHouseBuilder()
	{
	}
	
	public enum BuilderType
	{
		None,
		Building,
		HouseObject,
		DrawingTile
	}
}
