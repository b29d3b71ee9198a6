/*
 * One row of a social list. It sets the row's name and level text and their colour, highlights its
 * button when a given name matches the button's click data, and shows a status icon. The integer
 * overload turns interaction-status flags into an icon type. The enum overload loads that icon and
 * moves the name label to make room for it.
 */
using A2m.Server;
using A2m;
using UnityEngine;

public class UISocialMonkeyItem : MonoBehaviour
{
    public UIButton MonkeyItemButton;
    public UILabel MonkeyItemName;
    public UILabel MonkeyItemLevel;
    public UILabel MonkeyStatusIcon;

    /// <summary>
    /// The button is selected only when the name equals its click message data; any other name
    /// deselects it.
    /// </summary>
    private void MonkeySelectedItem(string monkeyName)
    {
        MonkeyItemButton.ButtonSelection(MonkeyItemButton.MessageDataOnClick == monkeyName);
    }

    public void SetName(string name)
    {
        MonkeyItemName.SetText(name);
    }

    public void SetLevel(string level)
    {
        MonkeyItemLevel.SetText(level);
    }

    public void SetInfoColor(Color color)
    {
        MonkeyItemName.Style.normal.textColor = color;

        MonkeyItemLevel.Style.normal.textColor = color;
    }

    public void SetStatusIcon(int interactionStatus) 
    {
        // DND is checked before LFG, so a status with both flags shows DoNotDisturb. This overload
        // never picks GroupLeader.
        if (CharacterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.DND, interactionStatus))
        {
            SetStatusIcon(StatusIconType.DoNotDisturb);
        }
        else if (CharacterLightData.IsInteractionActive(CharacterLightData.InteractionStatus.LFG, interactionStatus))
        {
            SetStatusIcon(StatusIconType.LookingForGroup);
        }
        else
        {
            SetStatusIcon(StatusIconType.None);
        }
    }
 
    public void SetStatusIcon(StatusIconType statusIconType)
    {
        Texture2D statusIconTexture = FetchStatusIconTexture(statusIconType);

        // With no texture, the icon is hidden and the name label takes its space.
        MonkeyStatusIcon.SetDisplay(statusIconTexture != null);
    
        if (statusIconTexture != null)
        {
            MonkeyStatusIcon.RenderWindow.WindowParams.x = 2;
            MonkeyStatusIcon.RenderWindow.WindowParams.y = 7;
            MonkeyStatusIcon.RenderWindow.WindowParams.width = 16;
            MonkeyStatusIcon.RenderWindow.WindowParams.height = 16;

            // The icon spans x 2 to 18. The name then starts at 24 with width 116, so its right
            // edge stays at 140, the same as 10 + 130 in the no-icon branch.
            MonkeyItemName.RenderWindow.WindowParams.x = 24;
            MonkeyItemName.RenderWindow.WindowParams.width = 116;
        }
        else
        {
            MonkeyItemName.RenderWindow.WindowParams.x = 10;
            MonkeyItemName.RenderWindow.WindowParams.width = 130;
        }

        MonkeyStatusIcon.Style.normal.background = statusIconTexture;
    }

    private Texture2D FetchStatusIconTexture(StatusIconType statusIconType)
    {
        switch (statusIconType)
        {
            case StatusIconType.LookingForGroup:
                return GameFlow.IconBankManager.GetItemIcon("STATUS_LookingForGroup");
            case StatusIconType.GroupLeader:
                return GameFlow.IconBankManager.GetItemIcon("STATUS_Leader");
            case StatusIconType.DoNotDisturb:
                return GameFlow.IconBankManager.GetItemIcon("STATUS_DoNotDisturb");
            case StatusIconType.None:
            // None and any unlisted enum value return null, which hides the icon.
            default:
                return null;
        }
    }
}
