/*
 * Shows one expandable achievement row and its list of conditions. SetupAchievementDescription
 * fills title, description, points, rewards, icon and progress meter, choosing backgrounds by
 * completion status. Clicking the expand button sends its message, which alternates between
 * ShowConditions and HideConditions, with the row index as data. ShowConditions builds condition
 * rows from a template, scales the row up, slides the button down and sends
 * SlideOutOtherConditions upward with the index and added height. HideConditions scales back down
 * and sends SlideInOtherConditions. SlideDescriptionDown and SlideDescriptionUp move the row
 * relative to the default position Start records, so Start must run before any slide.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAchievementDescription : MonoBehaviour 
{
	/// <summary>
	/// Subtracted from each condition's height when stacking, so consecutive conditions overlap by
	/// 16 units.
	/// </summary>
	private const int SPACING_BETWEEN_CONDITIONS 		= 16;
	/// <summary>
	/// Vertical offset of the first condition inside the conditions container.
	/// </summary>
	private const int CONDITIONS_PLACEMENT_OFFSET 		= 15;
	/// <summary>
	/// Extra height added below the last condition so the expand button still shows.
	/// </summary>
	private const float WIDTH_OF_VISIBLE_EXPAND_BUTTON 	= 24;
	#region public members
	public UILabel Background;
	public UILabel Description;
	public UILabel AchievementIcon;
	public UILabel Points;

	public UIButton ExpandConditionsButton;

	public UIContainer ConditionsContainer;
	public UIContainer ConditionsTemplate;

	public UIToasterProgressMeter ProgressMeter;
	public UIAchievementReward AchievementReward;
	/// <summary>
	/// Indexed by (int) completion status, so the list needs one entry per status value in enum
	/// order.
	/// </summary>
	public List<AchievementBackgroundTexture> AchievementBackgrounds;
	/// <summary>
	/// Indexed the same way as AchievementBackgrounds, by (int) completion status.
	/// </summary>
	public List<Texture2D> ConditionsBackground;
	#endregion

	#region private members
	private AchievementValueObject _achievementValueObject;

	private UITransitionHandler _transitionHandler;
	private UIContainer _parentContainer;
	private AchievementDescriptionSlideParams _slideParams;
	private Vector2 _expandButtonDefaultPosition;
	private Vector2 _parentContainerDefaultScale;
	private Vector2 _parentContainerDefaultPosition;
	/// <summary>
	/// Height the conditions panel adds, set by ShowConditions and reused when hiding, so hiding
	/// depends on a prior show.
	/// </summary>
	private float _totalScaleOfConditionsContainer;

	private int _index;
	private bool _isLastDescription;

	/// <summary>
	/// Cleared whenever a transition starts; Update sets it again only on the last description,
	/// once its transition has ended.
	/// </summary>
	private bool _doneCheckingForTransition = true;

	private Texture2D _backgroundExpandedBackground;
	private Texture2D _backgroundNormalBackground;
	#endregion

	private void Start()
	{
		_transitionHandler 				= transform.GetComponent<UITransitionHandler>();
		_parentContainer 				= transform.GetComponent<UIContainer>();
		// Defaults are captured before any transition runs, because every slide and scale is
		// measured from them.
		_parentContainerDefaultScale 	= _parentContainer.GetScale();
		_parentContainerDefaultPosition = _parentContainer.GetPosition();
		_expandButtonDefaultPosition	= ExpandConditionsButton.GetPosition();
		_slideParams 					= new AchievementDescriptionSlideParams();
		// The template stays hidden; it is shown only while conditions are being cloned from it.
		ConditionsTemplate.SetDisplay(false);
	}

	private void Update()
	{
		//Check if IsInTransition ended
		if (_isLastDescription && !_transitionHandler.IsInTransition() && !_doneCheckingForTransition)
		{
			_doneCheckingForTransition = true;
		}
	}

	public void SetupAchievementDescription(AchievementValueObject achievementValueObject, int index)
	{
		_achievementValueObject	= achievementValueObject;
		_index  				= index;
		// The status enum value picks the background pair, so an out-of-range status throws.
		AchievementBackgroundTexture achievementBackgroundTexture = AchievementBackgrounds[(int)achievementValueObject.GetStatus()];
		_backgroundNormalBackground		= achievementBackgroundTexture.NormalTexture;
		_backgroundExpandedBackground	= achievementBackgroundTexture.ExpandedTexture;

		Background.SetText(_achievementValueObject.Title);
		Background.Style.normal.background		= _backgroundNormalBackground;

		Description.SetText(_achievementValueObject.Description);
		Points.SetText(_achievementValueObject.Points.ToString() + " points");

		// The index becomes the click data, so ShowConditions and HideConditions receive it as a
		// string.
		ExpandConditionsButton.MessageDataOnClick = _index.ToString();

        UIContainer achievementRewardContainer = AchievementReward.transform.GetComponent<UIContainer>();
		// The reward panel is shown only for achievements not yet completed.
		if (achievementValueObject.GetStatus() != AchievementValueObject.AchievementCompletionStatus.COMPLETED)
		{
            achievementRewardContainer.SetDisplay(true);
			AchievementReward.SetupRewards(achievementValueObject);
		}
		else
		{
            achievementRewardContainer.SetDisplay(false);
		}

		SetupAchievementIcon(achievementValueObject);

		ToasterValueObject toasterValueObject = MakeToasterValueObject(achievementValueObject);
		ProgressMeter.SetupProgressMeter(toasterValueObject, false);
	}

	public void SlideDescriptionDown(AchievementDescriptionSlideParams slideParams)
	{
		// The target is the default y plus the conditions height: a default y of 120 with 80 of
		// conditions ends at 200. The slide always starts from the default position, not the
		// current one.
		Vector2 endVector2Position 		= new Vector2(_parentContainerDefaultPosition.x, _parentContainerDefaultPosition.y + slideParams.TotalScaleOfConditions);

		// Restores default scale so a row that was expanded is not left tall while it moves.
		_parentContainer.SetScale(_parentContainerDefaultScale);

		// Only a slide runs here; the row's height does not animate.
		_transitionHandler.ScaleY 		= false;
		_transitionHandler.Slide 		= true;
		_transitionHandler.SetTransitionSlide(_parentContainerDefaultPosition, endVector2Position);


		ResetExpandButtonPosition();

		_doneCheckingForTransition = false;
	}

	public void SlideDescriptionUp(bool resetConditions)
	{
		//only call on slide up for (the description that was expanded)/(after slidedown)
		if (resetConditions)
		{
			_parentContainer.SetScale(_parentContainerDefaultScale);
			ResetConditionsWindow();
		}
		
		Vector2 endVector2Position 		= new Vector2(_parentContainerDefaultPosition.x, _parentContainerDefaultPosition.y);

		// With conditions reset the scale was already snapped back, so only the slide runs;
		// otherwise the scale is animated as well.
		_transitionHandler.ScaleY 		= (!resetConditions);
		_transitionHandler.Slide 		= true;

		// Starts from the current position, so a row interrupted mid-slide still ends at its
		// default.
		_transitionHandler.SetTransitionSlide(_parentContainer.GetPosition(), endVector2Position);

		_doneCheckingForTransition = false;
	}

	public void TransitionAndHideConditions()
	{
		_doneCheckingForTransition = false;

		// The button's current message doubles as the expanded flag; a collapsed row does nothing
		// here.
		if (ExpandConditionsButton.MessageOnClick == "HideConditions")
		{
			// The ratio back from expanded height: a default of 60 with 90 of conditions gives 60
			// / 150 = 0.4, the inverse of the ShowConditions factor.
			float scaleDist = _parentContainerDefaultScale.y/(_totalScaleOfConditionsContainer + _parentContainerDefaultScale.y);

			_transitionHandler.ScaleY = true;
			_transitionHandler.SetScaleYTransition(_parentContainer.GetScale().y, 1, scaleDist);
			ResetConditionsWindow();
		}
	}

	public int Index
	{
		get {return _index; }
		set{ _index = value;}
	}

	public bool IsLastDescription
	{
		set {_isLastDescription = value; }
	}

	private void SetupAchievementIcon(AchievementValueObject achievementValueObject)
	{
		AchievementIconStatus ages 			= AchievementIcon.GetComponent<AchievementIconStatus>();
		string bevelStateIcon 				= "ACH_" + achievementValueObject.Icon + "_On";
		string backgroundStateIcon 			= "ACH_" + achievementValueObject.Icon + "_On";

		ages.IconActive 					= GameFlow.IconBankManager.GetItemIcon(bevelStateIcon);
		ages.IconInActive 					= GameFlow.IconBankManager.GetItemIcon(backgroundStateIcon);
		
		// Only NOT_STARTED shows the inactive icon; every other status shows the active one.
		if (achievementValueObject.GetStatus() == AchievementValueObject.AchievementCompletionStatus.NOT_STARTED)
		{
			AchievementIcon.Style.normal.background = ages.IconInActive;
		}
		else
		{
			AchievementIcon.Style.normal.background = ages.IconActive;
		}
	}

	private void ResetConditionsWindow()
	{
		ResetExpandButtonPosition();
		Background.Style.normal.background		= _backgroundNormalBackground;

		// Resetting the message makes the next click call ShowConditions again.
		ExpandConditionsButton.MessageOnClick 	= "ShowConditions";
		ExpandConditionsButton.ButtonSelection(false);
	}
	
	private void ShowConditions(string index)
	{
		Background.Style.normal.background			= _backgroundExpandedBackground;

		// Rebuilds the conditions each time the row expands, so they reflect the current value
		// object.
		_totalScaleOfConditionsContainer			= SetupConditionsAndReturnTotalScale();

		_transitionHandler.ScaleY 					= true;
		_transitionHandler.Slide 					= false;

		_doneCheckingForTransition = false;

		// Growth factor from default height: 60 plus 90 of conditions gives 150 / 60 = 2.5.
		float scaleDist = (_totalScaleOfConditionsContainer + _parentContainerDefaultScale.y)/_parentContainerDefaultScale.y;
		_transitionHandler.SetScaleYTransition(_parentContainerDefaultScale.y, 1, scaleDist);

		Vector2 currentVector2Positon 				= _expandButtonDefaultPosition;
		// The button slides down by the conditions height so it sits below the expanded panel.
		Vector2 endVector2Position 					= new Vector2(_expandButtonDefaultPosition.x, _expandButtonDefaultPosition.y + _totalScaleOfConditionsContainer);
		ExpandConditionsButton.MessageOnClick 	    = "HideConditions";
		ExpandConditionsButton.ButtonSelection(true);
		ExpandConditionsButton.transform.GetComponent<UITransitionHandler>().SetTransitionSlide(currentVector2Positon, endVector2Position);

		//notify parent to slide other description down 
		_slideParams.IndexOfSelectedDescription = int.Parse(index);
		_slideParams.TotalScaleOfConditions		= _totalScaleOfConditionsContainer;
		// Sent upward so an ancestor that handles SlideOutOtherConditions can move the other rows
		// down.
		gameObject.SendMessageUpwards( "SlideOutOtherConditions", _slideParams);
	}
		
	private void HideConditions(string index)
	{
		//Call to scale _parentContainer down during the spin down
		TransitionAndHideConditions();
		//notify parent to slide other description up to default positon
		_slideParams.IndexOfSelectedDescription = int.Parse(index);
		_slideParams.TotalScaleOfConditions		= _totalScaleOfConditionsContainer;
		gameObject.SendMessageUpwards( "SlideInOtherConditions", _slideParams);
	}

	private void ResetExpandButtonPosition()
	{
		Vector2 currentVector2Positon 				= ExpandConditionsButton.GetPosition();
		Vector2 endVector2Position 					= _expandButtonDefaultPosition;
		ExpandConditionsButton.transform.GetComponent<UITransitionHandler>().SetTransitionSlide(currentVector2Positon, endVector2Position);
	}

	private float SetupConditionsAndReturnTotalScale()
	{
		// Destroy is deferred to the end of the frame, so old rows still exist while new ones are
		// created.
		DestroyAllConditions();
		
		float totalHeightOfScrollableObject 	= 0;
		
		// Shown during cloning so copies start visible; hidden again after the loop.
		ConditionsTemplate.SetDisplay(true);
	
		for (int i = 0; i < _achievementValueObject.Conditions.Count; i ++)
		{
			GameObject condition 				= (GameObject) Instantiate(ConditionsTemplate.gameObject);
			condition.transform.parent 			= ConditionsContainer.gameObject.transform;
			
			UIAchievementConditionStatus conditionStatus 	= condition.GetComponent<UIAchievementConditionStatus>();
			UIContainer conditionContainer 					= condition.GetComponent<UIContainer>();
			
			condition.name 							= _achievementValueObject.Conditions[i].Title;
			conditionStatus.SetupConditions(_achievementValueObject.Conditions[i]);
			// Rows step by height minus 16 plus 15: with 40-unit rows, i = 2 sits at 24 * 2 + 15 =
			// 63.
			conditionContainer.SetPosition(conditionContainer.GetPosition().x , 
			                               (conditionContainer.GetScale().y - SPACING_BETWEEN_CONDITIONS) * i + CONDITIONS_PLACEMENT_OFFSET);//cover over the normal texture offset ,blank space between them
			
			if (i == 0)
			{
				conditionStatus.SetupTopBevelTexture();
			}
			if (i == _achievementValueObject.Conditions.Count - 1)
			{
				conditionStatus.SetupBottomBevelTexture();
				// Total height is the last row's y plus its height plus 24 plus 16: three 40-unit
				// rows give 63 + 40 + 24 + 16 = 143. With no conditions it stays 0.
				totalHeightOfScrollableObject = conditionContainer.GetPosition().y + conditionContainer.GetScale().y + WIDTH_OF_VISIBLE_EXPAND_BUTTON + SPACING_BETWEEN_CONDITIONS;
			}
			
			ConditionsContainer.UpdateChilds();
		}
		ConditionsContainer.SetScale(ConditionsContainer.GetScale().x, totalHeightOfScrollableObject);
		UILabel conditionsBackground = ConditionsContainer.transform.FindChild("Background").GetComponent<UILabel>();
		// The panel background is chosen by completion status, like the row background.
		conditionsBackground.Style.normal.background = ConditionsBackground[(int)_achievementValueObject.GetStatus()];
		conditionsBackground.SetScale(conditionsBackground.GetScale().x, totalHeightOfScrollableObject);
		ConditionsTemplate.SetDisplay(false);

		return totalHeightOfScrollableObject;
	}

	private void DestroyAllConditions()
	{
		for (int i = 0; i < ConditionsContainer.transform.childCount ; i++)
		{
			GameObject child = ConditionsContainer.transform.GetChild(i).gameObject;
			// The Background child belongs to the container and is kept; only condition rows are
			// removed.
			if (child.name != "Background")
			{
				Destroy(child);
			}
		}
	}

	private ToasterValueObject MakeToasterValueObject(AchievementValueObject achievementValueObject)
	{
		ToasterValueObject toasterValueObject 		= new ToasterValueObject();
		toasterValueObject.Title 					= achievementValueObject.Title;
		toasterValueObject.IconName 				= "ACH_" + achievementValueObject.Icon + "_On";
		toasterValueObject.TotalProgress 			= achievementValueObject.TotalProgress;
		toasterValueObject.TotalForCompletion 		= achievementValueObject.TotalForCompletion;

		return toasterValueObject;
	}
}
