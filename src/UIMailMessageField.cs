/*
 * Keeps mail text within its window: any edit whose wrapped height exceeds the window height is
 * undone by restoring the old text.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Mail/UIMailMessageField")]
public class UIMailMessageField : UITextField
{
	protected override void OnTextChange(string oldText)
	{
		GUIContent content = new GUIContent(Text);
		float textHeight = Style.CalcHeight(content, RenderWindow.WindowParams.width);
		if (textHeight > RenderWindow.WindowParams.height)
		{
			Text = oldText;
		}
	}
}
