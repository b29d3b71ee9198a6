/*
 * Freezes a character. It loads the ice cube prefab named by IceCubePrefab through the asset
 * bundle manager and attaches it to the character's visual. For the local player it also moves the
 * state machine to StateFreeze. StatusEffectOut returns the local player to StateIdle and sets
 * ToDestroy on the spawned cube so FreezingIceCubeController plays its death animation. _finished
 * tells the download callback whether the effect has already ended.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/StatusEffects/FreezingStatusEffect")]
public class FreezingStatusEffect : StatusEffectController 
{
	public string IceCubePrefab;
	
    bool _finished = true;
	FreezingIceCubeController _freezingIceCubeController;
	
	protected override void StatusEffectIn()
	{
		_freezingIceCubeController = null;

        if(_attachedTo != null)
		{
			SlaveController slave = _attachedTo.GetComponent<SlaveController>();
			if(slave)
			{
                _finished = false;
				
				if(!string.IsNullOrEmpty(IceCubePrefab))
				{
					GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
						delegate(string namePrefab, object data){
							// The download may finish after StatusEffectOut. In that case
							// _finished stops a cube from being spawned for an effect that is
							// over.
							if(_finished) return;
							
							SlaveController sc = _attachedTo.GetComponent<SlaveController>();
							if(sc)
							{
								GameObject freeze = (GameObject) Instantiate(GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(namePrefab));
								if(freeze != null)
								{
									freeze.transform.parent = sc.GetVisual().transform;
									
									freeze.transform.localPosition = new Vector3();
									freeze.transform.localScale = sc.transform.localScale;
									// Turns the cube 90 degrees about Y, or the other way when the
									// copied scale is mirrored: a localScale.x of -1 gives -90.
									freeze.transform.localEulerAngles = new Vector3(0,90 /* angle */ * Mathf.Sign(freeze.transform.localScale.x),0);
									
									_freezingIceCubeController = freeze.GetComponent<FreezingIceCubeController>();
									_freezingIceCubeController.SlaveAnimationController = _attachedTo.GetComponent<AnimationController>();
								}
							}		
						}
					,null,IceCubePrefab,false);
				}
				
				if(GameFlow.PlayerController != null && slave.CharacterName == GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
				{
					StateMachine stateMachine = GameFlow.PlayerController.gameObject.GetComponent<StateMachine>();
					stateMachine.ChangeState(typeof(StateFreeze));
				}
			}
        }
	}

    protected override void StatusEffectOut()
	{
        // Set first so that any download callback still pending is ignored from here on.
        _finished = true;

		if(_attachedTo != null)
		{
			SlaveController slave = _attachedTo.GetComponent<SlaveController>();
            if(slave && GameFlow.PlayerController != null && slave.CharacterName == GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
            {
                StateMachine stateMachine = GameFlow.PlayerController.gameObject.GetComponent<StateMachine>();
			    stateMachine.ChangeState(typeof(StateIdle));
            }
        }
		
		if(_freezingIceCubeController != null)
		{
			_freezingIceCubeController.ToDestroy = true;
		}
    }
}
