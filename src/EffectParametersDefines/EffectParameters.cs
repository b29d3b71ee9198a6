/*
 * Per-effect settings: an image plus effect and sound names for activation, the active state and a
 * warning.
 */
using UnityEngine;

namespace EffectParametersDefines
{
  [System.Serializable]
  public class EffectParameters
  {
    public Texture2D EffectImage;
    public string ActivationFX;
    public string ActiveFX;
    public string ActivateSFX;
    public string ActiveSFX;
    public string WarningSFX;
  }
}
