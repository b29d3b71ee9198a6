/*
 * Registers the player-facing named inputs with the InputController base, then builds the ordered
 * name list that the base class indexes by position. Each frame the base LateUpdate walks entries
 * 0 to Count-1, pairs _inputNames[i] with its dictionary entry and polls Input.GetButton with that
 * name, so every name added here must exist as a button in the project's input settings. The name
 * list has to be filled before base.Start, because its RegisterEnterKey searches that list for
 * "enter".
 */
using UnityEngine;
using System.Collections.Generic;

class PlayerInputController : InputController 
{
    // Use this for initialization
    public override void Start() 
    {
        // Dictionary.Add throws on a duplicate key, so each name may appear only once, and Start
        // must not run twice on the same component.
        _inputStates.Add("CoopMove", new InputStates(InputControllerDefines.InputStatesEnum.Pressed));
        _inputStates.Add("Jump", new InputStates(InputControllerDefines.InputStatesEnum.Pressed));
        // Horizontal and Vertical are also read as raw axes by the base GetDPad, which does not
        // use these states.
        _inputStates.Add("Horizontal", new InputStates(InputControllerDefines.InputStatesEnum.Pressed));
        _inputStates.Add("Vertical", new InputStates(InputControllerDefines.InputStatesEnum.Pressed));
        _inputStates.Add("TailMaze", new InputStates(InputControllerDefines.InputStatesEnum.Released));

        // Only the ability entries pass the extra 0.025f to InputStates; the others use its
        // one-argument form.
        _inputStates.Add("Ability01", new InputStates(InputControllerDefines.InputStatesEnum.Pressed, 0.025f));
        _inputStates.Add("Ability02", new InputStates(InputControllerDefines.InputStatesEnum.Pressed, 0.025f));
        _inputStates.Add("Ability03", new InputStates(InputControllerDefines.InputStatesEnum.Pressed, 0.025f));
        _inputStates.Add("Ability04", new InputStates(InputControllerDefines.InputStatesEnum.Pressed, 0.025f));
        _inputStates.Add("Ability05", new InputStates(InputControllerDefines.InputStatesEnum.Pressed, 0.025f));
        _inputStates.Add("Ability06", new InputStates(InputControllerDefines.InputStatesEnum.Pressed, 0.025f));

        _inputStates.Add("NextSpawnPoint", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("PrevSpawnPoint", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("DebugFPS", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("SlashCommand", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("Interaction", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("InteractionMac", new InputStates(InputControllerDefines.InputStatesEnum.Released));

        _inputStates.Add("SelectPartyMember01", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("SelectPartyMember02", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("SelectPartyMember03", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("SelectPartyMember04", new InputStates(InputControllerDefines.InputStatesEnum.Released));

        _inputStates.Add("QuickChat1", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuickChat2", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuickChat3", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuickChat4", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuickChat5", new InputStates(InputControllerDefines.InputStatesEnum.Released));

        _inputStates.Add("delay0", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("delay1", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("delay2", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("delay3", new InputStates(InputControllerDefines.InputStatesEnum.Released));

        _inputStates.Add("tolerance0", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("tolerance1", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("tolerance2", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("tolerance3", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("tolerance4", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("tolerance5", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("tolerance6", new InputStates(InputControllerDefines.InputStatesEnum.Released));

        // Enter is needed: RegisterEnterKey leaves _enterKeyPosInList at 0 when no name matches
        // "enter", which would give the first entry the base class's Enter handling, where Return
        // and Keypad Enter are read directly.
        _inputStates.Add("Enter", new InputStates(InputControllerDefines.InputStatesEnum.Released));

        _inputStates.Add("QuestTracker", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("FriendList", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("WorldMapMenu", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuestJournal", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        // AllowedInputOnBlock only accepts names already in _inputNames, so an input can be
        // exempted from blocking only after this Start has run.
        _inputStates.Add("Inventory", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        
        // Fill the order inputNames List
        foreach (KeyValuePair<string, InputStates> input in _inputStates) 
        {
            // _inputNames follows the dictionary's enumeration order, and RegisterEnterKey stores
            // the position of Enter in this list, so later lookups by index rely on both staying
            // in step.
            _inputNames.Add(input.Key);
        }

        // Called last so that RegisterEnterKey finds Enter in the completed list.
        base.Start();
    }
}
