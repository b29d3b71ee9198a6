using UnityEngine;

// A launcher dropdown drawn with IMGUI: a button showing the chosen entry; clicked, it opens a list
// of the entries below it (a scrolling list when there are more entries than fit), and a click on
// an entry chooses it and closes the list.
public class ComboBox
{
	private GUIContent _buttonContent;
	private GUIContent[] _listContent;
	private string _boxStyle;
	private int _selectedItemIndex;
	private bool _isOpen;
	private Vector2 _scrollPosition;

	public ComboBox(GUIContent buttonContent, GUIContent[] listContent, int selectedItemIndex, string boxStyle)
	{
		_buttonContent = buttonContent;
		_listContent = listContent;
		_selectedItemIndex = selectedItemIndex;
		_boxStyle = boxStyle;
	}

	public bool IsOpen { get { return _isOpen; } }
	public int SelectedItemIndex { get { return _selectedItemIndex; } }

	public bool Select(int index)
	{
		if (index < 0 || index >= _listContent.Length)
			return false;
		_selectedItemIndex = index;
		_buttonContent = _listContent[index];
		return true;
	}

	public bool Select(string value)
	{
		for (int i = 0; i < _listContent.Length; i++)
			if (_listContent[i].text == value)
				return Select(i);
		return false;
	}

	public string GetStringValue(int index)
	{
		return index >= 0 && index < _listContent.Length ? _listContent[index].text : null;
	}

	// visibleItems entries fit in the open list; listYOffset places it under the button,
	// listHeightModifier adds to its height and scrollbarOffset is the width left for its scrollbar.
	public int Show(Rect rect, GUIStyle buttonStyle, GUIStyle listStyle, float listYOffset, float scrollbarOffset,
	                float listHeightModifier, float visibleItems)
	{
		if (GUI.Button(rect, _buttonContent, buttonStyle))
			_isOpen = !_isOpen;

		if (_isOpen)
		{
			float itemHeight = rect.height;
			bool scrolls = _listContent.Length > visibleItems;
			float shown = scrolls ? visibleItems : _listContent.Length;
			Rect listRect = new Rect(rect.x, rect.y + listYOffset, rect.width, itemHeight * shown + listHeightModifier);
			GUI.Box(listRect, string.Empty, _boxStyle == "box" ? GUI.skin.box : listStyle);

			Rect content = new Rect(0, 0, rect.width - (scrolls ? scrollbarOffset : 0), itemHeight * _listContent.Length);
			float maxScroll = Mathf.Max(0, content.height - listRect.height);
			GUI.BeginGroup(listRect);
			if (scrolls)
				_scrollPosition.y = GUI.VerticalScrollbar(new Rect(listRect.width - scrollbarOffset, 0, scrollbarOffset, listRect.height),
					_scrollPosition.y, listRect.height, 0, content.height, GUI.skin.verticalScrollbar);
			_scrollPosition.y = Mathf.Clamp(_scrollPosition.y, 0, maxScroll);
			GUI.BeginGroup(new Rect(0, -_scrollPosition.y, content.width, content.height));
			for (int i = 0; i < _listContent.Length; i++)
			{
				if (GUI.Button(new Rect(0, i * itemHeight, content.width, itemHeight), _listContent[i], listStyle))
				{
					Select(i);
					_isOpen = false;
				}
			}
			GUI.EndGroup();
			GUI.EndGroup();
		}
		return _selectedItemIndex;
	}
}
