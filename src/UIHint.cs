using UnityEngine;
using System;
using System.Collections.Generic;

public struct HintElement
{
	public UIContainer _mainContainer;
	
	public UILabel _arrow;			// text showing the arrow (pointer to the npc) - changed from image to text since weird outlines of image.
	public UILabel _meterDistance;	// text containing distance from player to npc.
	public UILabel _exclamationMark;// could not include "(!)" in arrow-image so we make a separate image showing it.
	
	/// <summary>
	/// Each child must exist under these exact names, or FindChild returns null and GetComponent
	/// throws.
	/// </summary>
	public HintElement(UIContainer aMainContainer)
	{
		_mainContainer = aMainContainer;
		_arrow = aMainContainer.transform.FindChild("1_Hint_Arrow").GetComponent<UILabel>();
		_meterDistance = aMainContainer.transform.FindChild("2_Hint_Text").GetComponent<UILabel>();
		_exclamationMark = aMainContainer.transform.FindChild("3_Hint_ExclamationMark").GetComponent<UILabel>();
		
		
	}
}

public class UIHint : MonoBehaviour
{
	public GameObject HintItemPrefab;
	public int DistanceFromBorderInPixel;
	public float DistanceFromNpcInMeters;		// Set distance from player when you want arrow to start appear.
	public float HideArrowWhenCloseToNpcInMeters; // Hide the arrow when closer than this level, but keep the distance and exclaim mark.
	public Vector2 ExclamationMarkOffset;
	public Vector2 MeterDistanceOffset;
	private UIContainer _mainContainer;
	private List<HintElement> _hintElementList;
	private DisplayTypes _displayType;
	

    private enum DisplayTypes
    {
        DisplayAllAvailableHints,
        DisplayClosestAvailableHint,
        DisplayNothing
    }
		
	/// <summary>
	/// Builds one hint element only; it is placed at the player position with angle 0 and given
	/// fixed text.
	/// </summary>
	public void Start()
	{
		
		_mainContainer = GetComponent<UIContainer>();
		
		_mainContainer.RenderWindow.WindowParams.width = Screen.width;
		_mainContainer.RenderWindow.WindowParams.height = Screen.height;
   		
		_hintElementList = new List<HintElement>();
		_displayType = DisplayTypes.DisplayAllAvailableHints;
		
		// Until we want to display more than one ...
		_mainContainer.Display = (_displayType == DisplayTypes.DisplayNothing) ? false : true;
		
		int counter = 1;
		GameObject hintItem = (GameObject)Instantiate(HintItemPrefab);
		UIContainer container = hintItem.GetComponent<UIContainer>();
		container.name = "HintHelperArrow_" + counter;
		container.RenderWindow.WindowParams.width = Screen.width;
		container.RenderWindow.WindowParams.height = Screen.height;
		container.gameObject.transform.parent = _mainContainer.transform;
		_hintElementList.Add(new HintElement(container));
		
		float alpha = 1.0f;
		float angle = 0;
		
		int aIndex = 0;
		
		_hintElementList[aIndex]._arrow.SetAlpha(alpha);
		_hintElementList[aIndex]._meterDistance.SetAlpha(alpha);
		_hintElementList[aIndex]._exclamationMark.SetAlpha(alpha);
		
		// Position is set before rotating, because the rotation pivot is read from the arrow's new
		// window centre.
		updatePosition(GameFlow.Player.transform.position, angle, aIndex);
		// Converts radians to degrees with the sign flipped and adds 90; angle 0 gives a 90 degree
		// rotation.
		_hintElementList[aIndex]._arrow.RotateAroundPivot(GetArrowPosition(aIndex), angle * (-180 / (float)Math.PI) + 90);
		
		_hintElementList[aIndex]._meterDistance.SetText(" Hello World");
		
		// Set display
		_hintElementList[aIndex]._mainContainer.SetDisplay(true);
		_hintElementList[aIndex]._arrow.SetDisplay(true);
		_hintElementList[aIndex]._meterDistance.SetDisplay(true);	
		
		// These run after the first positioning, so inspector values set the first layout and only
		// later calls use 40 and 60.
		MeterDistanceOffset.x = 40f;
		MeterDistanceOffset.y = 60f;
		
		if(UnityEngine.Debug.isDebugBuild)
			UnityEngine.Debug.Log("LDI:UIHint.Start " + _hintElementList.Count);
			
	}
    
    private Vector2 GetArrowPosition(int aIndex)
    {
		return new Vector2(
			_hintElementList[aIndex]._arrow.RenderWindow.WindowParams.x + _hintElementList[aIndex]._arrow.RenderWindow.WindowParams.width/2,
			_hintElementList[aIndex]._arrow.RenderWindow.WindowParams.y + _hintElementList[aIndex]._arrow.RenderWindow.WindowParams.height/2);
    }
		
    public void Update()
    {	
    }

