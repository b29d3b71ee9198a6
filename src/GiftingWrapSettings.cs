using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gifting Wrapping Settings
/// </summary>
[Serializable]
public class WrapSettings
{
    /// <summary>
    /// Wrap's Object
    /// </summary>
    public GameObject WrapObject;
    /// <summary>
    /// Wrap's textures
    /// </summary>
    public Texture2D WrapTextures;
    /// <summary>
    /// If true, this wrap can be gifted by players
    /// </summary>
    public bool CanBeGiftedByPlayers;
}
/// <summary>
/// Holds the different gifting wrap settings.
/// </summary>
public class GiftingWrapSettings : MonoBehaviour
{
    /// <summary>
    /// Wraps' different settings
    /// </summary>
    public List<WrapSettings> WrapsSettings = new List<WrapSettings>();
}
