/*
 * Tests an Item on one attribute chosen by the type string, comparing it with an integer parsed in
 * the constructor; an unrecognised type never matches.
 */
using System;
using A2m.Server;

public class PrefabSelectorsConditionItem : PrefabSelectorsConditionAbstract
{
	private const string TYPE_LOCATION = "location";
	private const string TYPE_TRIBE = "tribe";
	private const string TYPE_ACTION = "action";
	private const string TYPE_EFFECT = "effect";
	private const string TYPE_CATEGORY = "category";
	private const string TYPE_SUBCATEGORY = "subcategory";
	private const string TYPE_ITEM = "item";
	
	private const string LOCATION_VENDOR = "vendor";
	private const string LOCATION_INVENTORY = "inventor";
	
	private enum Location
	{
		Invalid = 0,
		Inventory = 1,
		Vendor = 2
	}
	
	public PrefabSelectorsConditionItem(string type, string value)
	{
		this._type = type;
		// int.Parse throws on a non-numeric value, so a bad entry fails when the condition is
		// built rather than when it is matched.
		this._value = int.Parse(value);
	}
	
	public override bool Matches(object obj)
	{
		// The object is cast directly, so anything but an Item throws instead of returning false.
		Item item = (Item) obj;
		ItemDescription itemDesc = item.ItemDescription;

		switch(this._type)
		{
			case TYPE_LOCATION: return this.MatchesLocation(item);
			case TYPE_TRIBE: return this.MatchesTribe(itemDesc);
			case TYPE_ACTION: return this.MatchesAction(itemDesc);
			case TYPE_EFFECT: return this.MatchesEffect(itemDesc);
			case TYPE_CATEGORY: return this.MatchesCategory(itemDesc);
			case TYPE_SUBCATEGORY: return this.MatchesSubCategory(itemDesc);
			case TYPE_ITEM: return this.MatchesItem(itemDesc);
			default: return false;
		}
	}
	
	/// <summary>
	/// An ItemId above zero counts as inventory (value 1) and any other ID as vendor (value 2),
	/// matching the Location numbers; for example ItemId 37 matches only value 1.
	/// </summary>
	private bool MatchesLocation(Item item)
	{
		if (item.ItemId > 0) {
			return 1 == (int) this._value;
		} else {
			return 2 == (int) this._value;
		}
	}
	
	private bool MatchesTribe(ItemDescription item)
	{
		return ((int) item.Tribe) == (int) this._value;
	}
	
	private bool MatchesAction(ItemDescription item)
	{
		return ((int) item.ItemActionType) == (int) this._value;
	}
	
	/// <summary>
	/// True as soon as any effect has the wanted type; an item with no effects never matches.
	/// </summary>
	private bool MatchesEffect(ItemDescription item)
	{
		foreach (ItemEffect effect in item.ItemEffects)
		{
			if (((int) effect.Type) == (int) this._value)
			{
				return true;
			}
		}
		return false;
	}
	
	private bool MatchesCategory(ItemDescription item)
	{
		return ((int) item.CategoryId) == (int) this._value;
	}
	
	private bool MatchesSubCategory(ItemDescription item)
	{
		return ((int) item.SubCategoryId) == (int) this._value;
	}
	
	private bool MatchesItem(ItemDescription item)
	{
		return item.ItemId == (int) this._value;
	}
}
