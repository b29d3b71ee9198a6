/*
 * Shows a toast's progress as "[progress/total]" text and, for a started task, a bar that grows
 * frame by frame toward a width proportional to progress. SetupProgressMeter picks the look from
 * the progress status and sets the target width. Update animates toward that width and does
 * nothing while the target holds the -1 sentinel.
 */
using UnityEngine;

public class UIToasterProgressMeter : MonoBehaviour
{
    #region member variables

    public UILabel Background = null;
    public UILabel ProgressMeter = null;
    public UILabel ProgressText = null;
    public AchievementIconStatus MeterBackgrounds;

    private const float MAX_SIZE_OF_PROGRESS_METER = 66f;
    /// <summary>
    /// A value of -1 turns the animation off; any other value is the target bar width.
    /// </summary>
    private float _totalWidthOfMeter = -1f;
    private const float SPEED_OF_METER_MOVEMENT_ANIMATION = 1.1f;
    private static Color NOT_STARTED_PROGRESS_TEXT_COLOR = new Color(0.54f, 0.545f, 0.49f);
    private static Color STARTED_COMPLETED_PROGRESS_TEXT_COLOR = new Color(0.3f, 0.4f, 0.1f);
    #endregion


    #region mUnityMonoBehaviour functions

    void Update() {
        if (_totalWidthOfMeter != -1) {
            // The bar grows by 1.1 per frame while its width is at or below the target, so it
            // stops at the first step past the target, at most 1.1 over. The step is per frame,
            // not per second.
            if (ProgressMeter.GetScale().x <= _totalWidthOfMeter) {
                ProgressMeter.SetScale(ProgressMeter.GetScale().x + SPEED_OF_METER_MOVEMENT_ANIMATION, ProgressMeter.GetScale().y);
            }
        }
    }

    #endregion mUnityMonoBehaviour functions


    #region utility functions

    public void SetupProgressMeter(ToasterValueObject toasterValueObject, bool ignoreFontColors) {
        // Resetting to -1 first stops any animation left over from the previous toast; only the
        // STARTED branch sets a new target.
        _totalWidthOfMeter = -1f;

        ProgressText.SetText("[" + toasterValueObject.TotalProgress.ToString() + "/" + toasterValueObject.TotalForCompletion.ToString() + "]");
        if (toasterValueObject.GetProgressStatus() == ToasterValueObject.ToasterProgressStatus.NOT_STARTED) {
            Background.SetDisplay(true);
            ProgressMeter.SetDisplay(false);
            Background.ChangeNormalBackground(MeterBackgrounds.IconInActive);
            if (!ignoreFontColors) {
                ProgressText.Style.normal.textColor = NOT_STARTED_PROGRESS_TEXT_COLOR;
            }
        } else if (toasterValueObject.GetProgressStatus() == ToasterValueObject.ToasterProgressStatus.STARTED) {
            Background.SetDisplay(true);
            ProgressMeter.SetDisplay(true);
            Background.ChangeNormalBackground(MeterBackgrounds.IconActive);
            int total = toasterValueObject.TotalForCompletion;
            int progress = toasterValueObject.TotalProgress;
            ProgressMeter.SetScale(0, ProgressMeter.GetScale().y);
            // The bar restarts from width 0. Example: 3 of 4 gives 66 * 3 / 4 = 49.5; the float
            // multiplication comes first, so the division is not integer division.
            _totalWidthOfMeter = MAX_SIZE_OF_PROGRESS_METER * progress / total;
            if (!ignoreFontColors) {
                ProgressText.Style.normal.textColor = STARTED_COMPLETED_PROGRESS_TEXT_COLOR;
            }
        } else {
            Background.SetDisplay(false);
            ProgressMeter.SetDisplay(false);
            if (!ignoreFontColors) {
                ProgressText.Style.normal.textColor = STARTED_COMPLETED_PROGRESS_TEXT_COLOR;
            }
            // Any other status hides both bars and shows total over total, whatever TotalProgress
            // holds.
            ProgressText.SetText("[" + toasterValueObject.TotalForCompletion.ToString() + "/" + toasterValueObject.TotalForCompletion.ToString() + "]");
        }
    }
    #endregion
}
