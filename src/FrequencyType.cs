// How often an event popup or a loading-screen ad is shown; the catalogues give the number.
public enum FrequencyType
{
	Default = 0,
	OnLogin = 1,
	ThreeTimesPerDay = 2
}
