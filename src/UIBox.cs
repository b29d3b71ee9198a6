/*
 * Draws a GUI box with the set content and style inside the component's window area whenever the
 * base drawing check passes.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/Boxes/Box")]
public class UIBox : UIBaseComponent
{
	public GUIContent Content;

	public override bool Draw()
	{						
		if(base.Draw())
		{
			GUI.Box(RenderWindow.WindowParams, Content, Style);

			// Mouse-over state is updated only on repaint events, when the drawn layout is final.
			if (Event.current.type == EventType.Repaint)
			{
				UpdateMouseOverState();
			}
		}
		
		return true;		
	}

	public override void UpdateStyle(GUISkin skin)
	{
		if(!CustomStyle)
		{
			Style = skin.box;
		}
	}
}
