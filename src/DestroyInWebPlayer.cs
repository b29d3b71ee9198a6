/*
 * Removes this object outside the Windows editor; there it optionally survives scene loads.
 */
using UnityEngine;

public class DestroyInWebPlayer : MonoBehaviour
{
	public bool DontDestroy = true;
	
	public void Awake()
	{
		if(Application.platform != RuntimePlatform.WindowsEditor)
		{
			Destroy(gameObject);
		}
		else if(DontDestroy)
		{
			DontDestroyOnLoad(gameObject);
		}
	}
}
