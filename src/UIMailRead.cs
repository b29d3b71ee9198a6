/*
 * Fills the read-mail view from a message. The subject and sender labels get fixed prefixes, and
 * the body is shown unchanged.
 */
using A2m.Server;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Mail/UIMailRead")]
public class UIMailRead : MonoBehaviour
{
	private UILabel _subjectField;

	private UILabel _fromField;

	private UILabel _messageField;

	private void Awake()
	{
		_subjectField = base.transform.FindChild("ReadSubjectLabel").GetComponent<UILabel>();
		_fromField = base.transform.FindChild("FromLabel").GetComponent<UILabel>();
		_messageField = base.transform.FindChild("MessageText").GetComponent<UILabel>();
	}

	public void SetMessage(EmailMessage initMsg)
	{
		// Each call overwrites all three labels, so nothing from the previous message remains.
		_subjectField.Content.text = "Subject : " + initMsg.EmailHeader.Subject;
		_fromField.Content.text = "From : " + initMsg.EmailHeader.From;
		_messageField.Content.text = initMsg.Body;
	}
}
