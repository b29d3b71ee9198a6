/*
 * Gadget controller that adds an inspector-set array of effect definitions.
 */
using UnityEngine;
using EffectParametersDefines;

[AddComponentMenu("GameObjects/MonkeyGadgets/EffectGadgetController")]
public class EffectGadgetController : GadgetController
{
  public EffectParameters[] EffectDefinitions;
}
