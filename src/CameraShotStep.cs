/*
 * Turns a scene camera zone on or off as a tutorial step and waits out its transition. SetFocus
 * finds the zone by the numeric id and keeps one active tutorial zone in
 * TutorialData.TutorialCamera. It copies the zone's in or out transition time into TimeToWait,
 * which the base Wait handling uses to end the step. A missing zone or a non-Wait setup aborts the
 * tutorial.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/Interactions/CameraShotStep")]
public class CameraShotStep : UIBaseTurorialInteraction 
{
    public int CameraZoneId;
    public bool StartCam;

    private CameraZone _tutorialCameraZone;

    public override Rect SetFocus()
    {
        GameObject camZone = GameFlow.GetSceneObject(CameraZoneId.ToString());

        if (camZone != null)
        {
            _tutorialCameraZone = camZone.GetComponent<CameraZone>();

            if (_tutorialCameraZone != null)
            {
                if (StartCam)
                {
                    TimeToWait = _tutorialCameraZone.InTransTime;

                    if (TutorialData.TutorialCamera != null)
                    {
                        TutorialData.TutorialCamera.StopCameraZone();
                    }

                    TutorialData.TutorialCamera = _tutorialCameraZone;
                    _tutorialCameraZone.StartCameraZone();
                }
                else
                {
                    TimeToWait = _tutorialCameraZone.OutTransTime;
                    // Clears the shared slot only when this zone holds it, so stopping zone 3
                    // while zone 5 is the active tutorial camera leaves zone 5 registered.
                    TutorialData.TutorialCamera = TutorialData.TutorialCamera == _tutorialCameraZone ? null : TutorialData.TutorialCamera;
                    _tutorialCameraZone.StopCameraZone();
                }
            }

            TutorialData.SetTutorialFocus(this.gameObject);
        }

        // Runs even when no scene object was found, so an unresolved id ends in an abort.
        ValidateInteractionParameters();

        return TutorialData.NO_AREA;
    }

    private void ValidateInteractionParameters()
    {
        if (_tutorialCameraZone == null)
        {
            GameFlow.TutorialManager.AbortTutorial(string.Format("Camera shot not found for tutorial step {0}", name));
        }
        if (ConditionType != UIValidation.Wait)
        {
            GameFlow.TutorialManager.AbortTutorial(string.Format("Camera shot step without using configuration UIValidation.Wait {0}", name));
        }
    }
}
