namespace A2m.Server
{
	// The values of CharacterLightData.Gender.
	public static class GenderType
	{
		public const int MALE = 0;
		public const int FEMALE = 1;
	}
}
