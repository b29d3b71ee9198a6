// Stand-in for the game's server: the check of free chat against the chat filter's white list, the
// list that the web side serves to the client's filter (www/CrispAutoSuggestProxy/WordList, one word
// or phrase a line): a line is valid when listed words and phrases cover all its words.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GameServer
{
	public static partial class Handlers
	{
		private static HashSet<string> _whiteList;
		private static int _longestPhrase = 1;

		private static string[] ChatWords(string text) { return Regex.Matches(text.ToLowerInvariant(), "[\\p{L}\\p{Nd}']+").Select(m => m.Value).ToArray(); }

		private static bool WhiteListed(string text)
		{
			if (_whiteList == null)
			{
				List<string[]> entries = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "www", "CrispAutoSuggestProxy", "WordList")).Select(ChatWords).Where(e => e.Length > 0).ToList();
				_longestPhrase = entries.Select(e => e.Length).DefaultIfEmpty(1).Max();
				_whiteList = new HashSet<string>(entries.Select(e => string.Join(" ", e)));
			}
			string[] words = ChatWords(text);
			for (int i = 0; i < words.Length; )
			{
				int n = Math.Min(_longestPhrase, words.Length - i);
				while (n > 0 && !_whiteList.Contains(string.Join(" ", words, i, n))) n--;
				if (n == 0) return false;
				i += n;
			}
			return true;
		}
	}
}
