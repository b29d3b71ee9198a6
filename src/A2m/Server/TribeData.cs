using System;

namespace A2m.Server
{
	// The player's standing with one tribe: the badge points assigned to it. A tribe is unlocked
	// once its leader has been met (the server lists it then).
	public class TribeData
	{
		public int BadgePoints;
		public bool IsUnlocked;

		public TribeData(TribeType tribe, int badgePoints)
		{
			BadgePoints = badgePoints;
		}
	}
}
