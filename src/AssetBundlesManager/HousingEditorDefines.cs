namespace AssetBundlesManager
{
	public static class HousingEditorDefines
	{
		// The number of "MyItem" slots of the housing editor's item bar.
		public const int HOUSING_MAXITEMS = 8;
	}
}
