/*
 * Displays a texture stretched or cropped into the window rect and checks hover on repaint. It
 * always returns true to callers, even when hidden. No GUIStyle is involved in drawing it.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/Textures/Texture")]
public class UITexture : UIBaseComponent
{
	public Texture Texture;
	public float ImageAspect;
	public ScaleMode ScaleMode = ScaleMode.ScaleAndCrop;
	public bool AlphaBlend = true;

	public override bool Draw()
	{
		if(base.Draw())
		{
			// A null texture draws nothing, but hover is still checked.
			if(Texture != null)
			{
				GUI.DrawTexture(RenderWindow.WindowParams, Texture, ScaleMode, AlphaBlend, ImageAspect);
			}
			
			// Check to start tool tip
			if(Event.current.type == EventType.Repaint)
			{
				// Hover is checked only on Repaint, not on input events.
				UpdateMouseOverState();
			}
		}

		return true;
	}
	
	public virtual void SetTexture(Texture texture)
	{
		Texture = texture;
	}
	
	public virtual Texture GetTexture()
	{
		return Texture;
	}
	
	public override void UpdateStyle(GUISkin skin)
	{
	}
}
