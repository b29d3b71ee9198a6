using UnityEngine;
using System.Collections;

/// <summary>
/// A basic script that cycles the background texture of a UI component
/// </summary>
public class MonkeyBlastUIFlasher : MonoBehaviour
{
    public Texture2D[] textures;
    public float frameDuration;
	public UIBaseComponent target;

	private int currentFrame;

	// Use this for initialization
	public void Start ()
    {
        StartCoroutine(Oscillate());
	}

	public IEnumerator Oscillate ()
    {
	    while(true)
        {
            // Wrapping before indexing keeps the frame in range even when the texture array
            // changes at run time. An empty array makes the modulo throw.
            currentFrame = (currentFrame % textures.Length);            
            target.Style.normal.background = textures[currentFrame];
            yield return new WaitForSeconds(frameDuration);
            currentFrame++;
        }
	}
}
