namespace Achievement.PackagedData
{
	// A condition of an achievement as shown to a player: its text and whether that player met it.
	public class Condition
	{
		public string Title;
		public bool IsComplete;

		public Condition(string title, bool isComplete)
		{
			Title = title;
			IsComplete = isComplete;
		}
	}
}
