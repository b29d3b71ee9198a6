using System.Collections;

namespace A2m.Server
{
	// The items part of the character answers: equipment, hotbar, inventory and recipes (Commands.Items.cs).
	public partial class CharacterInfoHandler
	{
		partial void ReadItems(CharacterLightData character, IDictionary d)
		{
			_items.ReadCharacterItems(character, d);
		}

		partial void ReadRecipe(IDictionary d, ref Recipe recipe)
		{
			if (d != null) recipe = new Recipe(d, _items);
		}
	}
}
