/*
 * Raises the local player's detection level while the effect is active. The effect only acts on
 * the slave whose name matches the local player's character. StatusEffectIn sends LaunchEtheral
 * true to the follow camera, sets DetectionLevel to 1 and plays ActiveSFX. StatusEffectOut sends
 * false, sets the level back to 0 and stops that sound.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/StatusEffects/DetectionStatusEffect")]
public class DetectionStatusEffect : StatusEffectController 
{
	protected override void StatusEffectIn()
	{
        if(_attachedTo != null)
		{
			SlaveController slave = _attachedTo.GetComponent<SlaveController>();
            if(slave && slave.CharacterName.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
            {
				if(GameFlow.PlayerController != null)
                {
					if(GameFlow.FollowCamObject != null)
					{
						// With DontRequireReceiver, SendMessage does not fail if the camera has no
						// LaunchEtheral handler.
						GameFlow.FollowCamObject.SendMessage("LaunchEtheral", true, SendMessageOptions.DontRequireReceiver);	
					}

					GameFlow.PlayerController.DetectionLevel = 1;
					
					if(_soundController != null)
					{
						_soundController.PlaySound(ActiveSFX, _attachedTo.transform,-1,true,1);
					}
                }
            }
        }
	}
	
	protected override void StatusEffectOut()
	{
        if(_attachedTo != null)
		{
			SlaveController slave = _attachedTo.GetComponent<SlaveController>();
            if(slave && slave.CharacterName.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
            {
				if(GameFlow.PlayerController != null)
                {
					if(GameFlow.FollowCamObject != null)
					{
						GameFlow.FollowCamObject.SendMessage("LaunchEtheral", false, SendMessageOptions.DontRequireReceiver);	
					}
					
					GameFlow.PlayerController.DetectionLevel = 0;
					
					if(_soundController != null)
					{
						_soundController.StopSoundByName(ActiveSFX);
					}
                }
            }
        }
    }
}
