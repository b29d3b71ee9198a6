using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Affects light when player is in LightZone trigger volumes
///
/// @ingroup GameClient
/// </summary>
[AddComponentMenu("Characters/Utilities/LightingModifierClient")]
public class LightingModifierClient : MonoBehaviour
{
    #region Const

    // extends trigger zone a bit to give it more "territoire"
    private const float TRIGGER_ZONE_TOLERANCE = 5f;
    #endregion // Const

    #region Members
    private bool _setDark;

    private float _lightRatio;

    private LightModifierDefines.LightChangeData _lightChangeData = new LightModifierDefines.LightChangeData();

    private LightState _playerCurrentState = LightState.OUT;

    private Color _backupAmbientLight = Color.white;

    private List<LightZoneTriggerController> _lightZones = new List<LightZoneTriggerController>();
    #endregion // Members

    #region Enum
    public enum LightState
    {
        IN,
        OUT
    }

    #endregion // Enum

    #region MonoBehaviour Functions

    /// <summary>
    /// @cond
    /// </summary>
    void Update()
    {
        // _lightRatio runs from 1 down to 0 over about one second of Time.deltaTime, so each
        // transition lasts roughly a second.
        if (_lightRatio > 0)
        {
            _lightRatio -= Time.deltaTime;
            _lightRatio = Mathf.Max(0, _lightRatio);

            float tempLight = _lightRatio;
            // When fading out of darkness the ratio is inverted, so tempLight goes from 0 up to 1
            // instead of 1 down to 0.
            if (!_setDark)
                tempLight = 1 - _lightRatio;

            // SetDarkLight receives 1 - tempLight. Halfway into a dark transition (ratio 0.5) that
            // is 0.5; when the ratio reaches 0 it is 1.
            if (GameFlow.LightManager != null)
                GameFlow.LightManager.SetDarkLight(1 - tempLight);

            // affect ambient light
            RenderSettings.ambientLight = Color.Lerp(_backupAmbientLight, _lightChangeData.AmbientLightColorTartget, 1.0f - tempLight);
        }
    }

    #endregion // MonoBehaviour Functions

    #region Member Functions
    /// <summary>
    /// @cond
    /// </summary>
    public void AddLightZone(LightZoneTriggerController lightZone)
    {
        //If it's not already in list, no need to initialize a new position since collider is a trigger and we do now no if it's going in or out
        if (!_lightZones.Contains(lightZone))
        {
            // A zone can be added only once, which keeps Count in step with the zones that were
            // actually entered.
            _lightZones.Add(lightZone);

            //We were not already in this zone, it's safe to say we're in
            if (_playerCurrentState != LightState.IN)
            {
                _playerCurrentState = LightState.IN;
                _lightChangeData = lightZone.LightSwitchData;                
                SetDarkLight(true);
            }
        }
    }

    /// <summary>
    /// @cond
    /// </summary>
    public void RemoveLightZone(LightZoneTriggerController lightZone)
    {
        if (_lightZones.Contains(lightZone))
        {
            _lightZones.Remove(lightZone);

            //No zone left, it's safe to say we left the LightZone
            if (_lightZones.Count == 0)
            {
                _playerCurrentState = LightState.OUT;
                SetDarkLight(false);
            }
        }
    }
    /// <summary>
    /// @cond
    /// </summary>
    private void SetDarkLight(bool activate)
    {
        // If a fade is still running, ambient light is snapped back to the backup so the next
        // backup does not capture a half-blended color.
        if (_lightRatio > 0)
        {
            //Kill current transition and remove color influence on renderSettings
            RenderSettings.ambientLight = _backupAmbientLight;
        }
        _setDark = activate;
        _lightRatio = 1;
        // The event is pushed for both entering and leaving, using whichever LightChangeData was
        // last stored.
        GameFlow.RoomManager.PushEvent(new ActivateLight_SyncEvent(GameFlow.Slave.name, Clock.time, (activate ? 1 : 0), _lightChangeData.MonkeyLightColorTartget.r, _lightChangeData.MonkeyLightColorTartget.g, _lightChangeData.MonkeyLightColorTartget.b, _lightChangeData.MonkeyLightAlpha));

        //We will begin a transition towards dark, backup properties to a know value before doing so
        if (activate)
        {
            // The backup is taken after the optional reset above, so it holds the undimmed ambient
            // color that Update lerps away from.
            _backupAmbientLight = RenderSettings.ambientLight;
            
            if (GameFlow.LightManager != null)
                GameFlow.LightManager.SetTransitionData(_lightChangeData);
        }
    }
    #endregion // Member Functions
}
