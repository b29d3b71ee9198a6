/*
 * Scrolls the renderer's material texture offset along AnimationDirection, either smoothly each
 * frame or in whole steps on a repeating timer chosen once in Start.
 */
using UnityEngine;

public class AnimationTexture : DataComponentAccessor
{
    [MQ]
    public bool UpdateEveryFrame = true;
    [MQ]
    public float AnimationAcceleration = 1.0f;
    [MQ]
    public Vector2 AnimationDirection = new Vector2(1.0f, 1.0f);

    private void Start()
    {
        if (!this.UpdateEveryFrame)
        {
            // In stepped mode AnimationAcceleration is the delay and interval in seconds, so 1.0
            // adds one full AnimationDirection step per second.
            this.InvokeRepeating("UpdateUV", this.AnimationAcceleration, this.AnimationAcceleration);
        }
    }
	
    private void Update()
    {
        if (this.UpdateEveryFrame)
        {
            if (this.renderer != null)
            {
                // At 60 fps with direction (1,1) and acceleration 1, each frame adds about
                // (0.0167,0.0167), or (1,1) per second.
                this.renderer.material.mainTextureOffset += this.AnimationDirection * Time.deltaTime * this.AnimationAcceleration;
            }
        }
    }
	
    private void UpdateUV()
    {
        if (this.renderer != null)
        this.renderer.material.mainTextureOffset += this.AnimationDirection;
    }
}
