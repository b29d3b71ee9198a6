/*
 * Limits the field to whole numbers from 0 to 9999, restoring the previous text when a change
 * fails to parse or falls outside that range; empty text is left alone.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Mail/UIBananaTextField")]
public class UIBananaTextField : UITextField
{
    protected override void OnTextChange(string oldText)
    {
        int nbBananas = 0;
        if(string.IsNullOrEmpty(Text))
        {
            return;
        }
        if(!int.TryParse(Text, out nbBananas))
        {
            Text = oldText;
        }
        else
        {
            if(nbBananas >= 10000 || nbBananas < 0)
            {
                Text = oldText;
            }
        }
    }
}
