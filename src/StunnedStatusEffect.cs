/*
 * Stun effect controller that, on top of the base entry and exit behaviour, blocks the local
 * player's input while it is attached to that player's own SlaveController and unblocks it on
 * exit. The character name comparison decides whether the stunned character is the local player;
 * stuns on other characters only run the base behaviour.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/StatusEffects/StunnedStatusEffect")]
public class StunnedStatusEffect : StatusEffectController
{
    protected override void StatusEffectIn()
    {
        base.StatusEffectIn();
        if (_attachedTo != null)
        {
            SlaveController slaveController = _attachedTo.GetComponent<SlaveController>();
            if (slaveController && slaveController.CharacterName.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name) && GameFlow.PlayerController != null)
            {
                InputController inputController = GameFlow.PlayerController.gameObject.GetComponent<InputController>();
                // Passing this names the stun as the source of the block, and StatusEffectOut
                // passes the same object to lift it.
                inputController.BlockInput(true, this);
            }
        }
    }
    protected override void StatusEffectOut()
    {
        base.StatusEffectOut();
        if (_attachedTo != null)
        {
            SlaveController slaveController = _attachedTo.GetComponent<SlaveController>();
            if (slaveController && slaveController.CharacterName.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name) && GameFlow.PlayerController != null)
            {
                InputController inputController = GameFlow.PlayerController.gameObject.GetComponent<InputController>();
                inputController.BlockInput(false, this);
            }
        }
    }
}
