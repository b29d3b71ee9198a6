/*
 * Runs the reply form of the mail window and holds up to three inventory items in its attachment
 * slots. SetMessage prefills the form from a received message. DragOnSlot1-3 move an item from the
 * inventory into a slot. Double-clicking a slot, AbandonWrite or QuitComposeMail put items back.
 * Sending and returning to the inbox are announced to sibling windows by broadcasting from the
 * parent.
 */
using System.Globalization;
using A2m.Server;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Mail/UIMailCompose")]
public class UIMailCompose : MonoBehaviour
{
	public GameObject InventoryUI;

	private UITextField _subjectField;

	private UITextField _toField;

	private UITextField _messageField;

	private UITextField _bananacount;

	private string _from;

	private ItemDescription[] _itemToSend;

	private UIButton[] _sendItemButton;

	private UIMouseEventsHandler[] _mouseBtnHandlerArray;

	private InventoryManager _inventory;

	private void Awake()
	{
		_inventory = (InventoryManager)Object.FindObjectOfType(typeof(InventoryManager));
		_subjectField = base.transform.FindChild("SubjectField").GetComponent<UITextField>();
		_toField = base.transform.FindChild("SendToField").GetComponent<UITextField>();
		_messageField = base.transform.FindChild("MessageEditor").GetComponent<UITextField>();
		_bananacount = base.transform.FindChild("1_BananaInput").GetComponent<UITextField>();
		_from = string.Empty;
		_itemToSend = new ItemDescription[3];
		_sendItemButton = new UIButton[3];
		// Only the first three handlers are filled, one per slot. Dragging out of a slot stays off
		// until the slot holds an item.
		_mouseBtnHandlerArray = new UIMouseEventsHandler[30];
		for (int i = 0; i < 3; i++)
		{
			GameObject sendItemObject = base.transform.FindChild("SendItem" + (i + 1)).gameObject;
			_sendItemButton[i] = sendItemObject.GetComponent<UIButton>();
			_itemToSend[i] = null;
			_mouseBtnHandlerArray[i] = sendItemObject.GetComponent<UIMouseEventsHandler>();
			_mouseBtnHandlerArray[i].Drag = false;
		}
	}

	public void SetMessage(EmailMessage initMsg)
	{
		_subjectField.Text = initMsg.EmailHeader.Subject;
		// For a reply the addresses swap: the original sender becomes the recipient, and the
		// original recipient is kept in _from as the sender.
		_toField.Text = initMsg.EmailHeader.From;
		_messageField.Text = string.Empty;
		_from = initMsg.EmailHeader.To;
		_bananacount.Text = string.Empty;
		for (int i = 0; i < 3; i++)
		{
			_sendItemButton[i].Content.image = null;
			_sendItemButton[i].Content.text = string.Empty;
		}
	}

	private void OnSendMail()
	{
		EmailMessage emailMessage = new EmailMessage(new EmailHeader(_from, _toField.Text, _subjectField.Text), _messageField.Text, 0, 0, 0);
		GameGlobals.EmailHandler.SendMessage(emailMessage);
		GameFlow.HUDWindow.PlayUISound("OnSendMail");
		// Broadcasting from the parent lets every window under the mail root react to the send
		// without a direct reference.
		base.transform.parent.transform.BroadcastMessage("SendComposeMail", null, SendMessageOptions.DontRequireReceiver);
	}

	private void DragOnSlot1(string prefabName)
	{
		DragOnSlot(0, prefabName);
	}

	private void DragOnSlot2(string prefabName)
	{
		DragOnSlot(1, prefabName);
	}

	private void DragOnSlot3(string prefabName)
	{
		DragOnSlot(2, prefabName);
	}

	private void DragOnSlot(int slotNo, string prefabName)
	{
		ItemDescription itemInfoFromInventory = _inventory.GetItemInfoFromInventory(prefabName);
		Texture2D itemIcon = GameFlow.IconBankManager.GetItemIcon(itemInfoFromInventory.PrefabName);
		// An item already in the slot is first returned to the inventory, so replacing a slot
		// never loses an item.
		if (_itemToSend[slotNo] != null)
		{
			_inventory.AddItemToInventory(_itemToSend[slotNo], 1);
		}
		_itemToSend[slotNo] = itemInfoFromInventory;
		_inventory.RemoveItemFromInventory(prefabName);
		_sendItemButton[slotNo].Content.image = itemIcon;
		// A count is shown only for stacks above one.
		if (itemInfoFromInventory.ItemNumber > 1)
		{
			_sendItemButton[slotNo].Content.text = itemInfoFromInventory.ItemNumber.ToString();
		}
		else
		{
			_sendItemButton[slotNo].Content.text = string.Empty;
		}
		// The drag id is "Mail_" plus the slot number, for example "Mail_0", and lets the item be
		// dragged back out of the slot.
		_mouseBtnHandlerArray[slotNo].SetDragInfo(itemIcon, "Mail_" + slotNo);
		_mouseBtnHandlerArray[slotNo].Drag = true;
		// The inventory view is refreshed only when its menu is open, so it shows the item gone.
		if (GameFlow.HUDWindow.Inventory.Menu != null)
		{
			GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>().Refresh();
		}
	}

	public void AbandonWrite()
	{
		for (int i = 0; i < 3; i++)
		{
			if (_itemToSend[i] != null)
			{
				_inventory.AddItemToInventory(_itemToSend[i], 1);
				_itemToSend[i] = null;
				_sendItemButton[i].Content.image = null;
				_sendItemButton[i].Content.text = string.Empty;
				_mouseBtnHandlerArray[i].Drag = false;
			}
		}
		if (GameFlow.HUDWindow.Inventory.Menu != null)
		{
			GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>().Refresh();
		}
	}

	public void OnItemDoubleClick(string itemSlot)
	{
		// The slot string is parsed with the invariant culture, so "2" selects the third slot. An
		// empty slot only refreshes the inventory.
		int slotNo = int.Parse(itemSlot, CultureInfo.InvariantCulture);
		if (_itemToSend[slotNo] != null)
		{
			_inventory.AddItemToInventory(_itemToSend[slotNo], 1);
			_itemToSend[slotNo] = null;
			_sendItemButton[slotNo].Content.image = null;
			_sendItemButton[slotNo].Content.text = string.Empty;
			_mouseBtnHandlerArray[slotNo].Drag = false;
		}
		if (GameFlow.HUDWindow.Inventory.Menu != null)
		{
			GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>().Refresh();
		}
	}

	private void QuitComposeMail()
	{
		// Attachments are returned before the inbox is shown, so none stay held by the form.
		AbandonWrite();
		base.transform.parent.BroadcastMessage("ReturnToInbox");
	}
}
