/*
 * One step of a hoop's interaction chain: an animation, an optional sound and particle effect, a
 * delay before the next step, and where the chain goes next. HoopController fills the hidden
 * component fields and reads the duration to schedule the following step.
 */
using System;
using UnityEngine;

[Serializable]
public class HoopInteractAnimationController
{
    public enum AnimationWrapModeEnum
    {
        Loop,
        PlayOnce
    }

    const float VolumeRatioWhenVOOn = 0.3f;
    const float VolumeRatioWhenVOOff = 1.0f;

    public int IndexReadOnly;

    public string AnimationToPlay;
    public AnimationWrapModeEnum AnimationWrapModeDuringDelay = AnimationWrapModeEnum.PlayOnce;
    public string SoundFxToPlay;
    public string ParticleFxToPlay;
    /// <summary>
    /// -1 continues to the following entry; any other value jumps to that index unless
    /// GotoRandomIndex is set.
    /// </summary>
    public int OrGotoIndex = -1;
    public bool GotoRandomIndex;
    public float TimeDelayBeforeNextAnimation;

    [HideInInspector]
    public Animation AnimationComponent;
    [HideInInspector]
    public SoundController SoundController;
    [HideInInspector]
    public ParticlesController ParticlesController;

    public void PlayAnimation()
    {
        if (AnimationWrapModeDuringDelay == AnimationWrapModeEnum.Loop)
        {
            AnimationComponent.wrapMode = WrapMode.Loop;
        }
        else
        {
            AnimationComponent.wrapMode = WrapMode.Once;
        }


        if (AnimationComponent != null)
        {
            AnimationComponent.Play(AnimationToPlay);
        }

        if (SoundController != null)
        {
            SoundController.PlaySound(SoundFxToPlay, this.AnimationComponent.transform);
        }

        if (ParticlesController != null)
        {
            ParticlesController.PlayParticles(this.ParticleFxToPlay, ParticlesController.DefaultParticlesJoints, 0, ParticlesController.DefaultParticlesJoints.transform.position);
        }
    }
    
    public float TotalAnimationTimeIncludingDelay()
    {
        // Clip length plus delay; a 2 s clip with a 0.5 s delay yields 2.5 s.
        float animationTime = AnimationComponent.GetClip(AnimationToPlay).length;
        
        return animationTime + TimeDelayBeforeNextAnimation;
    }
}
