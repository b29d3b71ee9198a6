using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gifting Postcard Settings
/// </summary>
[Serializable]
public class GiftCardSettings
{
    /// <summary>
    /// BackgroundImage
    /// </summary>
    public Texture2D BackgroundImage;
    /// <summary>
    /// If true, can display the gift card with no message
    /// </summary>
    public bool BackgroundWithoutMessage;
    /// <summary>
    /// If true, the gift card can be gifted by players
    /// </summary>
    public bool CanBeGiftedByPlayers;
    /// <summary>
    /// PostcardPosition
    /// </summary>
    public Vector2 PostcardPosition = Vector2.zero;
    /// <summary>
    /// ConfirmButtonPosition
    /// </summary>
    public Vector2 ConfirmButtonPosition = Vector2.zero;
    /// <summary>
    /// GiftCardMessageRect
    /// </summary>
    public Rect GiftCardMessageRect = new Rect();
    /// <summary>
    /// TextColor
    /// </summary>
    public Color TextColor = Color.white;
    /// <summary>
    /// If true, display the gift card wrapping
    /// </summary>
    public bool DisplayGiftCardWrapping = true;
}
/// <summary>
/// Holds the different gifting postcard settings.
/// </summary>
public class GiftingPostcardSettings : MonoBehaviour
{
    /// <summary>
    /// List of the different gift card settings
    /// </summary>
    public List<GiftCardSettings> PostcardSettings = new List<GiftCardSettings>();
}
