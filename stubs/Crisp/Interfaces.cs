// Stand-in for the third-party chat-filter library (Crisp): the callback and download interfaces
// that the game implements (CrispCallBacks, CrispDownloader) and the types they pass.
using System;

namespace Crisp.AutoSuggest.Interfaces
{
	/// <summary>Receives the result of a check: the text as given and its markup.</summary>
	public interface IRenderChatCallback
	{
		void UpdateChat(string PlainText, string MarkupText, CrispFilterException Exc);
	}

	/// <summary>Fetches a URI for the filter; the game's downloader runs it on its own frame loop.</summary>
	public interface IDownload
	{
		void HttpGetToString(string Uri, StateObj state, IHttpStringCallBack callBackMethod);
	}

	public interface IHttpStringCallBack
	{
		void HttpStringData(string data, StateObj state, bool error);
	}

	public interface IHttpByteCallBack
	{
		void HttpByteData(byte[] data, StateObj state, bool error);
	}

	/// <summary>Travels with a download request and back to its callback.</summary>
	public class StateObj
	{
		public readonly string Uri;

		public StateObj(string uri)
		{
			Uri = uri;
		}
	}

	/// <summary>Given with a check answer when the white list could not be had.</summary>
	public class CrispFilterException : Exception
	{
		public CrispFilterException(string message) : base(message)
		{
		}
	}
}
