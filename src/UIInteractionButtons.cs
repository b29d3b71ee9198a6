/*
 * Shows interaction buttons for one named character. The buttons stay disabled until
 * SetCharacterName gives a name. Each Update method sends a group, guild, friend or block request
 * for _associatedPlayerName and does nothing while that name is null or empty.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIInteractionButtons")]
public class UIInteractionButtons : MonoBehaviour
{
	UILabel _nameLabel;

	string _associatedPlayerName;
	UIButton[] _buttons;

	/// <summary>
	/// Sets only the target name; it neither updates the label nor enables the buttons.
	/// </summary>
	public string AssociatedPlayerName {
		set { _associatedPlayerName = value; }
	}

	void Awake() {

		// Searches the whole scene by name, so that object must exist by the time Awake runs.
		_nameLabel = GameObject.Find("7_NameLabel").GetComponent<UILabel>();
		_nameLabel.SetText(string.Empty);

		_buttons = GetComponentsInChildren<UIButton>();
		foreach (UIButton button in _buttons) {
			button.SetEnableUI(false);
		}
	}

	public void UpdateGroup(string command)
	{
		if( !string.IsNullOrEmpty(_associatedPlayerName) )
		{
			// Sends the text "/Group invite " followed by the name.
			GameGlobals.CommandHandler.SlashCommand("/Group invite "+_associatedPlayerName);
		}
	}
	
	public void UpdateClan(string command)
	{
		if( !string.IsNullOrEmpty(_associatedPlayerName) )
		{
			GameGlobals.CommandHandler.SlashCommand("/Guild invite "+_associatedPlayerName);
		}
	}

	public void UpdateFriend(string command)
	{
		if(!string.IsNullOrEmpty(_associatedPlayerName)) {

			// Only "Add" sends a request; any other command deletes the friend.
			if (command == "Add") {
				GameFlow.Log("Adding " + _associatedPlayerName);

				GameGlobals.FriendsHandler.SendAddFriendRequest(_associatedPlayerName);
			} else {
				GameFlow.Log("Removing " + _associatedPlayerName);

				GameGlobals.FriendsHandler.SendDeleteFriendRequest(_associatedPlayerName);
			}
		}
	}

	public void UpdateBlock(string command)
	{
		if(!string.IsNullOrEmpty(_associatedPlayerName)) {

			// Only "Block" blocks; any other command unblocks.
			if (command == "Block") {
				GameFlow.Log("Blocking " + _associatedPlayerName);

				GameGlobals.FriendsHandler.SendBlockPlayerRequest(_associatedPlayerName);
			} else {
				GameFlow.Log("Unblocking " + _associatedPlayerName);

				GameGlobals.FriendsHandler.SendUnblockPlayerRequest(_associatedPlayerName);
			}
		}
	}
	
	/// <summary>
	/// Must run after Awake, which sets _nameLabel and _buttons.
	/// </summary>
	public void SetCharacterName(string characterName) {
		_nameLabel.SetText(characterName);

		foreach( UIButton button in _buttons ) {
			button.SetEnableUI(true);
		}
		_associatedPlayerName = characterName;
	}
}
