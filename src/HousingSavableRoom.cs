using UnityEngine;
using A2m.Server;

/// <summary>
/// NOTE: and END user can't create these...this is a slave object. it only spawns when the housing scene opens
/// </summary>
public class HousingSavableRoom : HousingRoom, IHousingAssignable
{

	public HousingRoom GeometryRoom;

	/// <summary>
	/// The node is added at runtime if it is missing and marked as root, so the saved path is "/"
	/// followed by this object's id.
	/// </summary>
	protected HousingNode _housingNode; // the owning node keep a house.....separate for clarity
	//----client init-----
	public void Start()
	{
		// initialize the Housing Node for THIS HousingSavable Room
		_housingNode = GetComponent<HousingNodeBridge>();

		if (_housingNode == null)
			_housingNode = gameObject.AddComponent<HousingNodeBridge>();

		(_housingNode as HousingNodeBridge).HousingAssignable = this;
		_housingNode.IsRoot = true;

		// Unsubscribes itself after the first call, so the reset only happens once.
		GameFlow.HousingEditor.OnPreInitHousingLevel += OnPreInitHousingLevel;
	}

	private void OnPreInitHousingLevel()
	{
		// Only this room's own nodes are cleared here, not its children; SetHousingItem switches
		// it back on later.
		GeometryRoom.DeactivateAll(false); // start raw fresh geometry
		DeactivateAll(false); // start raw fresh HousingSavableRoom

		GameFlow.HousingEditor.OnPreInitHousingLevel -= OnPreInitHousingLevel;
	}

	// room enabled/disabled implementation if the room is active...set its savable and geometry children active until a child geometry asks it to be done
	public virtual void SetHousingItem(HousingItem item)
	{
		// Any bound item just switches the room on; the item's content itself is not used.
		SetActive(true);
	}

	public override void SetActive(bool isActive)
	{
		base.SetActive(isActive);
		// The matching geometry room is kept in the same state as this savable room.
		GeometryRoom.SetActive(isActive);
	}
}
