/*
 * Declares two enums, pack tier and pack name, and each reserves None as its zero default value.
 */
namespace HousingThemePackDefines {
	public enum HousingThemePackType {
		None,
		Starter,
		Simple,
		Deluxe
	}
	
	public enum HousingPackName {
		None,
		Pirate,
		Bone
	}
}
