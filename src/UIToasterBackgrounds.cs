/*
 * Holds the background textures for each tail direction and size;
 * UIToasterNotification.AssignAssetsAndPosition reads four of the seven.
 */
using UnityEngine;
using System;

[System.Serializable]
public class UIToasterBackgrounds : MonoBehaviour {

    public Texture2D SmallBackgroundPointDown;
    public Texture2D LargeBackgroundPointDown;
    public Texture2D LargeBackgroundPointDownRightAlignedArrow;
    public Texture2D SmallBackgroundPointLeft;
    public Texture2D LargeBackgroundPointLeft;
    public Texture2D SmallBackgroundPointUp;
    public Texture2D LargeBackgroundPointUp;

}
