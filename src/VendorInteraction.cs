/*
 * Runs a vendor visit: the greeting conversation, then the Trade2NPC menu filled from the vendor,
 * then the leaving conversation, after which closing the dialog stops the interaction.
 */
using A2m.Server;

public class VendorInteraction : INPCInteraction
{
	enum VendorInteractionState
	{
		Greeting,
		Interact,
		Leaving
	};

    private VendorInteractionState _interactionState;
	private Vendor _vendor = null;

	public VendorInteraction(NPCController npcController, Vendor vendor)
		: base(npcController, vendor.GreetingConversation)
	{
        _interactionState = VendorInteractionState.Greeting;
		_vendor = vendor;
	}

    public override void OnNpcDialogClose()
	{
		if (_interactionState == VendorInteractionState.Greeting)
		{
			_interactionState = VendorInteractionState.Interact;
			_menuWanted = GameFlow.HUDWindow.Trade2NPC.MenuName;
			GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_Trade2NPC;
			GameFlow.HUDWindow.MenuInstantiateDone += OnMenuInstantiated_Trade2NPC;
			// The vendor is passed as menu data and comes back as data in
			// OnMenuInstantiated_Trade2NPC.
			if (!GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Trade2NPC, _vendor))
			{
				Stop();
			}		
			else if (GameFlow.HUDWindow.Trade2NPC.Menu == null && GameFlow.HUDWindow.GetTradeAvailable)
			{
				GameFlow.HUDWindow.OpenLoadingTimer(true);
			}
		}
		else
	    {
			Stop();
	    }
    }

	public override void Stop()
    {
		base.Stop();
    }

	public void OnMenuInstantiated_Trade2NPC(string menuName, object data)
	{
		if (menuName == GameFlow.HUDWindow.Trade2NPC.MenuName)
		{
			GameFlow.HUDWindow.OpenLoadingTimer(false);
			GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_Trade2NPC;
			Vendor vendor = (Vendor)data;
			GameFlow.HUDWindow.Trade2NPC.Menu.GetComponentInChildren<UITrade2NPCOld>().UpdateVendorList(vendor, _npcController.NpcStatus);
		}
	}
	
	public override void OnNpcInteractionMenuClose()
	{
		// Interaction done
		if (!string.IsNullOrEmpty(_menuWanted))
		{
			return;
		}
		_menuWanted = string.Empty;
		_interactionState = VendorInteractionState.Leaving;
		_conversation = _vendor.LeavingConversation;
		HandleDialog();
	}
}
