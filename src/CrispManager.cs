/*
 * Checks chat text against a public and a private word list, using two CrispAutoSuggest instances
 * built in Start, and sends the answer back to the UI field that asked. AsyncCheckWord stores the
 * requesting field and sends the trimmed text to the tester for the requested type. UpdateChat
 * answers that field once and then clears it, so only the latest requester gets a reply.
 */
using System;
using UnityEngine;
using Crisp.AutoSuggest;
using Crisp.AutoSuggest.Interfaces;

[AddComponentMenu("Managers/CrispManager")]
public class CrispManager : MonoBehaviour
{
	public string PublicExtension = "Quadevex.MQ.Chat.En.Public";
	public string PrivateExtension = "Quadevex.MQ.Chat.En.Private";

	string _key = "YOUR_CRISP_API_KEY";
	
	CrispCallBacks _chatListener = null;
	CrispDownloader _downloader = null;

	CrispAutoSuggest _chatPublicTester = null;
	CrispAutoSuggest _chatPrivateTester = null;

	UICrispTextField _crispTextField = null;

	void Start()
	{
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
		GameFlow.CrispManager = this;
		_downloader = gameObject.GetComponent<CrispDownloader>();

		_chatListener = new CrispCallBacks();
		_chatListener.Manager = this;

		// Each list address is the configured base address followed by the extension and an
		// encrypt=true parameter.
		_chatPublicTester = new CrispAutoSuggest(_chatListener, Configuration.ChatWhiteListAddress + PublicExtension + "&" + "encrypt=true", PublicExtension, _downloader, _key);
		_chatPrivateTester = new CrispAutoSuggest(_chatListener, Configuration.ChatWhiteListAddress + PrivateExtension + "&" + "encrypt=true", PrivateExtension, _downloader, _key);
	}


	public void AsyncCheckWord(string validationText, CrispDefines.WhiteListTypes type, UICrispTextField requester)
	{
		_crispTextField = requester;
		Console.Error.WriteLine("Crisp word validation " + validationText);

		if (type == CrispDefines.WhiteListTypes.PUBLIC && _chatPublicTester != null)
		{
			_chatPublicTester.AsyncCheckWord(validationText.TrimEnd());
		}
		else if (type == CrispDefines.WhiteListTypes.PRIVATE && _chatPrivateTester != null)
		{
			_chatPrivateTester.AsyncCheckWord(validationText.TrimEnd());
		}
	}

	public void UpdateChat(string PlainText, string MarkUpText, CrispFilterException Exc)
	{
		if (_crispTextField != null)
		{
			// The text counts as accepted when the marked-up and plain texts are equal after
			// trailing whitespace is trimmed and both are lowercased; for example, "Hi " and "hi"
			// match.
			_crispTextField.CrispAnswer(PlainText, String.Compare( MarkUpText.TrimEnd().ToLower(), PlainText.TrimEnd().ToLower()) == 0);
			_crispTextField = null;
		}
	}
}
