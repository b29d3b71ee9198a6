/*
 * Downloads one snow effect per SnowLevelFX slot, instantiates each as its bundle arrives, and
 * registers it with the weather manager under its 1-based level, enabling only the one matching
 * CurrentWeatherLevel. Spawned objects are tracked by prefab name and destroyed in OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeatherFX : MonoBehaviour
{
	public GameObject[] SnowLevelFX;

	public int AtmosphericMode = 1;

	public int CurrentWeatherLevel = 1;

	private Dictionary<string, GameObject> _weatherFXs = new Dictionary<string, GameObject>();

	private void Start()
	{
		if (GameFlow.WeatherManager != null)
		{
			for (int i = 0; i < SnowLevelFX.Length; i++)
			{
				if (SnowLevelFX[i] != null)
				{
					string bundleName = string.Empty;
					// A non-zero TestSnowSet swaps in fixed bundle names by slot index, with index
					// 2 and above all using the third; otherwise the bundle is named after the
					// assigned prefab.
					if (GameFlow.WeatherManager.TestSnowSet != 0)
					{
						switch (i)
						{
						case 0:
							bundleName = "FX_WLD_Snow01";
							break;
						case 1:
							bundleName = "FX_WLD_Snow02";
							break;
						case 2:
						default:
							bundleName = "FX_WLD_Snow03";
							break;
						}
					}
					else
					{
						bundleName = SnowLevelFX[i].name;
					}
					// The callback data i + 1 is the weather level, unboxed in
					// OnGlobalFxDownloaded; slot 0 is level 1.
					GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnGlobalFxDownloaded, i + 1, bundleName, false);
				}
			}
		}
	}

	public void OnGlobalFxDownloaded(string prefabName, object data)
	{
		if (GameFlow.WeatherManager.AtmosphericTestMode != 0)
		{
			AtmosphericMode = GameFlow.WeatherManager.AtmosphericTestMode;
		}
		if (string.IsNullOrEmpty(prefabName))
		{
			return;
		}
		GameObject prefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
		if (prefab != null)
		{
			GameObject weatherObject = (GameObject)Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			ParticleScript particleScript = weatherObject.GetComponent<ParticleScript>();
			if (particleScript != null)
			{
				if (CurrentWeatherLevel == (int)data)
				{
					particleScript.EnableEmitter(true);
				}
				else
				{
					particleScript.EnableEmitter(false);
				}
				GameFlow.WeatherManager.RegisterWeatherNode(weatherObject, (int)data);
			}
			// A non-zero mode parents the effect to the follow camera so it moves with the view;
			// otherwise it stays under this object.
			if (AtmosphericMode != 0)
			{
				weatherObject.transform.parent = GameFlow.FollowCamObject.transform;
			}
			else
			{
				weatherObject.transform.parent = base.transform;
			}
			weatherObject.transform.localPosition = Vector3.zero;
			weatherObject.transform.localRotation = new Quaternion(0f, 180f, 0f, 0f);
			// Add throws if the same prefab name arrives twice before OnDisable clears the map.
			_weatherFXs.Add(prefabName, weatherObject);
		}
	}

	private void OnDisable()
	{
		foreach (KeyValuePair<string, GameObject> weatherFX in _weatherFXs)
		{
			// Destroyed one by one because effects parented to the follow camera are not children
			// of this object.
			Object.DestroyImmediate(weatherFX.Value);
		}
		_weatherFXs = new Dictionary<string, GameObject>();
	}

	private void OnApplicationQuit()
	{
		OnDisable();
	}
}
