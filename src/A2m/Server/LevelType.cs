namespace A2m.Server
{
	// The kind of a level, as the world graph's level_type attribute names it.
	public enum LevelType
	{
		Town,
		HighWay,
		Trail,
		ActivityHub,
		MAP_MINIGAME,
		MonkeyBlast,
		PetMastersArena,
		LT_PUBLIC,
		LT_PUBLIC_T1M
	}
}
