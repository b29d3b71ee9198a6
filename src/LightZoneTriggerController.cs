/*
 * Registers this zone with the player's LightingModifierClient while the player is inside its
 * trigger and removes it on exit. The zone exposes a LightSwitchData holding the target light
 * colors, intensities and flags set in the inspector. Start copies those public fields into
 * LightSwitchData and builds a TriggerHandler with only enter and exit callbacks. Unity trigger
 * messages reach the handler only while the component is enabled, and Update lets it run its
 * per-frame work.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/LightZoneTriggerController")]
public class LightZoneTriggerController : DataComponentAccessor
{
    /////////////////////////////////////////////////////////
    // Variables
    /////////////////////////////////////////////////////////

    [MQ]
    public Color UpLightColorTartget = Color.black;
    [MQ]
    public float UpLightIntensityTartget = 0.0f;

    [MQ]
    public Color MainLightColorTartget = Color.black;
    [MQ]
    public float MainLightIntensityTartget = 0.0f;

    [MQ]
    public Color BackLightColorTartget = Color.black;
    [MQ]
    public float BackLightIntensityTartget = 0.0f;

    [MQ]
    public Color AmbientLightColorTartget = Color.black;

	[MQ]
	public bool AffectLightColors = false;
	
    [MQ]
    public bool AffectLightIntensities = true;

    [MQ]
    public Color MonkeyLightColorTartget = new Color(0.87f,0.72f,0.2f);
    [MQ]
    public float MonkeyLightAlpha = 0.18f;

    /// <summary>
    /// Filled from the fields above in Start only, so later changes to those fields do not show up
    /// through this object.
    /// </summary>
    public LightModifierDefines.LightChangeData LightSwitchData = new LightModifierDefines.LightChangeData();
    
    private TriggerHandler _triggerHandler = null;

    /////////////////////////////////////////////////////////
    // Unity Methods
    /////////////////////////////////////////////////////////
    private void OnTriggerEnter(Collider hit)
    {
        // Forwarding depends on _triggerHandler, which is created in Start.
        if (enabled)
        {
            _triggerHandler.OnTriggerEnter(hit);
        }
    }

    private void OnTriggerStay(Collider hit)
    {
        if (enabled)
        {
            _triggerHandler.OnTriggerStay(hit);
        }
    }

    private void OnTriggerExit(Collider hit)
    {
        if (enabled)
        {
            _triggerHandler.OnTriggerExit(hit);
        }
    }

    /////////////////////////////////////////////////////////
    // Start
    /////////////////////////////////////////////////////////
    private void Start()
    {
        LightSwitchData.UpLightColorTartget = UpLightColorTartget;
        LightSwitchData.UpLightIntensityTartget = UpLightIntensityTartget;
        LightSwitchData.MainLightColorTartget = MainLightColorTartget;
        LightSwitchData.MainLightIntensityTartget = MainLightIntensityTartget;
        LightSwitchData.BackLightColorTartget = BackLightColorTartget;
        LightSwitchData.BackLightIntensityTartget = BackLightIntensityTartget;
        LightSwitchData.AmbientLightColorTartget = AmbientLightColorTartget;

        LightSwitchData.MonkeyLightColorTartget = MonkeyLightColorTartget;
        LightSwitchData.MonkeyLightAlpha = MonkeyLightAlpha;
		LightSwitchData.AffectLightColors = AffectLightColors;
        LightSwitchData.AffectLightIntensities = AffectLightIntensities;
		
        // Stay is passed as null, so the zone reacts only to entering and leaving.
        _triggerHandler = new TriggerHandler
		(
            new TriggerHandler.OnTriggerDelegate(TriggerEnterCB),
            null,
            new TriggerHandler.OnTriggerDelegate(TriggerExitCB)
        );
    }

    /////////////////////////////////////////////////////////
    // Update
    /////////////////////////////////////////////////////////

    private void Update()
    {
        // Gives the handler its per-frame processing every frame.
        _triggerHandler.Update();
    }

    /////////////////////////////////////////////////////////
    // Trigger Callback
    /////////////////////////////////////////////////////////
    protected void TriggerEnterCB(Collider hit)
    {
        // Neither callback reads hit; both always act on GameFlow.Player's LightingModifierClient
        // and do nothing when there is no player.
        if (GameFlow.Player != null)
        {
            LightingModifierClient lightingClient = GameFlow.Player.GetComponent<LightingModifierClient>();
            // Passes the controller itself; RemoveLightZone on exit uses the same reference.
            lightingClient.AddLightZone(this);
        }
    }

    protected void TriggerExitCB(Collider hit)
    {
        if (GameFlow.Player != null)
        {
            LightingModifierClient lightingClient = GameFlow.Player.GetComponent<LightingModifierClient>();
            lightingClient.RemoveLightZone(this);
        }
    }
}
