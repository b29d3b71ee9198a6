/// <summary>
/// Shows a text-only gift toaster aimed at the mail notification icon.
/// </summary>
public class GiftToaster
{
	public GiftToaster()
	{
	}
	
	public void OnGiftRecieved()
	{
		GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition("You got a gift", ToasterValueObject.ToasterPositionTypes.NOTIFICATION_MAIL_ICON);
	}
}
