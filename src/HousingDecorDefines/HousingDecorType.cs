/*
 * Has only None and an obsolete Clock. Keeping Clock in place holds Count at 2, and using it draws
 * a compiler warning.
 */
using System;

namespace HousingDecorDefines {
	public enum HousingDecorType {
		None,
		[Obsolete("Was used to proto alarm clock, decoration deprecated, but there was a proto already in the game. Keeping for compatibility until the next big change of HousingDecorType")]
		Clock,
		Count
	};
}
