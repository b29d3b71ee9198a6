using System;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Mail/UIMailInbox")]
public class UIMailInbox : MonoBehaviour
{
	/// <summary>
	/// The mail control game object.
	/// </summary>
	public GameObject MailControl;

	/// <summary>
	/// The Unread email icon.
	/// </summary>
	public Texture UnReadIcon;

	/// <summary>
	/// The Read email icon.
	/// </summary>
	public Texture ReadIcon;

	/// <summary>
	/// The selected email background.
	/// </summary>
	public Texture2D SelectBackground;

	/// <summary>
	/// The mail control
	/// </summary>
	private MailUIController _mailControl;

	/// <summary>
	/// The header email button container
	/// </summary>
	private UIButton[] _msgSelectBtn;

	/// <summary>
	/// The inbox delete button.
	/// </summary>
	private UIButton _inboxDeleteBtn;

	/// <summary>
	/// The next page button container.
	/// </summary>
	private UIContainer _nextBtnWidget;

	/// <summary>
	/// The previous page button container.
	/// </summary>
	private UIContainer _previousBtnWidget;

	/// <summary>
	/// The main header, displaying total number of messages and the unread messages count.
	/// </summary>
	private UILabel _header;

	/// <summary>
	/// The page count, displaying the current page and the total page count.
	/// </summary>
	private UILabel _pageCount;

	/// <summary>
	/// The list of the email headers currently displayed.
	/// </summary>
	private List<EmailHeader> _msgHeaderList;

	/// <summary>
	/// The current email selection.
	/// </summary>
	private int _currentselection;

	/// <summary>
	/// The current inbox page.
	/// </summary>
	private int _currentPage;

	/// <summary>
	/// The inbox max page.
	/// </summary>
	private int _maxPage;

	/// <summary>
	/// The number of message received so far.
	/// </summary>
	private int _nbMessages;

	/// <summary>
	/// The number of unread messages.
	/// </summary>
	private int _nbNewMsgs;

	private void Awake()
	{
		_mailControl = MailControl.GetComponent<MailUIController>();
		_nextBtnWidget = base.transform.FindChild("NextWidget").GetComponent<UIContainer>();
		_previousBtnWidget = base.transform.FindChild("PreviousWidget").GetComponent<UIContainer>();
		_header = base.transform.FindChild("TitleInbox").GetComponent<UILabel>();
		_pageCount = base.transform.FindChild("PageCountInbox").GetComponent<UILabel>();
		_inboxDeleteBtn = base.transform.FindChild("DeleteInboxBtn").GetComponent<UIButton>();
		_msgHeaderList = new List<EmailHeader>();
		// One header button per inbox page entry; children must be named InboxHeader01,
		// InboxHeader02 and so on.
		_msgSelectBtn = new UIButton[_mailControl.MsgByInboxPage];
		for (int i = 0; i < _mailControl.MsgByInboxPage; i++)
		{
			_msgSelectBtn[i] = base.transform.FindChild("InboxHeader0" + (i + 1)).GetComponent<UIButton>();
		}
		_currentPage = 1;
		_currentselection = -1;
		SetInboxStats(0, 0);
	}

	/// <summary>
	/// Called when the user requested reading an email.
	/// </summary>
	/// <param name="messageIndex">The email index requested by the user.</param>
	private void OnReadMail(object messageIndex)
	{
		if (_currentselection != -1)
		{
			// Clears the highlight of the previous selection before moving it.
			_msgSelectBtn[_currentselection].Style.normal.background = null;
		}
		_currentselection = Convert.ToInt32(messageIndex);
		_mailControl.FetchMessage(_msgHeaderList[_currentselection].MessageId);
		if (_msgHeaderList[_currentselection].Status == EmailHeader.EmailStatus.Unread)
		{
			_msgHeaderList[_currentselection].Status = EmailHeader.EmailStatus.Read;
			// The unread count is lowered locally rather than refetched.
			_nbNewMsgs--;
		}
		UpdateInboxUI();
	}

	/// <summary>
	/// Called when a message has been deleted.
	/// </summary>
	public void MessageDeleted()
	{
		if (_currentselection != -1)
		{
			_msgSelectBtn[_currentselection].Style.normal.background = null;
		}
		_currentselection = -1;
		// _nbMessages can reach the wrong total if this runs for a message not counted; the page
		// is not refetched here.
		_nbMessages--;
	}