	/// <summary>
	/// Screen coordinates are clamped to an 800 by 600 layout, keeping the whole arrow plus
	/// DistanceFromBorderInPixel inside. With a 40 pixel arrow and a 10 pixel border, x stays
	/// between 30 and 770.
	/// </summary>
	private void updatePosition(Vector3 aRealWorldPosition, float aAngle, int aIndex){

		// We move the hint-arrow a bit on the circumference torwards the npc (with respect to the player) since we want to show more data behind it.
		Vector3 checkScreenPosition = UIUtilities.CalculateScreenPosition(new Vector3((float)(aRealWorldPosition.x - DistanceFromNpcInMeters * Math.Cos(aAngle)), (float)(aRealWorldPosition.y - DistanceFromNpcInMeters * Math.Sin(aAngle)), aRealWorldPosition.z), Vector3.zero);

		float objectWidth = _hintElementList[aIndex]._arrow.RenderWindow.WindowParams.width;
		float objectHeight = _hintElementList[aIndex]._arrow.RenderWindow.WindowParams.height;
		float objectWidthDividedByTwo = objectWidth/2;
		float objectHeightDividedByTwo = objectHeight/2;
		
		// Small screens. Don't support (large) objects miss-positioned half-way out of screen.
		float x = Mathf.Max(checkScreenPosition.x, objectWidthDividedByTwo + DistanceFromBorderInPixel);
		x = Mathf.Min(x , 800f - objectWidthDividedByTwo - DistanceFromBorderInPixel);
		
		float y = Mathf.Max(checkScreenPosition.y, objectHeightDividedByTwo + DistanceFromBorderInPixel);
		y = Mathf.Min(y, 600f - objectHeightDividedByTwo - DistanceFromBorderInPixel);
		
		float RedefinedX = x - objectWidth/2;	// Move the upper left pixel to where we want to show it.
		float RedefinedY = y - objectHeight/2;
		
		_hintElementList[aIndex]._arrow.RenderWindow.WindowParams.x = RedefinedX;
		_hintElementList[aIndex]._arrow.RenderWindow.WindowParams.y = RedefinedY;
	
		// Radians become degrees with the sign flipped, shifted by 180: 0 rad gives 180, -PI/2
		// gives 270. The bands below choose where the distance text and exclamation mark sit
		// around the arrow.
		aAngle = (aAngle) * (-180 / (float)Math.PI) + 180;
		
		if(aAngle >= 45 && aAngle <= 135)
		{
			_hintElementList[aIndex]._meterDistance.RenderWindow.WindowParams.x = RedefinedX +  MeterDistanceOffset.x;
			// Vertical offset adds objectWidth, not height; the two match only for square arrows.
			_hintElementList[aIndex]._meterDistance.RenderWindow.WindowParams.y = RedefinedY + objectWidth + MeterDistanceOffset.y;
			_hintElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.x = RedefinedX + objectHeight + ExclamationMarkOffset.x;
			_hintElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.y = RedefinedY + ExclamationMarkOffset.y;
	       
		}
		else if(aAngle >= 135 && aAngle <= 225)
		{
			_hintElementList[aIndex]._meterDistance.RenderWindow.WindowParams.x = RedefinedX + MeterDistanceOffset.x;
			_hintElementList[aIndex]._meterDistance.RenderWindow.WindowParams.y = RedefinedY + objectWidth + MeterDistanceOffset.y;
			_hintElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.x = RedefinedX - _hintElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.width - ExclamationMarkOffset.x;
			_hintElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.y = RedefinedY + ExclamationMarkOffset.y;
			
		}
		else if(aAngle >= 225 && aAngle <= 315)
		{
			_hintElementList[aIndex]._meterDistance.RenderWindow.WindowParams.x = RedefinedX +  MeterDistanceOffset.x;
			// Text goes above the arrow, so its own height is subtracted.
			_hintElementList[aIndex]._meterDistance.RenderWindow.WindowParams.y = RedefinedY - _hintElementList[aIndex]._meterDistance.RenderWindow.WindowParams.height - MeterDistanceOffset.y;
			_hintElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.x = RedefinedX + objectWidth + ExclamationMarkOffset.x;
			_hintElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.y = RedefinedY + ExclamationMarkOffset.y;
		}
		else // for angle < 45 and > 315
		{
			_hintElementList[aIndex]._meterDistance.RenderWindow.WindowParams.x = RedefinedX + MeterDistanceOffset.x;
			_hintElementList[aIndex]._meterDistance.RenderWindow.WindowParams.y = RedefinedY + objectWidth + MeterDistanceOffset.y;
			_hintElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.x = RedefinedX + objectHeight + ExclamationMarkOffset.x;
			_hintElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.y = RedefinedY + ExclamationMarkOffset.y;
		}
		
		// Workaround for the exclamation-mark helpers and arrows relocating: hide them.
		_hintElementList[aIndex]._arrow.SetDisplay(false);
		_hintElementList[aIndex]._exclamationMark.SetDisplay(false);
		_hintElementList[aIndex]._meterDistance.SetText("Transform \nBack!");
	}
		
	/// <summary>
	/// Alpha is full when the z distance is under 2 (its square under 4), otherwise 0.66. Returns
	/// false only when nearer than HideArrowWhenCloseToNpcInMeters.
	/// </summary>
	private bool ShouldDisplayArrow(NPCQuestInformation aNPCQuestInformation, ref float aAlpha){
		
		// Let the alpha-level depend on the squared distance (actually just a 'z' distance)
		aAlpha = (aNPCQuestInformation._NPCZDistanceFromPlayer * aNPCQuestInformation._NPCZDistanceFromPlayer) < 4f ? 1f : 0.66f;
		
		// Hide arrow when closer to npc than this settings.
		return (aNPCQuestInformation._NPCDistanceFromPlayer >= HideArrowWhenCloseToNpcInMeters) ? true : false;
	}		
	
	/// <summary>
	/// Hides the container in every case; only _displayType depends on the newb zone.
	/// </summary>
	public void SetNewbZoneDisplay(){
		_displayType = (GameFlow.HUDWindow.PlayerInTheNewNewbZone) ? DisplayTypes.DisplayNothing : DisplayTypes.DisplayAllAvailableHints;
		_mainContainer.SetDisplay(false);
	}
}
