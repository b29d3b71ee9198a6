/*
 * Names two animation cycle modes in the nested CycleTypes namespace: Once as 0 and Loop as 1.
 */
using CutsceneAnimate.CycleTypes;
using UnityEngine;

namespace CutsceneAnimate
{
    namespace CycleTypes
    {

        public enum AnimationCycleEnum
        {
            Once,
            Loop
        }
    }

}
