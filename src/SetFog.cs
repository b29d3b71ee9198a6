/*
 * Writes fog settings to Unity's global RenderSettings, either from this component's fields when
 * Start runs or through the static SetDefault and Apply helpers.
 */
using UnityEngine;

public class SetFog : DataComponentAccessor
{
    [MQ]public bool Enabled = false;
    [MQ] public Vector3 FogColor = new Vector3(170 / 255.0f, 192 / 255.0f, 210 / 255.0f);
    [MQ] public float FogDensity = .025f;
    [MQ] public Vector3 AmbientLight = new Vector3(.1f, .1f, .1f);

    void Start()
    {
        RenderSettings.fog = Enabled;

        // FogColor holds RGB in a Vector3, so full opacity is added here.
        RenderSettings.fogColor = new Color(FogColor.x, FogColor.y, FogColor.z, 1.0f);           
        RenderSettings.fogDensity = FogDensity;
    }    

    public static void SetDefault()
    {
        RenderSettings.fog = true;
        RenderSettings.fogColor = new Color(170 / 255.0f, 192 / 255.0f, 210 / 255.0f, 255f);
        RenderSettings.fogDensity = .025f;
        RenderSettings.ambientLight = new Color(.1f, .1f, .1f, 1.0f);
    }

    /// <summary>
    /// Turns fog on and sets start and end distances, which Unity uses in Linear mode rather than
    /// the density value.
    /// </summary>
    public static void Apply(Color fogColor, float near, float far, FogMode mode)
    {
        RenderSettings.fog = true;
        RenderSettings.fogColor = fogColor;

        RenderSettings.fogStartDistance = near;
        RenderSettings.fogEndDistance = far;        

        RenderSettings.fogMode = mode;
    }
}
