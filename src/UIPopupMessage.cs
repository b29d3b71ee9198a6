/*
 * Queues text popups for a UILabel and shows them one at a time, oldest first. SetMessage appends
 * messages whose text is not already queued. Update starts the head message while its
 * DisplayStartedTime is still 0, otherwise runs it through fade in, hold and fade out, and removes
 * it when done. When the queue is empty, the popup menu is closed through HUDWindow.
 */
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

[AddComponentMenu("UI/Components/Labels/Others/PopupMessage")]
public class UIPopupMessage : MonoBehaviour
{
    private const float DEFAULT_FADE_DURATION = 0.5f;
    private const float DEFAULT_MESSAGE_DURATION = 2.0f;

    // Name of the message associated to the text component.
    private UILabel _text;
    // List of messages to display.
    private List<MessageInformation> _popupList = new List<MessageInformation>();

    private void Awake()
    {
        _text = GetComponent<UILabel>();
    }

    public void SetMessage(List<MessageInformation> messageInformationList)
    {
        foreach (MessageInformation msg in messageInformationList)
        {
            SetMessage(msg);
        }
    }

    /// <summary>
    /// Make a text popup.
    /// The message is added to a list and displayed in sequence.
    /// </summary>
    /// <param name="messageInformation">Message information obj</param>
    private void SetMessage(MessageInformation messageInformation)
    {
        // Null or empty messages are dropped, and a text already in the queue, including the one
        // now showing, is not added again.
        if (messageInformation != null && string.IsNullOrEmpty(messageInformation.Message) == false)
        {
            bool alreadyInList = false;
            foreach (MessageInformation msg in _popupList)
            {
                if (msg.Message == messageInformation.Message)
                {
                    alreadyInList = true;
                    break;
                }
            }

            if (!alreadyInList)
            {
                // A zero or negative duration becomes 2 seconds, and this change is written into
                // the caller's object.
                if (messageInformation.Duration <= 0) messageInformation.Duration = DEFAULT_MESSAGE_DURATION;
                _popupList.Add(messageInformation);
            }
        }
    }

    /// <summary>
    /// On each frame, check if we need to diplay a new text obj. (DisplayStartTime == 0) 
    /// or if we need to update the current one.
    /// </summary>
    private void Update()
    {
        if (_popupList.Count > 0)
        {
            // A DisplayStartedTime of 0 marks a message not yet shown, which is why both
            // constructors set it to 0.
            if (_popupList[0].DisplayStartedTime == 0)
            {
                StartNewPopup();
            }
            else
            {
                UpdateCurrentPopup();
            }
        }
        else
        {
			// This runs on every frame while the queue is empty.
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.PopupMsg);
        }
    }
    
    private void StartNewPopup()
    {
        _text.SetText(_popupList[0].Message);

        Color color = Color.white;
        color.a = 0.0f;

        // Stamping the start time moves this message into the update branch on the next frame.
        _popupList[0].DisplayStartedTime = Time.time;

        GameFlow.HUDWindow.PlayUISound(_popupList[0].PlaySoundName);
    }

    private void UpdateCurrentPopup()
    {
        float lifeTime = Time.time - _popupList[0].DisplayStartedTime;

        // Phase 1: Fade in
        if (lifeTime < DEFAULT_FADE_DURATION)
        {
            Color color = Color.white;
            color.a = Mathf.Clamp(lifeTime / DEFAULT_FADE_DURATION, 0, 1);
        }
        // Phase 2: Fade out
        else if (lifeTime < DEFAULT_FADE_DURATION + _popupList[0].Duration + DEFAULT_FADE_DURATION)
        {
            Color color = Color.white;
            // Total life is fade, Duration, then fade; e.g. Duration 2 gives 0.5 + 2 + 0.5 = 3
            // seconds. During the hold this formula clamps to 1, and at 2.75 s it gives 1 - (2.75
            // - 0.5 - 2) / 0.5 = 0.5.
            color.a = Mathf.Clamp(1 - (lifeTime - DEFAULT_FADE_DURATION - _popupList[0].Duration) / DEFAULT_FADE_DURATION, 0, 1);
        }
        // Phase 3: End of popup
        else
        {
            Color color = Color.white;
            color.a = 0;
            // Removing the head lets the next queued message start on the following frame.
            _popupList.RemoveAt(0);
        }
    }

    public List<MessageInformation> GetPopupList()
    {
        // Returns the live queue, so changes made by the caller affect what is shown.
        return _popupList;
    }

    /// <summary>
    /// Data for one popup; DisplayStartedTime is filled in when the message starts showing.
    /// </summary>
    public class MessageInformation
    {
        public string Message;
        public float DisplayStartedTime, Duration;
        public string PlaySoundName;

        public MessageInformation(string message, float duration, string playSoundName)
        {
            Message = message;
            Duration = duration;
            PlaySoundName = playSoundName;
            DisplayStartedTime = 0;
        }

        public MessageInformation()
        {
            Message = string.Empty;
            Duration = 0;
            PlaySoundName = string.Empty;
            DisplayStartedTime = 0;
        }
    }
}
