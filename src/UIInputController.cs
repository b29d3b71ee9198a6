/*
 * Registers the smaller set of named inputs used for UI and fills the ordered name list before
 * handing over to the base Start, so the base LateUpdate can pair each position in _inputNames
 * with its dictionary entry. Every name added must be a button defined in the project's input
 * settings.
 */
using UnityEngine;
using System.Collections.Generic;

class UIInputController : InputController 
{
    // Use this for initialization
    public override void Start() 
    {
        _inputStates.Add("Horizontal", new InputStates(InputControllerDefines.InputStatesEnum.Pressed));
        // Only Vertical passes the extra 0.025f here, whereas the player controller passes it only
        // for the ability entries.
        _inputStates.Add("Vertical", new InputStates(InputControllerDefines.InputStatesEnum.Pressed, 0.025f));

        // Enter must be present for RegisterEnterKey to find it; otherwise the index stays 0,
        // which is Horizontal here.
        _inputStates.Add("Enter", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("Jump", new InputStates(InputControllerDefines.InputStatesEnum.Released));

        _inputStates.Add("QuickChat1", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuickChat2", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuickChat3", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuickChat4", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuickChat5", new InputStates(InputControllerDefines.InputStatesEnum.Released));

        _inputStates.Add("FriendList", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("WorldMapMenu", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("QuestJournal", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("Inventory", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        _inputStates.Add("Erase", new InputStates(InputControllerDefines.InputStatesEnum.Released));
        // Fill the order inputNames List
        foreach (KeyValuePair<string, InputStates> input in _inputStates) 
        {
            _inputNames.Add(input.Key);
        }
        
        base.Start();
    }
}
