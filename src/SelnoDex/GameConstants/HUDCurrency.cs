namespace SelnoDex.GameConstants
{
	// Indexes of the currency icons in the HUD's Currency list.
	public static class HUDCurrency
	{
		public const int CASH = 0;
	}
}
