/*
 * Points on-screen arrows toward quest NPCs. NPCQuestInformation takes a snapshot of one NPC
 * relative to GameFlow.Player: its position, whole-meter distance, planar angle and depth gap.
 * UIQuestFinder walks a list of these snapshots and, for each NPC that passes ShouldDisplayArrow,
 * reuses or instantiates one prefab element. It places that element with updatePosition, rotates
 * its arrow about the arrow's own center and writes the distance label. In
 * DisplayClosestAvailableQuest mode the list is first sorted by distance and only the nearest
 * eligible NPC is shown, and pooled elements left unused in a pass are hidden rather than
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Snapshot of one NPC relative to the player, computed once at construction; it does not follow
/// later movement of either.
/// </summary>
public struct NPCQuestInformation
{
	public UnityEngine.Vector3 _NPCPosition;
	public float _NPCZDistanceFromPlayer;
	public float _NPCDistanceFromPlayer;
	public float _NPCAngle;

	/// <summary>
	/// Requires a BoxCollider on the NPC and an existing GameFlow.Player. The position is shifted
	/// by the collider center, adding its y and subtracting its x.
	/// </summary>
	public NPCQuestInformation(GameObject aNPCGameObject)
	{
		var npcCenter = aNPCGameObject.GetComponent<BoxCollider>().center;

		_NPCPosition = aNPCGameObject.transform.position;
		_NPCPosition.y += npcCenter.y;
		_NPCPosition.x -= npcCenter.x;

		var playerPosition = GameFlow.Player.transform.position;
		// The int cast truncates to whole meters, e.g. 12.9 becomes 12, so NPCs in the same whole
		// meter compare as equal when sorted.
		_NPCDistanceFromPlayer = (int)UnityEngine.Vector3.Distance(playerPosition, _NPCPosition);

		var toNpc = _NPCPosition - playerPosition;
		// The angle is measured in the x/y plane only, in radians within -π..π: 0 means the NPC
		// lies toward +x and π/2 toward +y.
		_NPCAngle = (float)Math.Atan2(toNpc.y, toNpc.x);

		// Signed depth gap; ShouldDisplayArrow only uses its square.
		_NPCZDistanceFromPlayer = _NPCPosition.z - playerPosition.z;
	}
}

/// <summary>
/// Handles on one instantiated finder prefab: its container plus the arrow, distance and
/// exclamation labels.
/// </summary>
public struct QuestFinderElement
{
	public UIContainer _mainContainer;
	public UILabel _arrow;
	public UILabel _meterDistance;
	public UILabel _exclamationMark;

	/// <summary>
	/// Looks the three labels up by child name, so the prefab must contain children with exactly
	/// these names.
	/// </summary>
	public QuestFinderElement(UIContainer aMainContainer)
	{
		_mainContainer = aMainContainer;

		_arrow = aMainContainer.transform.FindChild("1_QF_Arrow").GetComponent<UILabel>();
		_meterDistance = aMainContainer.transform.FindChild("2_QF_DistanceMeter").GetComponent<UILabel>();
		_exclamationMark = aMainContainer.transform.FindChild("3_QF_ExclamationMark").GetComponent<UILabel>();
	}
}

/// <summary>
/// Orders snapshots by ascending whole-meter distance; equal distances return 0, and List.Sort does
/// not keep their original relative order.
/// </summary>
public class NPCInformationDistanceSorter : IComparer<NPCQuestInformation>
{
	public int Compare(NPCQuestInformation a, NPCQuestInformation b)
	{
		NPCQuestInformation ai = a;
		NPCQuestInformation bi = b;

		return ai._NPCDistanceFromPlayer.CompareTo(bi._NPCDistanceFromPlayer);
	}
}


public class UIQuestFinder : MonoBehaviour
{
	public GameObject QuestFinderItemPrefab;

	/// <summary>
	/// Pixel margin kept between an arrow and the edges of the 800x600 clamping area in
	/// updatePosition.
	/// </summary>
	public int DistanceFromBorderInPixel;
	/// <summary>
	/// How far back from the NPC, toward the player, the arrow is anchored before being projected
	/// to the screen.
	/// </summary>
	public float DistanceFromNpcInMeters;
	/// <summary>
	/// NPCs closer than this many meters get no arrow (see ShouldDisplayArrow).
	/// </summary>
	public float HideArrowWhenCloseToNpcInMeters;
	/// <summary>
	/// Added to the label positions chosen per screen side in updatePosition.
	/// </summary>
	public Vector2 ExclamationMarkOffset;
	public Vector2 MeterDistanceOffset;

	// List of All QuestFinder element created
	List<QuestFinderElement> _questFinderElementList;
	/// <summary>
	/// Snapshots to display; SortNPCList sorts this list in place when in closest-quest mode.
	/// </summary>
	List<NPCQuestInformation> _NPCQuestInformationList;

	// Main container of the prefab
	UIContainer _mainContainer;

	enum DisplayTypes
	{
		DisplayAllAvailableQuests = 0,
		DisplayClosestAvailableQuest = 1,
		DisplayNothing = 2
	}

	/// <summary>
	/// Set to DisplayAllAvailableQuests in Start; HideQuestFinderArrow switches it between that
	/// value and DisplayNothing.
	/// </summary>
	DisplayTypes _displayType;

	// Use this for initialization
	public void Start()
	{
		_NPCQuestInformationList = new List<NPCQuestInformation>();
		_mainContainer = GetComponent<UIContainer>();

		// The root container is sized to the current screen, and each element created later gets
		// the same size.
		_mainContainer.RenderWindow.WindowParams.width = Screen.width;
		_mainContainer.RenderWindow.WindowParams.height = Screen.height;

		_questFinderElementList = new List<QuestFinderElement>();

		_displayType = DisplayTypes.DisplayAllAvailableQuests;

		_mainContainer.Display = _displayType != DisplayTypes.DisplayNothing;
	}

	/// <summary>
	/// Center of the arrow label's rect, used as its rotation pivot; it must be read after
	/// updatePosition has written this pass's x and y.
	/// </summary>
	Vector2 GetArrowPosition(int aIndex)
	{
		return new Vector2(_questFinderElementList[aIndex]._arrow.RenderWindow.WindowParams.x +
					  	   _questFinderElementList[aIndex]._arrow.RenderWindow.WindowParams.width / 2,
						   _questFinderElementList[aIndex]._arrow.RenderWindow.WindowParams.y +
						   _questFinderElementList[aIndex]._arrow.RenderWindow.WindowParams.height / 2);
	}

	/// <summary>
	/// Refreshes every arrow in one pass. indexElement counts elements actually used, kept apart
	/// from i because NPCs failing ShouldDisplayArrow take no element; e.g. if only NPCs 0 and 2
	/// qualify, they use elements 0 and 1.
	/// </summary>
	void SortNPCList()
	{
		if (_displayType == DisplayTypes.DisplayClosestAvailableQuest)
		{
			_NPCQuestInformationList.Sort(new NPCInformationDistanceSorter());
		}

		int indexElement = 0;

		if (_displayType != DisplayTypes.DisplayNothing && _NPCQuestInformationList.Count > 0)
		{
			for (int i=0; i < _NPCQuestInformationList.Count; i++)
			{
				float alpha = 0;
				if (ShouldDisplayArrow(_NPCQuestInformationList[i], ref alpha))
				{

					// The pool grows lazily: a new prefab instance is made only once every
					// existing element is already used in this pass. Its name carries the NPC
					// index i at creation time, which later passes need not match.
					if (_questFinderElementList.Count < indexElement + 1)
					{

						var instance = (GameObject)Instantiate(QuestFinderItemPrefab);
						var uiContainer = instance.GetComponent<UIContainer>();

						uiContainer.name = "QuestFinderArrow_" + i;
						uiContainer.RenderWindow.WindowParams.width = Screen.width;
						uiContainer.RenderWindow.WindowParams.height = Screen.height;

						uiContainer.gameObject.transform.parent = _mainContainer.transform;

						_questFinderElementList.Add(new QuestFinderElement(uiContainer));
					}

					_questFinderElementList[indexElement]._arrow.SetAlpha(alpha);
					_questFinderElementList[indexElement]._meterDistance.SetAlpha(alpha);
					_questFinderElementList[indexElement]._exclamationMark.SetAlpha(alpha);

					// Position first, then rotate, because GetArrowPosition reads the rect that
					// updatePosition has just written.
					updatePosition(_NPCQuestInformationList[i]._NPCPosition, _NPCQuestInformationList[i]._NPCAngle, indexElement);

					// Radians become degrees with the sign flipped plus 90; e.g. angle 0 (NPC
					// toward +x) gives 90 degrees, and angle π/2 gives 0.
					_questFinderElementList[indexElement]._arrow.RotateAroundPivot(GetArrowPosition(indexElement),
					                                                _NPCQuestInformationList[i]._NPCAngle * -180 / (float)Math.PI + 90);

					// The label is capped at 999, e.g. 1500 meters shows as "999m".
					_questFinderElementList[indexElement]._meterDistance.SetText(string.Format("{0}m", Math.Min(_NPCQuestInformationList[i]._NPCDistanceFromPlayer, 999)));

					_questFinderElementList[indexElement]._mainContainer.SetDisplay(true);
					_questFinderElementList[indexElement]._arrow.SetDisplay(true);
					_questFinderElementList[indexElement]._meterDistance.SetDisplay(true);

					indexElement++;

					// The list was sorted ascending above, so the first NPC that passes
					// ShouldDisplayArrow is the nearest eligible one.
					if (_displayType == DisplayTypes.DisplayClosestAvailableQuest)
					{
						break;
					}
				}
			}


			if (_questFinderElementList.Count > 0)
			{
				_mainContainer.UpdateChilds();
				_mainContainer.SetDisplay(true);
			}
		}

		// Hides pooled elements beyond those used in this pass; in DisplayNothing or with an empty
		// list indexElement stays 0, so all of them are hidden.
		for(int i = indexElement; i < _questFinderElementList.Count; i++)
		{
			_questFinderElementList[i]._mainContainer.SetDisplay(false);
		}
	}

	/// <summary>
	/// Anchors the arrow DistanceFromNpcInMeters back from the NPC toward the player and projects
	/// that point to the screen. It then clamps the arrow's center inside an 800x600 area, inset by
	/// half the arrow's size plus the border; for a 40-pixel-wide arrow and a 10-pixel border, x
	/// stays within 30..770.
	/// </summary>
	void updatePosition(Vector3 aRealWorldPosition, float aAngle, int aIndex)
	{
		var dest = new Vector3((float)(aRealWorldPosition.x - DistanceFromNpcInMeters * Math.Cos(aAngle)),
							   (float)(aRealWorldPosition.y - DistanceFromNpcInMeters * Math.Sin(aAngle)),
							   aRealWorldPosition.z);

		Vector3 screenPos = UIUtilities.CalculateScreenPosition(dest, Vector3.zero);
		float width = _questFinderElementList[aIndex]._arrow.RenderWindow.WindowParams.width;
		float height = _questFinderElementList[aIndex]._arrow.RenderWindow.WindowParams.height;

		float posX = Mathf.Max(screenPos.x, width / 2 + DistanceFromBorderInPixel);
		posX = Mathf.Min(posX, 800 - width / 2 - DistanceFromBorderInPixel);

		float posY = Mathf.Max(screenPos.y, height / 2 + DistanceFromBorderInPixel);
		posY = Mathf.Min(posY, 600 - height / 2 - DistanceFromBorderInPixel);

		// Top-left corner of the arrow rect, derived from the clamped center.
		float X = posX -  width/ 2;
		float Y = posY - height / 2;

		_questFinderElementList[aIndex]._arrow.RenderWindow.WindowParams.x = X;
		_questFinderElementList[aIndex]._arrow.RenderWindow.WindowParams.y = Y;

		// Converts to 180 minus the angle in degrees, giving 0..360: angle 0 gives 180 (RIGHT),
		// π/2 gives 90 (TOP) and -π/2 gives 270 (BOTTOM). Boundaries are inclusive and the first
		// match wins, so exactly 135 falls in TOP.
		aAngle = aAngle * -180 / (float)Math.PI + 180;

		if( aAngle >= 45 && aAngle <= 135)
		{
			//00000000000000000 TOP 000000000000000000
			_questFinderElementList[aIndex]._meterDistance.RenderWindow.WindowParams.x = X + MeterDistanceOffset.x;
			_questFinderElementList[aIndex]._meterDistance.RenderWindow.WindowParams.y = Y + width + MeterDistanceOffset.y;

			_questFinderElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.x = X + height + ExclamationMarkOffset.x;
			_questFinderElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.y = Y + ExclamationMarkOffset.y;
		}
		else if (aAngle >= 135 && aAngle <= 225)
		{
			//0000000000000000000 RIGHT 0000000000000000000000000
			_questFinderElementList[aIndex]._meterDistance.RenderWindow.WindowParams.x = X + MeterDistanceOffset.x;
			_questFinderElementList[aIndex]._meterDistance.RenderWindow.WindowParams.y = Y + width + MeterDistanceOffset.y;

			_questFinderElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.x = X - _questFinderElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.width - ExclamationMarkOffset.x;
			_questFinderElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.y = Y + ExclamationMarkOffset.y;
		}
		else if (aAngle >= 225 && aAngle <= 315)
		{
			//000000000000000000 BOTTOM 0000000000000000000000000
			_questFinderElementList[aIndex]._meterDistance.RenderWindow.WindowParams.x = X + MeterDistanceOffset.x;
			_questFinderElementList[aIndex]._meterDistance.RenderWindow.WindowParams.y = Y - _questFinderElementList[aIndex]._meterDistance.RenderWindow.WindowParams.height - MeterDistanceOffset.y;

			_questFinderElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.x = X + width + ExclamationMarkOffset.x;
			_questFinderElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.y = Y + ExclamationMarkOffset.y;
		} else //* 315 - 45 *
		{
			//000000000000000000000000 LEFT 00000000000000000000000
			_questFinderElementList[aIndex]._meterDistance.RenderWindow.WindowParams.x = X + MeterDistanceOffset.x;
			_questFinderElementList[aIndex]._meterDistance.RenderWindow.WindowParams.y = Y + width + MeterDistanceOffset.y;

			_questFinderElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.x = X + height + ExclamationMarkOffset.x;
			_questFinderElementList[aIndex]._exclamationMark.RenderWindow.WindowParams.y = Y + ExclamationMarkOffset.y;
		}
	}

	/// <summary>
	/// Always writes the alpha: 1 when the depth gap is under 2 units either way (its square is
	/// under 4), otherwise 0.66. Only the return value decides visibility, and it is true once the
	/// NPC is at least HideArrowWhenCloseToNpcInMeters away.
	/// </summary>
	bool ShouldDisplayArrow(NPCQuestInformation aNPCQuestInformation, ref float aAlpha)
	{
		aAlpha = aNPCQuestInformation._NPCZDistanceFromPlayer * aNPCQuestInformation._NPCZDistanceFromPlayer < 4 ? 1f : 0.66f;
		return aNPCQuestInformation._NPCDistanceFromPlayer >= HideArrowWhenCloseToNpcInMeters;
	}

	/// <summary>
	/// Use this function to hide or display the questfinder if the player is in the new newb zone
	/// </summary>
	public void HideQuestFinderArrow()
	{
		// Only the mode changes here; the container is hidden either way until SortNPCList shows
		// it again, which it does only outside DisplayNothing.
		_displayType = GameFlow.HUDWindow.PlayerInTheNewNewbZone ?
					   DisplayTypes.DisplayNothing : DisplayTypes.DisplayAllAvailableQuests;
		_mainContainer.SetDisplay(false);
	}
}
