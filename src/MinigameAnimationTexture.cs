using UnityEngine;

public class MinigameAnimationTexture : MonoBehaviour 
{
    [SerializeField]
    private bool UpdateEveryFrame = true;
    [SerializeField]
    private float AnimationAcceleration = 1.0f;
    [SerializeField]
    private Vector2 AnimationDirection = new Vector2(1, 1);

    void Start()
    {
        if (!UpdateEveryFrame)
        {
            // In stepped mode, AnimationAcceleration is the interval in seconds, and each tick
            // shifts the UV by one full AnimationDirection.
            InvokeRepeating("UpdateUV", AnimationAcceleration, AnimationAcceleration);
        }
    }

	// Update is called once per frame
	void Update () 
    {
        if(UpdateEveryFrame && renderer != null)
        {
		    // Per-frame scrolling moves AnimationDirection times AnimationAcceleration units per
		    // second.
		    renderer.material.mainTextureOffset += AnimationDirection * Time.deltaTime * AnimationAcceleration;
        }
	}

    // Update the texture UV.  This is good for when the texture is just slowly sliding over time, no need to update every frame.
    void UpdateUV()
    {
        if (renderer != null)
        {
            renderer.material.mainTextureOffset += AnimationDirection;
        }
    }
}
