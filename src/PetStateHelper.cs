/*
 * Picks and starts pet animations for the pet state classes, and tracks when the current clip
 * ends. Each state keeps its own last-change time and clip length and passes them in by ref.
 * PlayAnimIfValid sets both when it starts a clip. PreviousAnimDone later compares them with
 * Time.time to decide when the next step may run.
 */
using UnityEngine;
using System.Collections.Generic;

public class PetStateHelper
{
    public static bool PlayAnimIfValid(PetAnimInfo.AnimType animType, ref float lastAnimChangeTime, ref float nextAnimationChangeDelay, PetInformation petInformation, AnimationController animationController, bool playNow)
    {
        if (animType != PetAnimInfo.AnimType.NONE)
        {
            // With playNow the timer is ignored. Otherwise a new clip starts only once the
            // previous one has run its full length.
            if(playNow || PreviousAnimDone(lastAnimChangeTime, nextAnimationChangeDelay))
            {
                List<PetAnimInfo> animList = petInformation.GetAnimListWithType(animType);
                if (animList != null && animList.Count > 0)
                {
                    string animationToPlay = GetAnimationToPlay(animList);
                    if (!string.IsNullOrEmpty(animationToPlay))
                    {
                        // The IsPlaying guard lets callers request the same type every frame
                        // without restarting a clip that is already running.
                        if (!animationController.IsPlaying(animationToPlay))
                        {
                            petInformation.SetXScale();
                            if (playNow)
                            {
                                // A forced change blends over a quarter second. A timed change
                                // cuts straight to the new clip.
                                animationController.CrossFade(animationToPlay, 1f / 4f);
                            }
                            else
                            {
                                animationController.Play(animationToPlay);
                            }
                            lastAnimChangeTime = Time.time;
                            // The clip length becomes the wait that PreviousAnimDone checks
                            // against, so the next timed change waits for this clip to end.
                            nextAnimationChangeDelay = animationController.GetLength(animationToPlay);
                        }
                        // True means a non-empty clip name was found, even if that clip was
                        // already playing and nothing was restarted.
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Names the clip by the entry's Type, plus the list index for every entry after the first. For
    /// example, the weights Idle 1 and Idle 3 give a total of 4, and a roll of 2.5 skips entry 0
    /// (2.5 ≥ 1, leaving 1.5) and picks "Idle1".
    /// </summary>
    private static string GetAnimationToPlay(List<PetAnimInfo> animList)
    { 
        string result = string.Empty;

        if(animList != null)
        {
            result = animList[0].Type.ToString();
            if (animList.Count > 1)
            {
                // Calculate total ratio weight
                float ratioWeight = 0f;
                foreach (PetAnimInfo petAnimInfo in animList)
                {
                    if (petAnimInfo != null)
                    {
                        ratioWeight += petAnimInfo.PlayRatio;
                    }
                }

                // Roll random animation                                
                float random = Random.Range(0f, ratioWeight);
                for (int i = 0; i < animList.Count; ++i)
                {
                    if (animList[i] != null)
                    {
                        if (random < animList[i].PlayRatio)
                        {
                            result = animList[i].Type.ToString() + (i>0?i.ToString():string.Empty);
                            break;
                        }
                        else
                        {
                            random -= animList[i].PlayRatio;
                        }
                    }
                }
            }
        }
        return result;
    }

    public static bool PreviousAnimDone(float lastAnimChangeTime, float nextAnimationChangeDelay)
    {
        // Strictly greater: with last 10 and delay 2, this is false at time 12 and true just
        // after.
        return ((Time.time - lastAnimChangeTime) > nextAnimationChangeDelay);
    }
}
