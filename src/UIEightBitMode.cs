/*
 * Each frame, points the follow camera at FollowCamRenderTexture when it has no target texture,
 * and clears the target texture once QuitMenu is set.
 */
using UnityEngine;

public class UIEightBitMode : MonoBehaviour
{
	public RenderTexture FollowCamRenderTexture;
	public bool QuitMenu;
	
	void Update ()
	{
		if (QuitMenu)
		{
			GameFlow.CameraManager.GetFollowCam().transform.GetComponent<Camera>().targetTexture = null;
		}
		else
		{
			if (GameFlow.CameraManager.GetFollowCam().transform.GetComponent<Camera>().targetTexture == null)
			{
				GameFlow.CameraManager.GetFollowCam().transform.GetComponent<Camera>().targetTexture = FollowCamRenderTexture;
				QuitMenu = false;
			}
		}
	}
}
