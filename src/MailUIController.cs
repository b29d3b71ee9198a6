/*
 * Drives a mail window with three panes (inbox, read, compose) from events raised by the global
 * EmailHandler. Awake caches each pane's container and script, and builds an empty message that
 * stands in as the current message whenever none is selected. Start subscribes to the handler's
 * events and asks it for inbox stats. The callbacks then update the message count, the current
 * message and the inbox script, and switch which pane is visible. Each of the three Show methods
 * leaves exactly one pane displayed.
 */
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Mail/MailUIController")]
public class MailUIController : MonoBehaviour
{
    /// <summary>
    /// Page size, used to step back one page after a delete.
    /// </summary>
    public int MsgByInboxPage = 8;

    public GameObject ReadPane;
    public GameObject InboxPane;
    public GameObject ComposePane;

    private EmailMessage _currentMessage;
    private EmailMessage _emptyMail;

    private UIContainer _readPaneContainer;
    private UIContainer _composePaneContainer;
    private UIContainer _inboxPaneContainer;

    private UIMailCompose _composeMailScript;
    private UIMailInbox _inboxMailScript;
    private UIMailRead _readMailScript;

    /// <summary>
    /// _nbMessages and _currentTopMsgID together track paging. The count changes on delete and
    /// new-message events, and the top index is set by GetInboxPage.
    /// </summary>
    private int _nbMessages;
    private int _currentTopMsgID;

    private EmailHandler _mailHandler;

    void Awake()
    {
        if(GameGlobals.Connection != null)
        {
            // With a connection, the empty message's header carries the connected user's name in
            // its second field; otherwise every header field is empty.
            _emptyMail = new EmailMessage(new EmailHeader(string.Empty, GameGlobals.Connection.myUserName, string.Empty), string.Empty, 0, 0, 0);
        }
        else
        {
            _emptyMail = new EmailMessage(new EmailHeader(string.Empty, string.Empty, string.Empty), string.Empty, 0, 0, 0);
        }
        _currentMessage = _emptyMail;

        _readPaneContainer = ReadPane.GetComponent<UIContainer>();
        _composePaneContainer = ComposePane.GetComponent<UIContainer>();
        _inboxPaneContainer = InboxPane.GetComponent<UIContainer>();

        _composeMailScript = ComposePane.GetComponent<UIMailCompose>();
        _inboxMailScript = InboxPane.GetComponent<UIMailInbox>();
        _readMailScript = ReadPane.GetComponent<UIMailRead>();

        _mailHandler = GameGlobals.EmailHandler;

        _nbMessages = 0;
        _currentTopMsgID = 0;
    }

    // Use this for initialization
    void Start()
    {
        AttachMailCallback();
        _mailHandler.GetInboxStats();
    }

    private void AttachMailCallback()
    {
        // OnEnable runs before Start, so this is called twice on startup. Detaching first keeps
        // each handler subscribed only once.
        DetachMailCallback();
        _mailHandler.OnDeleteMessage += OnDeleteMessageCB;
        _mailHandler.OnGetInboxStats += OnGetHeadersCB;
        _mailHandler.OnSendMessage += OnSentMessageCB;
        _mailHandler.OnGetMessageDetail += OnGetFullMessageCB;
        _mailHandler.OnNewMessageReceived += OnNewMessageCB;
        _mailHandler.OnEmailError += OnMailErrorCB;
    }

    private void DetachMailCallback()
    {
        _mailHandler.OnDeleteMessage -= OnDeleteMessageCB;
        _mailHandler.OnGetInboxStats -= OnGetHeadersCB;
        _mailHandler.OnSendMessage -= OnSentMessageCB;
        _mailHandler.OnGetMessageDetail -= OnGetFullMessageCB;
        _mailHandler.OnNewMessageReceived -= OnNewMessageCB;
        _mailHandler.OnEmailError -= OnMailErrorCB;
    }

