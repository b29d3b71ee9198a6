/*
 * One size variant of a portrait. It picks the image texture by the character's tribe and gender
 * and shows the matching tribe icon.
 */
using UnityEngine;
using System;
using A2m.Server;

public class UIPortraitSize : UIContainer
{
    public Texture2D BoneMale;
    public Texture2D BoneFemale;
    public Texture2D OutlawMale;
    public Texture2D OutlawFemale;
    public Texture2D ShadowMale;
    public Texture2D ShadowFemale;
    public Texture2D WildMale;
    public Texture2D WildFemale;

    public SizeLabel Size;
    public UILabel CharacterImage;
    public UITribeIcon TribeIcon;


    /// <summary>
    /// A null character leaves the portrait unchanged. A tribe outside the four handled ones throws
    /// before the image or icon is touched; UIPortrait.SetCharacter catches and logs that
    /// exception.
    /// </summary>
    public void SetCharacter(CharacterLightData character)
    {
        if (character == null)
            return;

        TribeType tribe = character.Allegiance;

        switch (tribe)
        {
            case TribeType.Bone:
                SetCharacterImage(character, BoneMale, BoneFemale);
                break;
            case TribeType.Outlaw:
                SetCharacterImage(character, OutlawMale, OutlawFemale);
                break;
            case TribeType.Shadow:
                SetCharacterImage(character, ShadowMale, ShadowFemale);
                break;
            case TribeType.Wild:
                SetCharacterImage(character, WildMale, WildFemale);
                break;
            default:
                throw new Exception("UIPortraitSize: Portrait received unknown tribe " + tribe + " for character " + character.Name + ".");
        }

        TribeIcon.SetTribe(tribe);

        UpdateChilds();
    }

    private void SetCharacterImage(CharacterLightData character, Texture2D male, Texture2D female)
    {
        // Gender 0 picks the male texture and any other value the female one.
        Texture2D gender = character.Gender == 0 ? male : female;
        CharacterImage.Style.normal.background = gender;
    }
}
