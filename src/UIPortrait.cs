/*
 * Shows a character portrait in one of several prebuilt sizes. SetCharacter pushes the character
 * to every size so switching is instant. SetSize shows only the entry whose label matches, and if
 * none does it falls back to DefaultSize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

public class UIPortrait : UIContainer
{
    public List<UIPortraitSize> Sizes;

    public SizeLabel DefaultSize = SizeLabel.Medium;

    public override void Start()
    {
        base.Start();
        SetSize(DefaultSize);
    }

    /// <summary>
    /// An exception from any size, such as an unknown tribe, is logged and stops the remaining
    /// sizes from updating, but the children are still refreshed.
    /// </summary>
    public void SetCharacter(CharacterLightData character)
    {
        try
        {
            foreach (UIPortraitSize portraitSize in Sizes)
            {
                portraitSize.SetCharacter(character);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        
        UpdateChilds();
    }

    public void SetSize(SizeLabel size)
    {
        bool foundSize = false;

        foreach (UIPortraitSize portraitSize in Sizes)
        {
            if (portraitSize.Size == size)
                foundSize = true;

            portraitSize.SetDisplay(portraitSize.Size == size);
        }

        UpdateChilds();

        // The fallback recurses at most once: when DefaultSize itself is missing, the call for it
        // only logs.
        if (!foundSize)
        {
            Debug.LogError("UIPortrait: Size '" + size + "' not found. Possible number of sizes " + Sizes.Count );
            if (size == DefaultSize)
                Debug.LogWarning("UIPortrait: Default size doesn't exist either. How sad.");
            else
            {
                Debug.LogWarning("UIPortrait: Reverting to default size because of invalid size");
                SetSize(DefaultSize);
            }
        }
    }
}