    private void OnDeleteMessageCB(int messageId, bool result)
    {
        // When the top index points at the last message, deleting it empties that page, so the top
        // moves back one page. Example: with 9 messages, 8 per page and a top index of 8, 8 + 1 ==
        // 9, so the top becomes 0 and the count drops to 8.
        if(_currentTopMsgID + 1 == _nbMessages && _currentTopMsgID > 0)
        {
            _currentTopMsgID -= MsgByInboxPage; // Refresh fetch
        }

        _nbMessages--;
        _currentMessage = _emptyMail;
        _inboxMailScript.MessageDeleted();
    }

    private void OnInboxStats(List<int> readMessages, List<int> newMessages)
    {
    }

    private void OnSentMessageCB(string toChar, bool result)
    {
        ShowInboxWindow();
    }

    private void OnGetFullMessageCB(int messageId, EmailMessage message)
    {
        _currentMessage = message;
        _readMailScript.SetMessage(_currentMessage);
        ShowReadWindow();
    }

    /// <summary>
    /// Bound to OnGetInboxStats. It shows the headers from offset 0 and switches to the inbox.
    /// </summary>
    private void OnGetHeadersCB(List<EmailHeader> headers)
    {
        _inboxMailScript.SetInboxPageHeaders(headers, 0);
        ShowInboxWindow();
    }

    private void OnNewMessageCB(EmailHeader header)
    {
        GameFlow.HUDWindow.PlayUISound("OnNewMail");
        _nbMessages++;
        _inboxMailScript.NewMessagesArrived(1);
    }

    private void OnMailErrorCB(string errMsg)
    {
        GameFlow.LogError("MAIL SYSTEM ERROR");
    }

    public void SendComposeMail()
    {
        ShowInboxWindow();
    }

    private void OnComposeNewMail()
    {
        _composeMailScript.SetMessage(_emptyMail);
        ShowComposeWindow();
    }

    public void ReturnToInbox()
    {
        ShowInboxWindow();
    }

    public void QuitReadMail()
    {
        ShowInboxWindow();
    }

    public void FetchMessage(int msgID)
    {
        _mailHandler.GetMessageDetail(msgID);
    }

    /// <summary>
    /// Only records the index. OnDeleteMessageCB reads it to decide whether to step back a page.
    /// </summary>
    public void GetInboxPage(int firstMailIndex)
    {
        _currentTopMsgID = firstMailIndex;
    }

    private void OnReportSpam()
    {
        // Sends a new message built from the current message's To field, with the current
        // message's string form as the body, then deletes the current message. The delete callback
        // later resets it to the empty message.
        _mailHandler.SendMessage(new EmailMessage(new EmailHeader(_currentMessage.EmailHeader.To, "SPAMSystem", "Reporting a SPAM message"), _currentMessage.ToString(), 0, 0, 0));
        _mailHandler.DeleteMessage(_currentMessage.EmailHeader.MessageId);
    }

    private void OnReplyMail()
    {
        _composeMailScript.SetMessage(_currentMessage);
        ShowComposeWindow();
    }

    private void OnDeleteMessage()
    {
        _mailHandler.DeleteMessage(_currentMessage.EmailHeader.MessageId);
    }

    private void ShowInboxWindow()
    {
        _readPaneContainer.SetDisplay(false);
        _composePaneContainer.SetDisplay(false);
        _inboxPaneContainer.SetDisplay(true);
    }

    private void ShowReadWindow()
    {
        _readPaneContainer.SetDisplay(true);
        _composePaneContainer.SetDisplay(false);
        _inboxPaneContainer.SetDisplay(false);
    }

    private void ShowComposeWindow()
    {
        _readPaneContainer.SetDisplay(false);
        _composePaneContainer.SetDisplay(true);
        _inboxPaneContainer.SetDisplay(false);
    }

    void OnEnable()
    {
        AttachMailCallback();
    }

    /// <summary>
    /// Callbacks are attached again in OnEnable, so a re-enabled object gets them back.
    /// </summary>
    void OnDisable()
    {
        // Detaching here stops callbacks while the window is inactive.
        DetachMailCallback();
    }
}
