/*
 * Plain data holder: target colors and intensities for up, main and back lights, an ambient color,
 * a monkey light color and alpha, and two flags.
 */
using UnityEngine;

namespace LightModifierDefines
{
    public class LightChangeData
    {
        public Color   UpLightColorTartget          = new Color();
        public float   UpLightIntensityTartget      = 0.0f;
        public Color   MainLightColorTartget        = new Color();
        public float   MainLightIntensityTartget    = 0.0f;
        public Color   BackLightColorTartget        = new Color();
        public float   BackLightIntensityTartget    = 0.0f;
        public Color   AmbientLightColorTartget     = new Color();
        public Color   MonkeyLightColorTartget      = new Color();
        public float   MonkeyLightAlpha             = 0.0f;
        /// <summary>
        /// Both flags default to false, and every color starts as new Color(), all channels zero.
        /// </summary>
        public bool    AffectLightColors            = false;
        public bool    AffectLightIntensities       = false;
    }
}
