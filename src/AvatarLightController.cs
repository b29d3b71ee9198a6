/*
 * Spawns a copy of the DarkLight prefab into the level folder and keeps it above and behind the
 * avatar. It fades the light's intensity when a sync event switches it. SetDarkLight sets the
 * direction and restarts a one-second ratio that Update counts down.
 */
using UnityEngine;

[AddComponentMenu("Characters/Utilities/AvatarLightController")]

public class AvatarLightController : MonoBehaviour {

  public GameObject DarkLight;
  private const float LIGHT_INTENSITY = 1.3f;
  bool _setDark;
  private float _lightRatio;
  Vector3 lightPosOffset = new Vector3(0, 2.3f, -1.3f);
  Light _addedLight;
  void Start() {
    GameObject go = Object.Instantiate(DarkLight) as GameObject;
    go.transform.parent = RoomManager.GetLevelFolder().transform;
    _addedLight = go.GetComponent<Light>();

  }
  void Update() {
    // When activating, intensity rises from 0 to 1.3 as the ratio falls from 1 to 0. When
    // deactivating, it falls from 1.3 to 0, and the light is disabled at 0.
    if (_addedLight != null && _lightRatio > 0) {
      _lightRatio -= Time.deltaTime;
      _lightRatio = Mathf.Max(0, _lightRatio);
      float localLightRatio = _lightRatio;
      if (!_setDark) {
        localLightRatio = 1 - _lightRatio;
        if (_lightRatio == 0) {
          _addedLight.enabled = false;
        }
      }
      _addedLight.intensity = (1 - localLightRatio) * LIGHT_INTENSITY;
    }

  }

  void LateUpdate() {
    if (_addedLight != null && _addedLight.enabled) {
      // The light follows the avatar only while it is enabled.
      _addedLight.transform.position = transform.position + lightPosOffset;
    }
  }

  public void SetDarkLight(ActivateLight_SyncEvent syncEvent) {
    if (_addedLight != null) {
      _setDark = syncEvent.Activate;
      _addedLight.enabled = syncEvent.Activate;

      _addedLight.color = new Color(syncEvent.LightColorRed, syncEvent.LightColorGreen, syncEvent.LightColorBlue, syncEvent.LightAlpha);
      _lightRatio = 1;
      if (syncEvent.Activate) {
        _addedLight.intensity = 0;
      }
    }
  }
  void OnDisable() {
    if (_addedLight != null) {
      Object.Destroy(_addedLight);
    }
  }
}
