/*
 * Draws a direction arrow over the icon of a linked UIPlayerIndicator. The arrow is shown only
 * while that icon is displayed and its member is inside the current highway. It is centred on the
 * icon and rotated by the member's facing, with 180 degrees removed when the character is
 * mirrored.
 */
using UnityEngine;


////////////////////////////////////////
////////////////////////////////////////
public class UIPlayerArrowIndicator : UIWorldMapIndicator
{
	public UIPlayerIndicator PlayerIndicator;
	
	////////////////////////////////////////
	////////////////////////////////////////
	public override void ForceMapIndicatorUpdate()
	{
		base.ForceMapIndicatorUpdate();
		
		if (PlayerIndicator != null && PlayerIndicator.GetDisplay() && PlayerIndicator.IsInCurrentHighway())
		{
			base.Update();
		
			// This is the centre of the player icon: its position plus half its scale.
			Vector2 newPosition = PlayerIndicator.GetPosition() + PlayerIndicator.GetScale() / 2;
		
			SetPosition(Mathf.Round(newPosition.x + PositionOffset.x), Mathf.Round(newPosition.y + PositionOffset.y));
			
			// Rotate with angleOrientation that determins were the player is looking
			float angleOrientation = PlayerIndicator.GetAngleOrientation();
			// A negative x scale on the character's controller means it is mirrored, so the facing
			// is turned around.
			if (GameFlow.PartyManager.PartyMembers[(int)PlayerIndicator.PlayerIndicator].GetSlaveController().transform.localScale.x < 0.0f)
			{
				angleOrientation -= 180.0f;
			}
			RotateAroundPivot(newPosition, -angleOrientation);
			
			SetDisplay(angleOrientation != float.MaxValue);
		}
		else
		{
			SetDisplay(false);
		}
	}
}
