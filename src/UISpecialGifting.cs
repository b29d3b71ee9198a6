/*
 * Shows a system mail that carries a gift and handles its acceptance. Start caches the labels that
 * SetItem fills and sets localized addressee lines. SetItem stores the mail and reports whether it
 * has enough content to show. AcceptGift acknowledges the stored mail, and the callback sends the
 * outcome up the hierarchy.
 */
using UnityEngine;
using A2m.Server;
using System.Collections.Generic;

public class UISpecialGifting : MonoBehaviour {
    /// <summary>
    /// Mail id paired with its mail, or null until SetItem runs; AcceptGift does nothing while it
    /// is null.
    /// </summary>
    private KeyValuePair<int, SystemMail>? _currentItem;
    UILabel _iconSlot, _subjectLine, _messageBody;



    private void Start() {
        _iconSlot = transform.FindChild("ItemIcon").GetComponent<UILabel>();
        _subjectLine = transform.FindChild("Title").GetComponent<UILabel>();
        _messageBody = transform.FindChild("Message").GetComponent<UILabel>();

        UILabel Addressee_Line1 = transform.FindChild("Addressee_Line1").GetComponent<UILabel>();
        UILabel Addressee_Line2 = transform.FindChild("Addressee_Line2").GetComponent<UILabel>();
        UILabel Addressee_Line3 = transform.FindChild("Addressee_Line3").GetComponent<UILabel>();
        string textString;
        // A missing localization key leaves the label with its authored text.
        if (GameGlobals.LocalizationHandler.GetUIText("SM_Addressee_Line1", out textString))
            Addressee_Line1.SetText(textString);

        if (GameGlobals.LocalizationHandler.GetUIText("SM_Addressee_Line2", out textString))
            Addressee_Line2.SetText(textString);

        if (GameGlobals.LocalizationHandler.GetUIText("SM_Addressee_Line3", out textString))
            Addressee_Line3.SetText(textString);
    }

    private void Update() {

    }

    public bool SetItem(KeyValuePair<int, SystemMail> mailPair) {
        _currentItem = mailPair;
        
        // A null mail is stored, but the labels stay as they were and the mail counts as
        // displayable.
        if (mailPair.Value != null) {
            SystemMail mail = mailPair.Value;
            _subjectLine.SetText(mail.SubjectText);
            _messageBody.SetText(mail.BodyText);

            List<ItemDescription> list = new List<ItemDescription>(mail.Items.Values);
            if (list.Count > 0) {
                // Only the first item in the Items dictionary's enumeration order supplies the
                // icon. With no items, the icon keeps its previous background.
                ItemDescription item = list[0];
                _iconSlot.Style.normal.background = GameFlow.IconBankManager.GetItemIcon(item.PrefabName);
            }

            // The mail is rejected if its subject or body is empty or spells none in any case, or
            // if the icon has no texture.
            if (string.IsNullOrEmpty(mail.SubjectText) || mail.SubjectText.ToLower() == "none" || 
                string.IsNullOrEmpty(mail.BodyText) || mail.BodyText.ToLower() == "none" || 
                _iconSlot.Style.normal.background == null )
                return false;
        }


        return true;
    }

    void AcceptGift() {
        if (_currentItem != null)
            GameGlobals.SupergiveHandler.RequestAcknowledgeMail(_currentItem.Value.Key, OnAcceptGiftDelegate);
    }

    public void OnAcceptGiftDelegate(int mailId, bool result)
    {
        if (!result) {
            Debug.LogWarning("Supergive eWallet grant order: failed!");
            // RequireReceiver makes Unity log an error when no object up the hierarchy handles the
            // message. Failure ends the sequence and success asks for confirmation; both pass the
            // mail pair.
            SendMessageUpwards("EndSystemMailSequence", _currentItem.Value, SendMessageOptions.RequireReceiver);
        }
        else
        {
            SendMessageUpwards("AcceptGiftConfirmation", _currentItem.Value, SendMessageOptions.RequireReceiver);
        }
    }
}
