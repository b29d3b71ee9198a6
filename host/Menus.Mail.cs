// The start: the mail window that the HUD opens by name (MailUIController): its inbox, read and compose
// panes, each with the parts its script finds by name; the buttons send the panes' and controller's messages.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	static IEnumerable<Obj> MailMenu()
	{
		const string m = "GlobalHud/HUD/Mail", p = m + "/", inbox = p + "InboxPane/", read = p + "ReadPane/", compose = p + "ComposePane/";
		yield return O(m, MenuRoot(200, 60, 400, 440), C("MailUIController", "MsgByInboxPage", 8, "ReadPane", "@" + read.TrimEnd('/'), "InboxPane", "@" + inbox.TrimEnd('/'), "ComposePane", "@" + compose.TrimEnd('/')));
		yield return O(p + "Background", W("UILabel", 0, 0, 400, 440));
		yield return O(p + "CloseButton", Button(365, 5, 30, 25, "X", "QuitMenu", "Mail"));
		// the inbox: a page of eight headers (OnReadMail with the row), page arrows, the count and delete
		yield return O(inbox.TrimEnd('/'), W("UIContainer", 0, 0, 400, 440), C("UIMailInbox", "MailControl", "@" + m, "UnReadIcon", new Texture2D(1, 1), "ReadIcon", new Texture2D(1, 1), "SelectBackground", new Texture2D(1, 1)));
		yield return O(inbox + "TitleInbox", W("UILabel", 10, 5, 250, 25));
		for (int i = 0; i < 8; i++)
			yield return O(inbox + "InboxHeader0" + (i + 1), Button(10, 40 + 35 * i, 380, 30, "", "OnReadMail", i.ToString()));
		yield return O(inbox + "PreviousWidget", W("UIContainer", 10, 330, 60, 30));
		yield return O(inbox + "PreviousWidget/PreviousButton", Button(0, 0, 60, 30, "<", "OnPrevPage"));
		yield return O(inbox + "PageCountInbox", W("UILabel", 170, 330, 60, 30));
		yield return O(inbox + "NextWidget", W("UIContainer", 330, 330, 60, 30));
		yield return O(inbox + "NextWidget/NextButton", Button(0, 0, 60, 30, ">", "OnNextPage"));
		yield return O(inbox + "DeleteInboxBtn", Button(10, 395, 120, 30, "Delete", "OnDeleteMessage"));
		yield return O(inbox + "ComposeButton", Button(270, 395, 120, 30, "New mail", "OnComposeNewMail"));
		// reading a mail: subject, sender and text; reply, delete, report and back to the inbox
		yield return O(read.TrimEnd('/'), W("UIContainer", 0, 0, 400, 440, "Display", false), C("UIMailRead"));
		yield return O(read + "ReadSubjectLabel", W("UILabel", 10, 40, 380, 25));
		yield return O(read + "FromLabel", W("UILabel", 10, 70, 380, 25));
		yield return O(read + "MessageText", W("UILabel", 10, 100, 380, 280));
		yield return O(read + "ReplyButton", Button(10, 395, 85, 30, "Reply", "OnReplyMail"));
		yield return O(read + "DeleteButton", Button(105, 395, 85, 30, "Delete", "OnDeleteMessage"));
		yield return O(read + "SpamButton", Button(200, 395, 85, 30, "Spam", "OnReportSpam"));
		yield return O(read + "BackButton", Button(305, 395, 85, 30, "Inbox", "QuitReadMail"));
		// writing a mail: addressee, subject, text, bananas and three item slots; send and cancel
		yield return O(compose.TrimEnd('/'), W("UIContainer", 0, 0, 400, 440, "Display", false), C("UIMailCompose"));
		yield return O(compose + "SendToField", W("UIMailTextField", 10, 40, 380, 25));
		yield return O(compose + "SubjectField", W("UIMailTextField", 10, 70, 380, 25));
		yield return O(compose + "MessageEditor", W("UIMailMessageField", 10, 100, 380, 200));
		yield return O(compose + "1_BananaInput", W("UITextField", 10, 310, 100, 25));
		for (int i = 1; i <= 3; i++)
			yield return O(compose + "SendItem" + i, W("UIButton", 120 + 60 * (i - 1), 305, 50, 50, "MessageOnDoubleClick", "OnItemDoubleClick", "MessageDataOnDoubleClick", (i - 1).ToString()), C("UIMouseEventsHandler"));
		yield return O(compose + "SendButton", Button(10, 395, 120, 30, "Send", "OnSendMail"));
		yield return O(compose + "CancelButton", Button(270, 395, 120, 30, "Cancel", "QuitComposeMail"));
	}
}
