/*
 * Drives a FlashableObject helper that alternates two colors: StartFlashing or OnFlash starts it,
 * LateUpdate advances it by frame time, and ISetColor forwards colors as a SetColor message that
 * other components on this gameobject may handle.
 */
using UnityEngine;

// Flashes a gameobject by changing all colors to another colors.
[AddComponentMenu("GameObjects/Breakables/Flasher")]
public class Flasher : MonoBehaviour, IFlashableObject
{
	private FlashableObject _flashableObject = new FlashableObject();
	
	public Color DamageColor = new Color(1.0f, 0.33f, 0.33f);
	
	public void OnFlash()
	{
		// Two cycles between white and DamageColor at speed 0.1, without keeping the end color.
		this.StartFlashing(2, Color.white, DamageColor, 0.1f, false);
	}

	public void ISetColor(Color color) 
	{
		// DontRequireReceiver keeps the message from raising an error when no component has
		// SetColor.
		SendMessage("SetColor", color, SendMessageOptions.DontRequireReceiver);
	}
	
	public void StartFlashing(int cycleNeeded, Color colorA, Color colorB, float speed, bool keepEndColor)
	{
		_flashableObject.Start(cycleNeeded, colorA, colorB, speed, this, keepEndColor, false, null);
	}
	
	public void StopFlashing()
	{
		_flashableObject.Stop();
	}
	
	private void LateUpdate()
	{
		_flashableObject.Update(Time.deltaTime);
	}
}
