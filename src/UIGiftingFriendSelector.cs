/*
 * Lists the local player's friends as buttons and lets one be picked as gift recipient. Start
 * builds one row per friend, sorts rows by name and stacks them vertically by row height;
 * FriendSelected stores the name and highlights that row, and FriendSelectionDone hands it to
 * UIGiftingCard.SetFriend. UpdateFriendSelected restores the highlight when the panel is shown
 * again, and ChangeFriendOrder flips the order. The scroll controls appear only with more than 7
 * friends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendSorter : IComparer<UIContainer> 
{
    public int Compare(UIContainer a, UIContainer b) 
    {
        // Case-insensitive comparison of object names, which Start sets to each friend's full
        // name.
        return string.Compare(a.name, b.name, true);
    }
	
	public static System.Collections.IComparer sortFriendOrder ()
	{
		return (System.Collections.IComparer) new FriendSorter ();
	}

}

[AddComponentMenu("UI/HUD/Windows/Others/UIGiftingFriendSelector")]
public class UIGiftingFriendSelector : MonoBehaviour , IInspectable
{
	#region Public Members
	public GameObject FriendSelectionButton;
	public GameObject FriendSelectionInspectorButton;
	#endregion
	
	#region Private Members
	UIContainer _uiMainContainer;
	UIButton _uiFriendOrderIcon;
	UIButton _uiConfirmButton;
	
	UILabel _uiNoFriendMessage;
	
	//players in the friend list currently being displayed
	private List<UIContainer> _friendDisplayed = new List<UIContainer>();
	private UIScrollViewContainer _uiFriendListContainer;
	
	//scroll bar
	private UIScrollbar _uiVerticalSB;
	private UIButton _uiDownSB;
	private UIButton _uiUpSB;
	
	private string _noFriendMessage = "GiftingFriendTitle03";
	
	private Dictionary<string, A2m.Server.FriendData> _friendData = new Dictionary<string, A2m.Server.FriendData>();
	
	/// <summary>
	/// Full name of the chosen friend; empty until a row is selected, which keeps the confirm
	/// button hidden.
	/// </summary>
	string _currentPlayerSelected = string.Empty;
	
	#endregion
	
	#region Inspector
	void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
		// The description is built from the previous InspectedName before the next line replaces
		// it with the object's name.
		inspectorInfos.Description = "<lock>" + inspectorInfos.InspectedName + "</lock>";

		inspectorInfos.InspectedName = inspectorInfos.InspectedObject.name;
	}
	
	void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{

	}	
	
	void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
		
	}
	#endregion
  
	#region MonoBehavior Functions
	// Use this for initialization
	void Start () 
	{
		_uiMainContainer = GetComponent<UIContainer>();
		_uiFriendListContainer = transform.FindChild("FriendList").GetComponent<UIScrollViewContainer>();
		_uiFriendOrderIcon = transform.FindChild("FriendOrderButton").GetComponent<UIButton>();
		_uiNoFriendMessage = transform.FindChild("NoFriendMessage").GetComponent<UILabel>();
		_uiConfirmButton = transform.FindChild("ConfirmButton").GetComponent<UIButton>();
		
		_uiVerticalSB = transform.FindChild("VerticalSB").GetComponent<UIScrollbar>();
		_uiDownSB = transform.FindChild("DownSB").GetComponent<UIButton>();
		_uiUpSB = transform.FindChild("UpSB").GetComponent<UIButton>();

		GameGlobals.LocalizationHandler.GetUIText(_noFriendMessage, out _noFriendMessage);
		
		// Rows are only built when the loaded player info belongs to the connected user; otherwise
		// the list and scroll controls keep their prefab state.
		if (GameGlobals.CharacterInfos.PlayerInfos.User.GetId() == GameGlobals.Connection.myUserId)
		{
			A2m.Server.CharacterData charData = GameGlobals.CharacterInfos.PlayerInfos.Character;				
			A2m.Server.FriendList friendList = charData.FriendList;
			
			if (friendList.List.Count > 0)
			{
				_friendData = friendList.List;
				
				//setup the player's friend
				foreach(KeyValuePair<string, A2m.Server.FriendData> friend in _friendData)
				{
					GameObject tempButton = null;
					tempButton = (GameObject) Instantiate(FriendSelectionButton, Vector3.zero, Quaternion.identity);
					
					// The row keeps the full name so FriendSelected and UpdateFriendSelected can
					// match it; only the shown text is shortened.
					tempButton.name = friend.Key;
					
					_friendDisplayed.Add(tempButton.GetComponent<UIContainer>());
					
					tempButton.transform.parent = _uiFriendListContainer.transform;
					
					UIButton playerName = tempButton.transform.FindChild("FriendName").GetComponent<UIButton>();
					UILabel playerLevel = tempButton.transform.FindChild("FriendLevel").GetComponent<UILabel>();
					
					playerName.SetName(friend.Key);
					
					string displayedFriendName = friend.Key;
					// Names over 14 characters are cut: a 16-character name shows its first 14
					// characters plus "...".
					if (friend.Key.Length > 14)
					{
						displayedFriendName = friend.Key.Substring(0, 14) + "...";
					}
					
					playerName.Content.text = displayedFriendName;
					
					playerName.MessageDataOnClick = friend.Key;
					playerLevel.SetText(friend.Value.GetLevel().ToString());
				}
				
				_uiFriendListContainer.UpdateChilds();
	            
	            // Content height is the row count times the first row's height, so all rows are
	            // taken to share one height; 10 rows of 40 give 400.
	            _uiFriendListContainer.ViewWindow.height = _friendDisplayed.Count * _friendDisplayed[0].RenderWindow.WindowParams.height;
				
				// Sorting comes after the height is set; positions are then reassigned so row i
				// sits at y = i times height, e.g. the third row at 80 for height 40.
				_friendDisplayed.Sort(new FriendSorter());

				int count2 = 0;
				foreach(UIContainer friend in _friendDisplayed)
				{
					friend.RenderWindow.WindowParams.y = count2 * friend.RenderWindow.WindowParams.height;
					count2++;
				}
			}
			else
			{
				_uiNoFriendMessage.SetDisplay(true);
				_uiNoFriendMessage.SetText(_noFriendMessage);
			}
			
			GameFlow.Log("Locking scroll " + _friendDisplayed.Count + " " + (_friendDisplayed.Count  > 7));
			
			_uiVerticalSB.SetDisplay(_friendDisplayed.Count >  7);
			_uiDownSB.SetDisplay(_friendDisplayed.Count >  7);
			_uiUpSB.SetDisplay(_friendDisplayed.Count >  7);
			// The confirm button stays hidden until FriendSelected runs.
			_uiConfirmButton.SetDisplay(false);
		}	
	}	
	#endregion
	
	#region UI Methods
	
	public void PreviousMenu()
	{
		_uiMainContainer.SetDisplay(false);

		// From the inventory there is no wrap step, so going back closes the whole gift menu.
		if(GameFlow.HUDWindow.Inventory.Menu != null)
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.GiftCardMenu);
		} 
		else
		{
			UIGiftingCard uiGiftCard = GameFlow.HUDWindow.GiftCardMenu.Menu.GetComponent<UIGiftingCard>();

			uiGiftCard.OpenWrapSelection();
		}
	}
	
	public void FriendSelectionDone()
	{
		if (string.IsNullOrEmpty(_currentPlayerSelected) == false)
		{
			UIGiftingCard uiGiftCard = GameFlow.HUDWindow.GiftCardMenu.Menu.GetComponent<UIGiftingCard>();
			uiGiftCard.SetFriend(_currentPlayerSelected);

			// In the inventory flow SetFriend goes straight to the confirmation, so the list is
			// left shown.
			if(GameFlow.HUDWindow.Inventory.Menu == null)
			{
				_uiMainContainer.SetDisplay(false);
			}
		}
	}

	public void FriendSelected(string friendName)
	{
		_currentPlayerSelected = friendName;
		_uiConfirmButton.SetDisplay(true);
		
		foreach(UIContainer playerDisplayed in _friendDisplayed)
		{
			// Each row's highlight button is the child named after the friend; the chosen one
			// copies its focused background into the normal one, the others lose theirs.
			UIButton player = playerDisplayed.transform.FindChild(playerDisplayed.name).GetComponent<UIButton>();
			
			if (playerDisplayed.name == friendName)
			{
				player.Style.normal.background = player.Style.onFocused.background;
			}
			else
			{
				player.Style.normal.background = null;
			}
		}
	}
	
	public void UpdateFriendSelected()
	{
		// Reached through SendMessage from UIGiftingCard.OpenFriendSelection; the null check skips
		// the update if Start has not yet found the confirm button.
		if (_uiConfirmButton != null)
		{
			_uiConfirmButton.SetDisplay(string.IsNullOrEmpty(_currentPlayerSelected) == false);
			
			if (string.IsNullOrEmpty(_currentPlayerSelected) == false)
			{	
				foreach(UIContainer playerDisplayed in _friendDisplayed)
				{
					UIButton player = playerDisplayed.transform.FindChild(playerDisplayed.name).GetComponent<UIButton>();
					
					if (playerDisplayed.name == _currentPlayerSelected)
					{
						player.ChangeNormalBackground(player.Style.onFocused.background);	
					}
					else
					{
						player.ChangeNormalBackground(null);
					}
				}
			}
		}
	}
	
	public void ChangeFriendOrder()
	{
		// Swapping the two icon textures makes the button show the other order state each time.
		Texture2D temp = _uiFriendOrderIcon.Style.normal.background;
		_uiFriendOrderIcon.Style.normal.background = _uiFriendOrderIcon.Style.onFocused.background;
		_uiFriendOrderIcon.Style.onFocused.background = temp;
		
		// Reversing and restacking keeps the y = index times height layout used in Start.
		_friendDisplayed.Reverse();
		
		int count = 0;

		foreach(UIContainer friend in _friendDisplayed)
		{
			friend.RenderWindow.WindowParams.y = count * friend.RenderWindow.WindowParams.height;
			count++;
		}
	
	}	
	#endregion
}
