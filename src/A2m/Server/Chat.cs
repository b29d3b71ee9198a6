using System;

namespace A2m.Server
{
	public class Chat
	{
		// A canned sentence saved as a favourite: its sentence and specific text ids and the text they make.
		public class Sentence
		{
			public int SentenceTextId;
			public int SpecificTextId;
			public string Text = string.Empty;

			public Sentence(int sentenceTextId, int specificTextId, string text)
			{
				SentenceTextId = sentenceTextId;
				SpecificTextId = specificTextId;
				Text = text ?? string.Empty;
			}
		}
	}
}
