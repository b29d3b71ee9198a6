/*
 * Fills a list container with the room manager's character names and, when one is picked, passes
 * its name to the HUD interaction buttons menu. Awake finds the container, and Start copies the
 * names into an array for it. The buttons component is looked up lazily on the first selection.
 */
using System;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UICharactersSelectionMenu")]
public class UICharactersSelectionMenu : MonoBehaviour 
{
    private UIInteractionButtons	_interactionButtons;
    private UIItemListContainer		_characterListContainer;
	
	private void Awake () 
	{
        GameObject _scrollView         = transform.FindChild("BarScrollView/3_LevelScrollView").gameObject;
		_characterListContainer		   = _scrollView.GetComponentInChildren<UIItemListContainer>();
        _interactionButtons			   = null;
	}
	
	private void Start () 
	{
        string[] characterInList = new string[GameFlow.RoomManager.CharacterNames.Count];
        GameFlow.RoomManager.CharacterNames.CopyTo(characterInList,0);
		_characterListContainer.UpdateItemList(characterInList, "OnCharacterSelected");
	}

    /// <summary>
    /// Its name is the callback string handed to the container in Start.
    /// </summary>
    private void OnCharacterSelected(string characterSelected)
    {
        if (_interactionButtons == null)
        {
            _interactionButtons = GameFlow.HUDWindow.InteractionButtons.Menu.GetComponent<UIInteractionButtons>();
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Selected character " + characterSelected);
        }
        _interactionButtons.SetCharacterName(characterSelected);
    }

}
