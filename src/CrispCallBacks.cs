/*
 * Passes each chat render callback (plain text, markup text and filter exception) on to Manager,
 * which must be set beforehand.
 */
using UnityEngine;
using Crisp.AutoSuggest.Interfaces;

public class CrispCallBacks : IRenderChatCallback
{

	public CrispManager Manager = null;

	public void UpdateChat(string PlainText, string MarkupText, CrispFilterException Exc)
	{
		Manager.UpdateChat(PlainText, MarkupText, Exc);
	}
}