	/// <summary>
	/// Called when new messages have been received.
	/// </summary>
	/// <param name="nbNewMsgs">The number of new message.</param>
	public void NewMessagesArrived(int nbNewMsgs)
	{
		_nbMessages += nbNewMsgs;
		_nbNewMsgs += nbNewMsgs;
		if (_currentselection != -1)
		{
			_msgSelectBtn[_currentselection].Style.normal.background = null;
			// New mail is inserted ahead, shifting the selection. Example with 10 per page:
			// selection 8 plus 3 new becomes 11, so page +1 and row 1.
			_currentselection += nbNewMsgs;
			_currentPage += _currentselection / _mailControl.MsgByInboxPage;
			_currentselection %= _mailControl.MsgByInboxPage;
		}
		// Offset of the page's first message, e.g. page 3 with 10 per page starts at 20.
		_mailControl.GetInboxPage((_currentPage - 1) * _mailControl.MsgByInboxPage);
	}

	/// <summary>
	/// Sets the inbox stats.
	/// </summary>
	/// <param name="nbMsgs">The number of message received in total.</param>
	/// <param name="nbNewMsgs">The numbert of unread messages.</param>
	public void SetInboxStats(int nbMsgs, int nbNewMsgs)
	{
		_nbMessages = nbMsgs;
		_nbNewMsgs = nbNewMsgs;
	}

	/// <summary>
	/// Sets the inbox page headers.
	/// </summary>
	/// <param name="headers">The headers.</param>
	/// <param name="firstMsgIndex">First index of the message. Is the index of the first received message in this page.</param>
	public void SetInboxPageHeaders(List<EmailHeader> headers, int firstMsgIndex)
	{
		_msgHeaderList = headers;
		UpdateInboxUI();
	}

	/// <summary>
	/// Updates the inbox UI with the data retrieved from the server.
	/// </summary>
	private void UpdateInboxUI()
	{
		// Example: 21 messages at 10 per page gives 3 pages; an empty inbox still shows one page.
		_maxPage = Convert.ToInt32(Math.Ceiling((double)_nbMessages / _mailControl.MsgByInboxPage));
		if (_maxPage == 0)
		{
			_maxPage = 1;
		}
		if (_currentPage > _maxPage)
		{
			_currentPage = _maxPage;
		}
		if (_currentPage == 1)
		{
			_previousBtnWidget.SetDisplay(false);
		}
		else
		{
			_previousBtnWidget.SetDisplay(true);
		}
		if (_currentPage == _maxPage)
		{
			_nextBtnWidget.SetDisplay(false);
		}
		else
		{
			_nextBtnWidget.SetDisplay(true);
		}
		_header.SetText("INBOX (" + _nbNewMsgs + ")");
		_pageCount.SetText(_currentPage + " / " + _maxPage);
		int buttonIndex = 0;
		foreach (EmailHeader msgHeader in _msgHeaderList)
		{
			_msgSelectBtn[buttonIndex].Content.text = msgHeader.From + " - " + msgHeader.Subject;
			// Entries over 25 characters are cut to 22 plus "...", keeping 25 in all.
			if (_msgSelectBtn[buttonIndex].Content.text.Length > 25)
			{
				_msgSelectBtn[buttonIndex].Content.text = _msgSelectBtn[buttonIndex].Content.text.Substring(0, 22) + "...";
			}
			_msgSelectBtn[buttonIndex].Content.image = ((msgHeader.Status != EmailHeader.EmailStatus.Unread) ? ReadIcon : UnReadIcon);
			_msgSelectBtn[buttonIndex].SetDisplay(true);
			buttonIndex++;
		}
		for (int i = buttonIndex; i < _mailControl.MsgByInboxPage; i++)
		{
			_msgSelectBtn[i].SetDisplay(false);
		}
		if (_currentselection != -1)
		{
			// The delete button is shown only while a message is selected.
			_msgSelectBtn[_currentselection].Style.normal.background = SelectBackground;
			_inboxDeleteBtn.SetDisplay(true);
		}
		else
		{
			_inboxDeleteBtn.SetDisplay(false);
		}
	}

	/// <summary>
	/// Called when the inbox page changes to the next page.
	/// </summary>
	public void OnNextPage()
	{
		if (_currentselection != -1)
		{
			_msgSelectBtn[_currentselection].Style.normal.background = null;
		}
		_currentselection = -1;
		// No bounds check; the next/previous widgets are hidden at the ends, which keeps the page
		// in range.
		_currentPage++;
		_mailControl.GetInboxPage((_currentPage - 1) * _mailControl.MsgByInboxPage);
	}

	/// <summary>
	/// Called when the inbox page changes to the previous page.
	/// </summary>
	public void OnPrevPage()
	{
		if (_currentselection != -1)
		{
			_msgSelectBtn[_currentselection].Style.normal.background = null;
		}
		_currentselection = -1;
		_currentPage--;
		_mailControl.GetInboxPage((_currentPage - 1) * _mailControl.MsgByInboxPage);
	}
}
