// Stand-in for the third-party chat-filter library (Crisp): the white-list filter. It fetches the
// list through the game's downloader (one entry a line, a word or a phrase, taken as plain text),
// accepts text made only of listed words and phrases, marks the others, and completes a typed
// prefix with a listed word. Checks run here on the fetched list; the phrase-check address, the
// application and filter names and the key are taken and not used.
using System;
using System.Collections.Generic;
using System.Text;
using Crisp.AutoSuggest.Interfaces;

namespace Crisp.AutoSuggest
{
	public class Autosuggest : IHttpStringCallBack
	{
		private readonly string _separator;
		private readonly List<IRenderChatCallback> _listeners = new List<IRenderChatCallback>();
		private readonly HashSet<string> _entries = new HashSet<string>(StringComparer.Ordinal);
		private readonly List<string> _words = new List<string>();
		private readonly List<string> _pending = new List<string>();
		private int _maxPhraseWords = 1;
		private bool _loaded;
		private CrispFilterException _loadError;

		/// <summary>When fetchWhiteList is set the list at whiteListUrl is fetched at once.</summary>
		public Autosuggest(string whiteListUrl, string phraseCheckUrl, string applicationName, string filterName,
			bool fetchWhiteList, string group, string separator, IDownload downloader, string key)
		{
			_separator = string.IsNullOrEmpty(separator) ? "\n" : separator;
			if (fetchWhiteList && downloader != null)
			{
				downloader.HttpGetToString(whiteListUrl, new StateObj(whiteListUrl), this);
			}
		}

		public void RegisterNotification(IRenderChatCallback callback)
		{
			if (callback != null && !_listeners.Contains(callback))
			{
				_listeners.Add(callback);
			}
		}

		/// <summary>Answers at once when the list is there, else when it arrives.</summary>
		public void AsyncCheckWord(string text)
		{
			if (!_loaded)
			{
				_pending.Add(text ?? string.Empty);
				return;
			}
			Notify(text ?? string.Empty, Markup(text ?? string.Empty), _loadError);
		}

		/// <summary>
		/// The key goes into text at selectionStart (a backspace removes the character before it);
		/// the answer's markup is the new text with the word before the caret completed by the first
		/// listed word that starts with it, or the new text as it is.
		/// </summary>
		public void SendKey(char character, int selectionStart, string text)
		{
			text = text ?? string.Empty;
			int caret = Math.Max(0, Math.Min(selectionStart, text.Length));
			if (character == '\b')
			{
				if (caret > 0)
				{
					text = text.Remove(caret - 1, 1);
					caret--;
				}
			}
			else
			{
				text = text.Insert(caret, character.ToString());
				caret++;
			}

			int start = caret;
			while (start > 0 && IsWordChar(text[start - 1]))
			{
				start--;
			}
			string suggestion = text;
			string prefix = text.Substring(start, caret - start).ToLowerInvariant();
			if (prefix.Length > 0 && (caret == text.Length || !IsWordChar(text[caret])))
			{
				string word = FirstWordWithPrefix(prefix);
				if (word != null)
				{
					suggestion = text.Substring(0, start) + word + text.Substring(caret);
				}
			}
			Notify(text, suggestion, _loadError);
		}

		void IHttpStringCallBack.HttpStringData(string data, StateObj state, bool error)
		{
			_entries.Clear();
			_words.Clear();
			_maxPhraseWords = 1;
			foreach (string line in (data ?? string.Empty).Split(new string[] { _separator }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = Words(line.ToLowerInvariant());
				if (parts.Length == 0)
				{
					continue;
				}
				_entries.Add(string.Join(" ", parts));
				_maxPhraseWords = Math.Max(_maxPhraseWords, parts.Length);
				if (parts.Length == 1)
				{
					_words.Add(parts[0]);
				}
			}
			_words.Sort(StringComparer.Ordinal);
			_loadError = (error || _entries.Count == 0)
				? new CrispFilterException("No white list from " + (state != null ? state.Uri : "the downloader"))
				: null;
			_loaded = true;

			List<string> pending = new List<string>(_pending);
			_pending.Clear();
			foreach (string text in pending)
			{
				AsyncCheckWord(text);
			}
		}

		private void Notify(string plain, string markup, CrispFilterException exc)
		{
			foreach (IRenderChatCallback listener in _listeners.ToArray())
			{
				listener.UpdateChat(plain, markup, exc);
			}
		}

		/// <summary>
		/// The text with every word that no listed word or phrase covers put in square brackets;
		/// at each word the longest listed phrase is tried first.
		/// </summary>
		private string Markup(string text)
		{
			List<int> starts = new List<int>();
			List<string> words = new List<string>();
			for (int i = 0; i < text.Length; )
			{
				if (!IsWordChar(text[i]))
				{
					i++;
					continue;
				}
				int s = i;
				while (i < text.Length && IsWordChar(text[i]))
				{
					i++;
				}
				starts.Add(s);
				words.Add(text.Substring(s, i - s));
			}

			bool[] refused = new bool[words.Count];
			for (int w = 0; w < words.Count; )
			{
				int covered = 0;
				for (int n = Math.Min(_maxPhraseWords, words.Count - w); n > 0 && covered == 0; n--)
				{
					if (_entries.Contains(string.Join(" ", words.GetRange(w, n)).ToLowerInvariant()))
					{
						covered = n;
					}
				}
				if (covered == 0)
				{
					refused[w] = true;
					covered = 1;
				}
				w += covered;
			}

			StringBuilder sb = new StringBuilder(text);
			for (int w = words.Count - 1; w >= 0; w--)
			{
				if (refused[w])
				{
					sb.Insert(starts[w] + words[w].Length, ']');
					sb.Insert(starts[w], '[');
				}
			}
			return sb.ToString();
		}

		private string FirstWordWithPrefix(string prefix)
		{
			int i = _words.BinarySearch(prefix, StringComparer.Ordinal);
			if (i < 0)
			{
				i = ~i;
			}
			return i < _words.Count && _words[i].StartsWith(prefix, StringComparison.Ordinal) ? _words[i] : null;
		}

		private static string[] Words(string line)
		{
			List<string> words = new List<string>();
			StringBuilder word = new StringBuilder();
			foreach (char c in line + " ")
			{
				if (IsWordChar(c))
				{
					word.Append(c);
				}
				else if (word.Length > 0)
				{
					words.Add(word.ToString());
					word.Length = 0;
				}
			}
			return words.ToArray();
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '\'';
		}
	}
}
