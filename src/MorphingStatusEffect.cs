/*
 * Turns a character into a morph form and back. StatusEffectIn asks GameFlow.MorphingManager for
 * the morph named by PrefabFrom. Half a second after the effect starts, StatusEffectLoop applies
 * it through ApplyCurrentMorph, which changes the visual, name tag and shadow and, for the local
 * player, the help display and quick slots. RemoveCurrentMorph reverts it. _morphName,
 * MorphApplied and _killMe record what is already done, so repeated passes and removals do not
 * redo it.
 */
using UnityEngine;
using A2m.Server;

[AddComponentMenu("GameObjects/StatusEffects/MorphingStatusEffect")]
public class MorphingStatusEffect : StatusEffectController 
{
    private const float MORPH_HELP_DISPLAY_TIME = 2.5f;
	
	private bool MorphApplied = false;
	
	private GameObject _useMorph = null;
	private GameObject _lastMorph = null;
    private bool _killMe = false;
	private string _morphName = string.Empty;
	
    protected override void StatusEffectIn()
	{
		if(PrefabFrom == null)
		{
            return;
		}
		
        _lastMorph = _useMorph;
        _useMorph = GameFlow.MorphingManager.SetCurrentMorph(this, _attachedTo, PrefabFrom);
	}
	
	protected override void StatusEffectLoop()
	{
		if(GameFlow.MorphingManager.Reapply)
		{
			// Whichever instance reads the manager flag first clears it, so only that instance is
			// reset by it.
			MorphApplied = false;
			GameFlow.MorphingManager.Reapply = false;
		}
        if(_attachedTo == null)
            return;
        SlaveController slave = _attachedTo.GetComponent<SlaveController>();
        if(slave != null && slave.ReapplyMorph())
		{
			MorphApplied = false;	
            slave.MorphReapplied();
		}
        if(slave == GameFlow.SlaveController)
        {
            // Releasing either Shift key ends the local player's morph unless a text field has
            // focus. The loop then returns without calling the base loop.
            if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
            {
                if (GameGlobals.FocusTextField == null)
                {
                    RemoveCurrentMorph(slave, true);
                    GameFlow.HUDWindow.ClearTargeting();
                    return;
                }
            }
        }
		
        if(!MorphApplied && Time.time - _effectStartTime > 0.5f && _effectStartTime != -1)
		{
			SlaveController s = GetComponent<SlaveController>();
			string morphForm = PrefabFrom.ToString();
            // A form that is already applied is not applied again. A different form is applied
            // only if the morph or the slave changed; otherwise it is just marked applied.
            if(!morphForm.Equals(_morphName))
            {
				if((_lastMorph != _useMorph) || (slave != s))
				{
					_morphName = morphForm;
					ApplyCurrentMorph(morphForm);
				}
				else
				{
					MorphApplied = true;
				}
            }
            else
            {
			    MorphApplied = true;
            }
		}

		base.StatusEffectLoop();
	}
	
	protected override void StatusEffectOut()
	{
		if(_attachedTo != null)
		{
            RemoveCurrentMorph(null, false);
		}
	}
    public void RemoveCurrentMorph(SlaveController sc, bool notify)
    {
        // With no attached character, a notify request only sends an empty morph event under sc's
        // name.
        if (_attachedTo == null)
        {
            if (notify && sc != null)
            {
                AvatarSyncEventGenerator generator = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
                generator.GenerateMorphingEvent(0f, string.Empty, sc.CharacterName);
            }
            return;
        }
        SlaveController slave = _attachedTo.GetComponent<SlaveController>();
        if (slave == null)
            return;
		
		bool isInRoom = GameFlow.RoomManager.UserIsInRoom(slave.CharacterName); 
			
        if (GameFlow.HUDWindow == null || !isInRoom)
        {
            return;
        }
        // _killMe limits the name tag reset and the morph event to once.
        if (!_killMe)
            slave.ResetNameTag(true);

        // The notify path only sends the empty morph event and shows the shadow. It leaves the
        // fields set, so the later StatusEffectOut call, which passes notify false, still resets
        // the visual and clears the morph.
        if (notify)
        {
			CharacterLightData info = GameGlobals.CharacterInfos.AvatarsInfos[slave.CharacterName];
            if (info == null)
                return;
			
            if (!_killMe)
            {
                AvatarSyncEventGenerator generator = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
                generator.GenerateMorphingEvent(0f, string.Empty, slave.CharacterName);
                slave.ForceHideShadow(false);
                _killMe = true;
            }
        }
        else
        {
            slave.ForceHideShadow(false);
            if (slave == GameFlow.SlaveController)
            {
                GameFlow.MorphingManager.DisableMorphHelpDisplay();
                GameFlow.HUDWindow.ResetQuickSlots();
            }
            slave.ChangeVisual(false, "None", true);
            GameFlow.RoomManager.UpdateNameTag(slave);
			
            GameFlow.MorphingManager.ClearCurrentMorph(_attachedTo);
			_morphName = string.Empty;
            _useMorph = null;
            // Clearing _attachedTo makes later calls return at the first check.
            _attachedTo = null;
        }
    }

    private void ApplyCurrentMorph(string morphForm)
    {
        if (_attachedTo == null)
            return;
        // Marked applied before the slave check, so a missing slave is not retried every frame.
        MorphApplied = true;

        SlaveController slave = _attachedTo.GetComponent<SlaveController>();
        PlayerController controller = _attachedTo.GetComponent<PlayerController>();
        if (slave == null)
            return;

        _lastMorph = _useMorph;
        bool loadMorph = true;
        // Null, empty and "None" all mean no morph: loadMorph is false and the visual is changed
        // to "None".
        if (morphForm == null || morphForm.Equals("None") || morphForm.Equals(string.Empty))
        {
            loadMorph = false;
            morphForm = "None";
            slave.ForceHideShadow(false);
            if (slave == GameFlow.SlaveController)
            {
                GameFlow.MorphingManager.DisableMorphHelpDisplay();
                GameFlow.HUDWindow.ResetQuickSlots();
            }
        }
        slave.ResetNameTag(true);
        slave.ResetGadgetDictionary();

        // A PlayerController on the object takes the visual change with false as the last
        // argument. Other characters go through the slave with true.
        if (controller != null)
        {
            controller.ChangeVisual(loadMorph, morphForm, false);
        }
        else
        {
            slave.ChangeVisual(loadMorph, morphForm, true);
        }
        GameFlow.RoomManager.UpdateNameTag(slave);
        slave.ForceHideShadow(true);
        if (slave.CharacterName == GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
        {
            // While the inventory is open, the help display and quick slots are left unchanged.
            if(GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.Inventory))
                return;
            GameFlow.MorphingManager.EnableMorphHelpDisplay();

            GameObject morphObject = GameFlow.MorphingManager.GetMorphObject(morphForm);
            Texture2D[] icons = null;
            GameObject[] abilities = null;
            // Without a morph object or ToolBelt, SwapQuickSlots gets null icons and abilities.
            if (morphObject != null)
            {
                ToolBelt belt = morphObject.GetComponent<ToolBelt>();
                if (belt != null)
                {
                    icons = belt.slotIcons;
                    abilities = belt.Abilities;
                }
            }
            GameFlow.HUDWindow.SwapQuickSlots(abilities, icons);
        }    
    }
}
