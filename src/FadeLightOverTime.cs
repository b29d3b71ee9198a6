/*
 * Waits timeUntilFade seconds, then pulls the attached light's colour toward black each frame. It
 * destroys the light component once all three channels fall below blackThreshold.
 */
using UnityEngine;


public class FadeLightOverTime : MonoBehaviour 
{
	public float timeUntilFade = 0.25f;
	public float fadeLerpConstant = 1.0f;
	public float blackThreshold = 0.01f;

	int state;
	float counter;

	void Awake()
	{
		counter = timeUntilFade;
	}

	void Update()
	{
		switch( state )
		{
		case 0: //waiting to fade
				counter -= Time.deltaTime;
				if( counter < 0.0f )
				{
					state++;
				}
				break;
		case 1: //fading
				// The blend factor applies per frame, not per second: 1.0 reaches black in one
				// frame.
				light.color = Color.Lerp( light.color, Color.black, fadeLerpConstant );
				if( light.color.r < blackThreshold )
				{
					if( light.color.g < blackThreshold )
					{
						if( light.color.b < blackThreshold )
						{
							state++;
							Destroy( light );
						}
					}
				}
				break;
		}
	}
}
