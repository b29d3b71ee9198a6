/*
 * Holds the kinds of cutscene action in the nested ActionTypes namespace, from CameraAct at 0 to
 * Rotate at 5.
 */
namespace CutsceneActionTypes {
    using CutsceneActionTypes.ActionTypes;
    using UnityEngine;

    namespace ActionTypes {

        public enum ActionTypeEnum {
            CameraAct,
            Animate,
            PlayVFX,
            PlaySFX,
            Translate,
            Rotate
        }
    }
}
