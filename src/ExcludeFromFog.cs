/*
 * Empty component whose only content is a menu entry under PrefabInfos.
 */
using UnityEngine;

[AddComponentMenu("PrefabInfos/ExcludeFromFog")]
public class ExcludeFromFog: MonoBehaviour{
	public ExcludeFromFog(){}
}
