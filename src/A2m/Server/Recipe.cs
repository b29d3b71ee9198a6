/*
 * Builds a known recipe from its server dictionary, resolving the item it makes and each
 * ingredient through the ItemHandler. An id the handler cannot resolve still yields an
 * ItemDescription that carries the id and a null PrefabName, so the recipe keeps every entry and
 * its ingredient order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// A crafting recipe the character knows: the item it makes and what it takes.
	public class Recipe
	{
		public int RecipeId;
		public ItemDescription ItemDescription;
		public List<Ingredient> Ingredients = new List<Ingredient>();

		// {id:i, item:i, ingredients:[{item:i, count:i}]}
		internal Recipe(IDictionary d, ItemHandler items)
		{
			RecipeId = Fields.Int(d, "id");
			ItemDescription = items.GetItemFromId(Fields.Int(d, "item")) ?? new ItemDescription { ItemId = Fields.Int(d, "item"), PrefabName = null };
			foreach (IDictionary entry in Fields.Objs(d, "ingredients"))
			{
				int itemId = Fields.Int(entry, "item");
				ItemDescription description = items.GetItemFromId(itemId) ?? new ItemDescription { ItemId = itemId, PrefabName = null };
				// An ingredient without "count" gets 1, which is passed as the fallback.
				Ingredients.Add(new Ingredient(description, Fields.Int(entry, "count", 1)));
			}
		}
	}

	public class Ingredient
	{
		public ItemDescription ItemDescription;
		public int Count;

		public Ingredient(ItemDescription itemDescription, int count)
		{
			ItemDescription = itemDescription;
			Count = count;
		}
	}
}
