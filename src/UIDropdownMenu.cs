using UnityEngine;

// A sorting dropdown: the parent button shows the current choice and opens or closes the list of
// choice buttons; a chosen entry becomes the current one and is passed up as DropdownClicked(name)
// to the window that holds the dropdown (IUIDropdownMenu).
public class UIDropdownMenu : MonoBehaviour
{
	public UIButton ParentButton;
	public UIContainer MenuList;

	private string _currentMenuSelected = string.Empty;
	private string _defaultDropdown = string.Empty;

	public string CurrentMenuSelected { get { return _currentMenuSelected; } }

	void Awake()
	{
		foreach (Transform child in transform)
		{
			if (ParentButton == null && child.GetComponent<UIButton>() != null)
				ParentButton = child.GetComponent<UIButton>();
			else if (MenuList == null && child.GetComponent<UIContainer>() != null)
				MenuList = child.GetComponent<UIContainer>();
		}
	}

	void Start()
	{
		ActivateMenuButtons();
		ShowList(false);
	}

	private UIButton[] GetMenuButtons()
	{
		return MenuList != null ? MenuList.GetComponentsInChildren<UIButton>() : new UIButton[0];
	}

	public void ActivateMenuButtons()
	{
		if (ParentButton != null)
		{
			ParentButton.OnClickEvents -= OnParentClicked;
			ParentButton.OnClickEvents += OnParentClicked;
			ParentButton.SetEnableUI(true);
		}
		foreach (UIButton button in GetMenuButtons())
		{
			button.OnClickEvents -= OnMenuClicked;
			button.OnClickEvents += OnMenuClicked;
			button.SetEnableUI(true);
		}
	}

	public void SetParentMenuName(string menuName)
	{
		if (ParentButton != null)
			ParentButton.SetText(menuName);
	}

	public void SetDefaultDropdown(string menuName)
	{
		_defaultDropdown = menuName;
		ResetDropdown();
	}

	public void ResetDropdown()
	{
		_currentMenuSelected = string.Empty;
		SetParentMenuName(_defaultDropdown);
		ShowList(false);
	}

	private void ShowList(bool show)
	{
		if (MenuList != null)
			MenuList.SetDisplay(show);
	}

	private void OnParentClicked(UIButton button, string message)
	{
		ShowList(MenuList != null && !MenuList.GetDisplay());
	}

	private void OnMenuClicked(UIButton button, string message)
	{
		string menuName = string.IsNullOrEmpty(message) ? button.Content.text : message;
		_currentMenuSelected = menuName;
		SetParentMenuName(menuName);
		ShowList(false);
		// A choice button set up to send DropdownClicked itself already told the window.
		if (button.MessageOnClick != "DropdownClicked")
			SendMessageUpwards("DropdownClicked", menuName, SendMessageOptions.DontRequireReceiver);
	}
}
