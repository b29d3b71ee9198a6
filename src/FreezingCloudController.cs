/*
 * Loads a particle prefab from an asset bundle and adds it to this object's ParticlesController,
 * scaled by CloudFxScale.
 */
using System;
using UnityEngine;

public class FreezingCloudController : DataComponentAccessor
{
	#region Variables
	protected ParticlesController _particlesController;

	public string PrefabCloudFX = string.Empty;
	public float CloudFxScale = 1.0f;
	[MQConstant]
	public Vector2 Dimension;
	[MQConstant]
	public Vector2 Offset;
	[MQConstant]
	public int FreezeDuration;

	#endregion
	
	#region MonoBehaviour's Functions
	void Awake()
	{
		_particlesController = GetComponent<ParticlesController>();
	}
	
	void Start()
	{
		if(!string.IsNullOrEmpty(PrefabCloudFX))
		{
            // A download is requested only when a prefab name is set; the callback runs when it
            // completes.
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
                    OnPrefabDownloadComplete, null, PrefabCloudFX, false);
		}
	}
	#endregion
	
	#region Asset download operation
	/// <summary>
	/// When the download of FX is complete...
	/// </summary>
	/// <param name="prefabName">
	/// Prefab name.
	/// </param>
	/// <param name="data">
	/// Data.
	/// </param>
	public void OnPrefabDownloadComplete(string prefabName, System.Object data)
	{
		PrefabInfo audioPInfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
		
		if(audioPInfo != null)
		{
			AssetBundleDownload bDownload = GameFlow.SceneData.AssetBundleObjects[audioPInfo.Name];
			GameObject fxPrefab = (GameObject)bDownload.GetMainAsset();
			if(fxPrefab != null)
			{
				// The effect is looked up by PrefabCloudFX, not by the prefabName passed to the
				// callback.
				_particlesController.AddFx(fxPrefab);
				ParticleScript fx = _particlesController.GetPlayingFx(PrefabCloudFX);
                // default is 1.0f
				if(fx != null)
				{
					foreach(ParticleEmitter pe in fx.ParticlesEmitters)
					{
                        // Both size and energy are multiplied, so with CloudFxScale 2, a maxSize
                        // of 0.5 becomes 1.0 and a maxEnergy of 3 becomes 6.
                        pe.maxSize *= CloudFxScale;
                        pe.maxEnergy *= CloudFxScale;
					}
				}
				
			}
		}		
	}
	#endregion
	
}
