namespace ChatHandling
{
	// The body-part filters of the crafting window, in the order of its filter buttons.
	public enum BodyFilterTypes
	{
		Head,
		Scalp,
		UpperFace,
		LowerFace,
		Ears,
		Shirt,
		Wrist,
		Back,
		Legs,
		Tail,
		Weapon
	}

	// The potion filters of the crafting window, in the order of its filter buttons.
	public enum PotionFilterTypes
	{
		Potions,
		Bombs,
		Elixirs,
		Refined,
		Purified
	}
}
