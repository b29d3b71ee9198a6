/// <summary>
/// Message payload naming which description expanded and how tall its conditions grew.
/// </summary>
public class AchievementDescriptionSlideParams
{
	public int IndexOfSelectedDescription;
	public float TotalScaleOfConditions;

	public AchievementDescriptionSlideParams()
	{

	}
}
