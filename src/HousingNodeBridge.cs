using A2m.Server;

///you would put this behaviour on an existing object and point its HousingAssignable property to a component that implements IHousingAssignable 
///such as HousingFurnitureObject
///you need to add the HousingNodeBridge to any existing (ie map object) that you wish to have be housing able
public class HousingNodeBridge : HousingNode
{
	public IHousingAssignable HousingAssignable;

	//IHousingAssignable Interface Members
	override public void SetHousingItem(HousingItem item)
	{
		// HousingAssignable has to be assigned before any binding arrives, otherwise this call
		// fails.
		HousingAssignable.SetHousingItem(item);
	}
}
