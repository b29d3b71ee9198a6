/*
 * Base component for item showcase panels. On Start it reads an ItemDescription from the sibling
 * UIContainer's Data and passes it to the virtual SetItemToDisplay, which subclasses override to
 * fill named child labels through the protected Set* helpers. Each helper returns without effect
 * when its transform or item is null. SetCloseAction stores a close callback, and QuitMenu runs it
 * once. OpenSpecialItem uses an inventory item by id, closes all menus and queues the welcome pack
 * menu, then fills that menu from OnWelcomePackMenuOpen once it is instantiated.
 */
using A2m.Server;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISpecialDisplayBase : MonoBehaviour
{
	protected Action _close;

	/// <summary>
	/// Indexed by the item's Tribe enum value. SetBackgroundImage skips any index outside 0 to
	/// Length-1.
	/// </summary>
	public Texture2D[] TribeBackground = new Texture2D[11];

	public virtual void SetItemToDisplay(ItemDescription itemToDisplay)
	{
	}

	public void SetCloseAction(Action close)
	{
		this._close = close;
	}

	/// <summary>
	/// menuName is not read. The callback is cleared after it runs, so a second call does nothing
	/// until SetCloseAction is called again.
	/// </summary>
	public void QuitMenu(string menuName)
	{
		if (this._close != null)
		{
			this._close();
		}
		this._close = null;
	}

	/// <summary>
	/// The cast requires Data to be an ItemDescription or null. Any other type throws.
	/// </summary>
	private void Start()
	{
		UIContainer container = base.transform.GetComponent<UIContainer>();
		ItemDescription itemToDisplay = (ItemDescription)container.Data;
		this.SetItemToDisplay(itemToDisplay);
	}

	protected void SetBackgroundImage(Transform transfo, ItemDescription itemToDisplay)
	{
		if (transfo != null && itemToDisplay != null)
		{
			UILabel label = transfo.GetComponent<UILabel>();
			int tribeIndex = (int)itemToDisplay.Tribe;
			if (label != null && tribeIndex >= 0 && tribeIndex < this.TribeBackground.Length)
			{
				label.ChangeNormalBackground(this.TribeBackground[tribeIndex]);
			}
		}
	}

	protected void SetItemIcon(Transform transfo, ItemDescription itemToDisplay)
	{
		if (transfo != null && itemToDisplay != null)
		{
			UILabel label = transfo.GetComponent<UILabel>();
			if (label != null)
			{
				// Prefers a dedicated showcase icon. For prefab "Sword" it looks up
				// "Sword_SpecialDisplay" first and falls back to "Sword".
				Texture2D itemIcon = GameFlow.IconBankManager.GetItemIcon(itemToDisplay.PrefabName + "_SpecialDisplay");
				if (itemIcon == null)
				{
					itemIcon = GameFlow.IconBankManager.GetItemIcon(itemToDisplay.PrefabName);
				}
				label.ChangeNormalBackground(itemIcon);
			}
		}
	}

	protected void SetItemName(Transform transfo, ItemDescription itemToDisplay)
	{
		if (transfo != null && itemToDisplay != null)
		{
			UILabel label = transfo.GetComponent<UILabel>();
			if (label != null)
			{
				label.SetText(itemToDisplay.ItemName);
			}
		}
	}

	protected void SetItemDescription(Transform transfo, ItemDescription itemToDisplay)
	{
		if (transfo != null && itemToDisplay != null)
		{
			UILabel label = transfo.GetComponent<UILabel>();
			if (label != null)
			{
				label.SetText(itemToDisplay.DescriptionText);
			}
		}
	}

	protected void SetItemCooldown(Transform transfo, ItemDescription itemToDisplay)
	{
		if (transfo != null && itemToDisplay != null)
		{
			UILabel label = transfo.GetComponent<UILabel>();
			if (label != null)
			{
				string str = "Cooldown";
				GameGlobals.LocalizationHandler.GetUIText(str, out str);
				// A cooldown of zero or less gives an empty label. Otherwise the localized label
				// is followed by the value that ItemProcessor formats.
				label.SetText((itemToDisplay.CooldownTime <= 0f) ? string.Empty : (str + ItemProcessor.GetInstance().CoolDown(itemToDisplay)));
			}
		}
	}

	/// <summary>
	/// Builds inline icon markup from the item's computed effects, sorted by effect type. Only
	/// effects with a positive value and a valid icon index are written, and each one adds its
	/// texture to the UIText's icon list. maxIconPerLine controls wrapping: with 1, the second and
	/// later icons each start a new line; with a very large value, everything stays on one line.
	/// </summary>
	protected void SetItemStats(Transform transfo, ItemDescription itemToDisplay, int maxIconPerLine)
	{
		if (transfo != null && itemToDisplay != null && GameFlow.Slave != null)
		{
			UIText uiText = transfo.GetComponent<UIText>();
			if (uiText != null)
			{
				string text = string.Empty;
				List<ItemEffect> effects = ProgressionScalingHandler.ComputeEffects(itemToDisplay);
				effects.Sort(new Comparison<ItemEffect>((ItemEffect effect1, ItemEffect effect2) => effect1.Type.CompareTo(effect2.Type)));
				int iconsOnLine = 0;
				foreach (ItemEffect effect in effects)
				{
					if (effect.Value > 0)
					{
						iconsOnLine++;
						// The converted index minus one is used to index EffectIconList. Results
						// outside the list skip the effect, although iconsOnLine has already been
						// counted.
						int index = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(effect.Type) - 1;
						if (index < GameFlow.HUDWindow.EffectIconList.Count && index >= 0)
						{
							uiText.IconTextures.Add(GameFlow.HUDWindow.EffectIconList[index]);
							if (iconsOnLine > maxIconPerLine)
							{
								text += TextProcessor.NEW_LINE_SEPERATOR;
								iconsOnLine = 1;
							}
							// Count is read after Add, so the first icon is "01". An effect of
							// value 5 renders as "<icon index = 01 size = 030X030>: 5".
							text = text + "<icon index = " + uiText.IconTextures.Count.ToString().PadLeft(2, '0') + " size = 030X030>: ";
							text += effect.Value;
						}
					}
				}
				uiText.SetText(text);
				uiText.NormalFont = GameFlow.TextProcessor.Fonts[2];
			}
		}
	}

	protected void SetTribeIcon(Transform transfo, ItemDescription itemToDisplay)
	{
		if (transfo != null && itemToDisplay != null)
		{
			UILabel label = transfo.GetComponent<UILabel>();
			if (label != null)
			{
				label.ChangeNormalBackground(GameFlow.HUDWindow.TribeIcon[(int)itemToDisplay.Tribe]);
			}
		}
	}

	protected void SetTribeName(Transform transfo, ItemDescription itemToDisplay)
	{
		if (transfo != null && itemToDisplay != null)
		{
			UILabel label = transfo.GetComponent<UILabel>();
			if (label != null)
			{
				// The tribe's enum name serves as the localization key.
				string text = itemToDisplay.Tribe.ToString();
				GameGlobals.LocalizationHandler.GetUIText(text, out text);
				label.SetText(text);
			}
		}
	}

	/// <summary>
	/// int.Parse throws on a non-numeric id. Menus are closed even when no item is found, but the
	/// welcome pack is queued only for a found item.
	/// </summary>
	private void OpenSpecialItem(string itemId)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("OpenSpecialItem");
		}
		ItemDescription item = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(int.Parse(itemId));
		if (item != null)
		{
			GameGlobals.InventoryHandlerInfo.UseItem(item);
			GameFlow.PlayerStatus.ItemUsed(item);
		}
		GameFlow.HUDWindow.CloseAllMenus();
		if (item != null)
		{
			// Removing before adding keeps exactly one subscription if this runs more than once.
			GameFlow.HUDWindow.MenuInstantiateDone -= new HUDWindow.MenuInstantiateEventHandler(this.OnWelcomePackMenuOpen);
			GameFlow.HUDWindow.MenuInstantiateDone += new HUDWindow.MenuInstantiateEventHandler(this.OnWelcomePackMenuOpen);
			GameFlow.HUDWindow.QueueMenuToOpen(GameFlow.HUDWindow.WelcomePackMenu, item);
		}
	}

	/// <summary>
	/// The event fires for every menu that gets instantiated. Other menus are ignored, and the
	/// handler unsubscribes on the first welcome pack match before passing the queued item to
	/// ShowPackContents.
	/// </summary>
	private void OnWelcomePackMenuOpen(string menuName, object data)
	{
		if (menuName != GameFlow.HUDWindow.WelcomePackMenu.MenuName)
		{
			return;
		}
		GameFlow.HUDWindow.MenuInstantiateDone -= new HUDWindow.MenuInstantiateEventHandler(this.OnWelcomePackMenuOpen);
		GameFlow.HUDWindow.WelcomePackMenu.Menu.GetComponent<UIWelcomePack>().ShowPackContents((ItemDescription)data);
	}
}
