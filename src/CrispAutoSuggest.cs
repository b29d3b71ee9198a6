/*
 * Wraps a Crisp Autosuggest instance, which is built from the whitelist URL, the configured
 * phrase-check address, the group, the downloader and the key. It registers the render callback
 * and forwards keystrokes and asynchronous word checks to it.
 */
using UnityEngine;
using Crisp.AutoSuggest;

public class CrispAutoSuggest
{
	private Autosuggest autoSuggest;

	public CrispAutoSuggest(Crisp.AutoSuggest.Interfaces.IRenderChatCallback cBack, string whiteListUrl, string group, CrispDownloader downloader, string key)
	{
		autoSuggest = new Autosuggest(whiteListUrl, Configuration.ChatPhraseCheckAddress, "NameCheck", "Crisp_CheckFilter", true, group, char.ConvertFromUtf32(10), downloader, key);
		autoSuggest.RegisterNotification(cBack);
	}

	public void TestInput(char character, int selectionStart, string text)
	{
		autoSuggest.SendKey(character, selectionStart, text);
	}

	public void AsyncCheckWord(string text)
	{
		autoSuggest.AsyncCheckWord(text);
	}
}
