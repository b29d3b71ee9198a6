/*
 * Shows an achievement's progress as bracketed text and, for started achievements, as a bar that
 * grows each frame toward a width proportional to progress. SetupProgressMeter sets the target
 * width and Update animates toward it.
 */
using UnityEngine;

public class UIAchievementProgressMeter : MonoBehaviour
{
	private const float MAX_SIZE_OF_PROGRESS_METER = 66.0f;
	
	private const float SPEED_OF_METER_MOVEMENT_ANIMATION = 1.1f;
	
	public AchievementIconStatus MeterBackgrounds;
	
	public UILabel Background;
	
	public UILabel ProgressMeter;
	
	/// <summary>
	/// Target bar width; -1 means no animation is running.
	/// </summary>
	private float _totalWidthOfMeter = -1;
	
	public UILabel ProgressText;
		
	private static Color NOT_STARTED_PROGRESS_TEXT_COLOR = new Color(0.54f, 0.545f, 0.49f);
	private static Color STARTED_COMPLETED_PROGRESS_TEXT_COLOR = new Color(0.3f, 0.4f, 0.1f);
	
	private void Update()
	{
		if (_totalWidthOfMeter != -1)
		{
			// The bar grows by a fixed step per frame, not per second, and stops at the first
			// width above the target, so the final width can overshoot by up to one step.
			if (ProgressMeter.GetScale().x <= _totalWidthOfMeter)
			{
				ProgressMeter.SetScale(ProgressMeter.GetScale().x + SPEED_OF_METER_MOVEMENT_ANIMATION, ProgressMeter.GetScale().y);
			}
		}
	}
	
	public void SetupProgressMeter(AchievementValueObject achievementValueObject, bool ignoreFontColors)
	{
		// Clearing the target first stops any animation left from an earlier setup when the new
		// state is not started or complete.
		_totalWidthOfMeter = -1;
		ProgressText.SetText("[" + achievementValueObject.TotalProgress.ToString() + "/" + achievementValueObject.TotalForCompletion.ToString() + "]");
		if (achievementValueObject.GetStatus() == AchievementValueObject.AchievementCompletionStatus.NOT_STARTED)
		{
			Background.SetDisplay(true);
			ProgressMeter.SetDisplay(false);
			
			Background.ChangeNormalBackground(MeterBackgrounds.IconInActive);
			
			if (!ignoreFontColors)
			{
				ProgressText.Style.normal.textColor = NOT_STARTED_PROGRESS_TEXT_COLOR;
			}
		}
		else if (achievementValueObject.GetStatus() == AchievementValueObject.AchievementCompletionStatus.STARTED )
		{
			Background.SetDisplay(true);
			ProgressMeter.SetDisplay(true);
			
			Background.ChangeNormalBackground(MeterBackgrounds.IconActive);
			
			int max = achievementValueObject.TotalForCompletion;
			int current = achievementValueObject.TotalProgress;
			
			ProgressMeter.SetScale(0, ProgressMeter.GetScale().y);
			// MAX_SIZE_OF_PROGRESS_METER is a float, so the product and the division are floating
			// point: 3 of 6 gives 66 * 3 / 6 = 33.
			_totalWidthOfMeter = (MAX_SIZE_OF_PROGRESS_METER * current/max);
			if (!ignoreFontColors)
			{
				ProgressText.Style.normal.textColor = STARTED_COMPLETED_PROGRESS_TEXT_COLOR;
			}
		}
		else
		{
			Background.SetDisplay(false);
			ProgressMeter.SetDisplay(false);
			
			if (!ignoreFontColors)
			{
				ProgressText.Style.normal.textColor = STARTED_COMPLETED_PROGRESS_TEXT_COLOR;
			}
			
			// Completed achievements show the total on both sides, replacing the text set above.
			ProgressText.SetText("[" + achievementValueObject.TotalForCompletion.ToString() + "/" + achievementValueObject.TotalForCompletion.ToString() + "]");
		}
	}
}
