using System;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

/// <summary>
/// A chat bubble above an avatar. It picks the first background its text fits in, shows for a base
/// time plus a per-word time, fades in and out, and asks the BubbleManager to destroy it when time
/// runs out.
/// </summary>
public class Bubble : MonoBehaviour
{
    #region Serialized Classes and Data Fields
    [Serializable]
    public class AnimOffset
    {
        public string   AnimationName = string.Empty;
        public Vector3  Offset        = Vector3.zero;
    }
    // Declared here but set in the prefab
    public Font TextFont; 
    public float BaseDisplayTime = 2.5f;
    public float WordIncrementDisplayTime = 0.2f;
    public float FadeTime = 0.2f;
    public float TriangleStartingPosition = 0.6f;
    public float TriangleWidthRatio = 0.2f;

    public Color TriangleColor = Color.white;
    public Color TextColor = Color.black;

    public Vector2 TextBorderSize = new Vector2(3, 3);

    public Vector3 ContainerOffset = new Vector3(0, 2, 0);
    public Vector3 TriangleOffset = new Vector3(0, 1.5f, 0);

    public Vector3 MainMonkeySpringStiffness = new Vector3(500, 2000, 300);
    public Vector3 OtherMonkeySpringStiffness = new Vector3(500, 500, 300);

    // The background used for the bubble. Set to vary depending on length of text, so they don't all look alike.
    public List<Texture2D> Backgrounds = new List<Texture2D>();
    public List<AnimOffset> AnimOffsetList = new List<AnimOffset>();
    #endregion

    [NonSerialized]
    public bool FirstPositionSet = false;
    [NonSerialized]
    public bool IsMainPlayer;
    [NonSerialized]
    public CustomAvatarController MonkeyCustomAvatarController;
    [NonSerialized]
    public CannedChatChannel ChannelID = CannedChatChannel.CLUB_PRIVATE;
    [NonSerialized]
    public UIContainer MainContainer;
    [NonSerialized]
    public Vector3 LastMonkeyPosition = Vector3.zero;
    [NonSerialized]
    public Vector3 DestinationPosition = Vector3.zero;
    [NonSerialized]
    public Vector3 AnimOffsetValue = Vector3.zero;

    private bool _init = false;
    /// <summary>
    /// Starts very negative, so a bubble that is never given text would be destroyed on its first
    /// Update once initialised.
    /// </summary>
    private float _remainingDisplayTime = float.MinValue;
    private UILabel _textLabel;


    public void Init(CustomAvatarController monkeyCustomAvatarController, String text, CannedChatChannel channelID, bool isMainPlayer)
    {
        MainContainer = transform.GetComponent<UIContainer>();

        // Expects a child named "Text" with a UILabel; Init must run before SetText, because
        // SetText uses the label and the container.
        _textLabel = transform.FindChild("Text").GetComponent<UILabel>();
        _textLabel.SetTextColor(TextColor);
        _textLabel.Style.font = TextFont;

        MonkeyCustomAvatarController = monkeyCustomAvatarController;
        ChannelID = channelID;
        SetText(text);

        IsMainPlayer = isMainPlayer;
        _init = true;
    }

    public void SetText(String text)
    {
        _remainingDisplayTime = GetDisplayTime(text);

        // Sets the size of the background based on the length of the text
        AdjustBubbleSize(text);

        _textLabel.SetText(text);
    }

