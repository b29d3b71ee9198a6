/*
 * Fills one condition row with the title text, then a checkbox graphic and text colour chosen by
 * whether the condition is complete. SetupConditions hides both bevel labels, so
 * SetupTopBevelTexture or SetupBottomBevelTexture must be called after it for a bevel to stay
 * visible.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAchievementConditionStatus : MonoBehaviour
{
	public List<Texture2D> ConditionStatusGraphic;
	
	public UILabel TopBevelTexture;
	
	public UILabel BottomBevelTexture;
	
	public UILabel ConditionText;

	public UILabel ConditionStatusCheckBox;

	private static Vector2 TITLE_TEXT_CONTENT_OFFSET = new Vector2(25, 0);
	private static Color COMPLETED_CONDITION_TEXT_COLOR = new Color(0.63f, 0.65f, 0.57f);
	private static Color INPROGRESS_CONDITION_TEXT_COLOR = Color.white;

	/// <summary>
	/// The values double as indices into ConditionStatusGraphic, so that list needs at least two
	/// entries: the incomplete graphic at 0 and the complete one at 1.
	/// </summary>
	private enum ConditionStatus
	{
		NOT_STARTED_OR_STARTED = 0,
		COMPLETED = 1
	}

	public void SetupConditions(Achievement.PackagedData.Condition condition)
	{
		TopBevelTexture.SetDisplay(false);
		BottomBevelTexture.SetDisplay(false);
		ConditionText.SetText(condition.Title);

		if (condition.IsComplete)
		{
			ConditionStatusCheckBox.Style.normal.background = ConditionStatusGraphic[(int)ConditionStatus.COMPLETED];
			ConditionText.Style.normal.textColor = COMPLETED_CONDITION_TEXT_COLOR;
		}
		else
		{
			ConditionStatusCheckBox.Style.normal.background = ConditionStatusGraphic[(int)ConditionStatus.NOT_STARTED_OR_STARTED];
			ConditionText.Style.normal.textColor = INPROGRESS_CONDITION_TEXT_COLOR;
		}
	}

	public void SetupTopBevelTexture()
	{
		TopBevelTexture.SetDisplay(true);
	}

	public void SetupBottomBevelTexture()
	{
		BottomBevelTexture.SetDisplay(true);
	}
}
