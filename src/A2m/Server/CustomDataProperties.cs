namespace A2m.Server
{
	// The parts of an avatar's looks. The creation screen writes the ATTRIB_ names; the avatar
	// builders read the same four parts under their own names.
	public enum CustomDataProperties
	{
		ATTRIB_HEAD = 0,
		HEAD = 0,
		Head = 0,
		HEADTYPE = 0,
		HeadShapeIndex = 0,
		ATTRIB_FUR = 1,
		BODY = 1,
		FurPrimaryColor = 1,
		Tonic_Fur = 1,
		ATTRIB_HEAD_SKIN = 2,
		SKIN = 2,
		FurSecondaryColor = 2,
		Tonic_Skin = 2,
		ATTRIB_HAIR = 3,
		Hair = 3,
		HairIndex = 3,
		HAIRTYPE = 3,
		EYEBROW = 4
	}
}