    /// <summary>
    /// Backgrounds should be listed from small to large, because the first one whose inner area
    /// fits the wrapped text height wins. If none fits, the last one is used. An empty list leaves
    /// the size unchanged.
    /// </summary>
    private void AdjustBubbleSize(String text)
    {
        Vector2 adjustedMaxDimensions = Vector2.zero;
        int i;

        for (i = 0; i < Backgrounds.Count; ++i)
        {
            Vector2 bubbleImageDimensions = new Vector2(Backgrounds[i].width, Backgrounds[i].height);
            adjustedMaxDimensions = bubbleImageDimensions - 2 * TextBorderSize;

            if (_textLabel.Style.CalcHeight(new GUIContent(text), adjustedMaxDimensions.x) <= adjustedMaxDimensions.y)
            {
                break;
            }
        }

        if (adjustedMaxDimensions != Vector2.zero)
        {
            // We might get here without setting a particular texture above if the text is long enough that it doesn't fit in any.
            // This will adjust it down so we pick the largest.
            if (i >= Backgrounds.Count)
            {
                --i;
            }

            Vector2 oldScale = MainContainer.GetScale(); // Used to adjust position below

            MainContainer.ChangeNormalBackground(Backgrounds[i]);
            MainContainer.SetScale(new Vector2(Backgrounds[i].width, Backgrounds[i].height));
            GameFlow.ChatManager.BubbleManager.SetBubbleScale(this, MainContainer.GetScale());

            // Adjusts the background so the middle stays at the same position (so the bubble is still centered on the monkey), and the bottom stays in the same place
            Vector2 deltaScale = MainContainer.GetScale() - oldScale;
            MainContainer.SetPosition(
                MainContainer.GetPosition().x - deltaScale.x / 2,
                MainContainer.GetPosition().y - deltaScale.y
                );

            _textLabel.SetScale(MainContainer.GetScale() - 2 * TextBorderSize);
            _textLabel.SetPosition(TextBorderSize);
        }
    }

    public Rect GetRect()
    {
        return new Rect(DestinationPosition.x, DestinationPosition.y, MainContainer.GetScale().x, MainContainer.GetScale().y);
    }

    /// <summary>
    /// Determines if the bubble is on the screen
    /// </summary>
    /// <param name="fullyOnScreen">Should the entire bubble should be on the screen?</param>
    /// <returns>Is the bubble on screen</returns>
    public bool IsOnScreen(bool fullyOnScreen)
    {
        // Checks against a fixed 800×600 screen rather than the actual one.
        if (fullyOnScreen)
        {
            return (DestinationPosition.x >= 0.0f && (DestinationPosition.x + MainContainer.GetScale().x) <= 800f
                && DestinationPosition.y >= 0.0f && (DestinationPosition.y + MainContainer.GetScale().y) <= 600f);
        }
        else
        {
            return ((DestinationPosition.x + MainContainer.GetScale().x) > 0.0f && DestinationPosition.x < 800f)
                && ((DestinationPosition.y + MainContainer.GetScale().y) > 0.0f && DestinationPosition.y < 600f);
        }
    }

    private float GetDisplayTime(String text)
    {
        // Word count comes from splitting on single spaces, so repeated spaces add empty words.
        // Example: "hi there" gives 2.5 + 0.2 × 2 = 2.9 seconds.
        return String.IsNullOrEmpty(text) ? 0.0f : BaseDisplayTime + WordIncrementDisplayTime * text.Split(' ').Length;
    }

    void Update()
    {
        if (_init)
        {
            // If the avatar has gone, the bubble starts fading out and is removed on a later
            // frame.
            if (MonkeyCustomAvatarController == null)
            {
                _remainingDisplayTime = 0.0f;
            }

            AdjustAlpha();
            _remainingDisplayTime -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Alpha rises while at least FadeTime remains and falls for the last FadeTime, at a rate that
    /// takes FadeTime to cover the full range. Nothing here clamps the value.
    /// </summary>
    private void AdjustAlpha()
    {
        float fadeAmount = Time.deltaTime / FadeTime;

        if (_remainingDisplayTime >= FadeTime)
        {
            MainContainer.SetAlpha(MainContainer.GetAlpha() + fadeAmount);
        }
        else if (_remainingDisplayTime < FadeTime)
        {
            MainContainer.SetAlpha(MainContainer.GetAlpha() - fadeAmount);
        }

        if (_remainingDisplayTime <= 0.0f)
        {
            GameFlow.ChatManager.BubbleManager.DestroyBubble(this);
        }
    }
}
