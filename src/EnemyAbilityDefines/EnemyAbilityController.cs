using UnityEngine;
using EnemyAbilityDefines;

/// <summary>
/// Enemy ability controller
/// 
/// This class is responsable to manage enemy abilities.
/// </summary>

public class EnemyAbilityController : MonoBehaviour {
	public ActionsInfos[] Actions;	
}

namespace EnemyAbilityDefines {
	[System.Serializable]
	public class ActionsInfos {
		public string Name;
		public AnimationClip Anim;
		public WrapMode Wrapping;
		public TypeAsset[] SFXs;
		public TypeAsset[] FXs;
	}
	
	[System.Serializable]
	public class TypeAsset {
		public AIDefines.EnemyType TypeName;
		public string Asset;
	}

}
