/*
 * Keeps at most one pending confirmation request and drives the HUD confirmation menu through its
 * open and close steps. OpenConfirmationWindow stores the request and asks the HUD to open the
 * menu. ConfirmationWindowOpened then fills that menu with the stored title, icons, target and
 * data, and shows or hides the Yes and No buttons. A request made while another is pending is
 * refused at once: the target gets an "OnConfirmation" message carrying a declined answer.
 * CloseConfirmationWindow and ConfirmationWindowClosed clear the request; a close that arrives
 * before the menu object exists sets a flag, so the next opened call quits the menu instead of
 * filling it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using A2m.Server;
using ConfirmationDefines;


/// <summary>
/// Snapshot of one request, held from OpenConfirmationWindow until ConfirmationWindowOpened reads
/// it to populate the menu.
/// </summary>
public class ConfirmationData
{
    public ConfirmationDefines.ConfirmationTypes Type;
    public GameObject Target;
    public string Title;
    public object Data;
    public List<Texture> Icons;
    public int Id;
}

public class ConfirmationManager : MonoBehaviour
{
    private int _confirmationId = 0;
    /// <summary>
    /// The pending request. Null means no confirmation is in progress, which is what lets a new
    /// OpenConfirmationWindow call proceed.
    /// </summary>
    private ConfirmationData _confirmationRequest = null;
    /// <summary>
    /// Set when a matching close arrives while the menu object is still null;
    /// ConfirmationWindowOpened then quits the menu and resets state instead of populating it.
    /// </summary>
    private bool _quitAsOpened = false;
    /// <summary>
    /// Button to hide on the next population only; it is reset to Nothing after use, on close and
    /// on quit-as-opened.
    /// </summary>
    private ConfirmationDefines.ConfirmationButton _removeButton = ConfirmationDefines.ConfirmationButton.Nothing;

    public void OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes type, GameObject target, string title, IEnumerable<Texture> icons = null, object data = null)
    {
        if (_confirmationRequest == null)
        {
            _confirmationRequest = new ConfirmationData();
            _confirmationRequest.Type = type;
            _confirmationRequest.Title = title;
            _confirmationRequest.Target = target;
            _confirmationRequest.Data = data;
            // Enumerates the icons into a list of its own at request time; a null argument stays
            // null.
            _confirmationRequest.Icons = icons == null ? null : new List<Texture>(icons);
            _confirmationRequest.Id = _confirmationId;

            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.ConfirmationMsg);
        }
        else
        {
            // Only one request at a time: the second caller is answered immediately as declined
            // with Quantity 1, and nothing is sent when target is null.
            ConfirmationAnswer answer = new ConfirmationAnswer();
            answer.IsAccepted = false;
            answer.ConfirmationType = type;
            answer.Quantity = 1;
            if (target != null)
                target.SendMessage("OnConfirmation", answer);
        }
    }

    public void OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes type, GameObject target, string title, IEnumerable<Texture> icons
        , ConfirmationDefines.ConfirmationButton removeButton, object data = null)
    {
        // Stored before delegating, so ConfirmationWindowOpened can apply it when it fills the
        // menu.
        _removeButton = removeButton;
        OpenConfirmationWindow(type, target, title, icons, data);
    }

    public void ConfirmationWindowOpened()
    {
        // A close came in before the menu existed, so quit it now and clear every piece of request
        // state.
        if (_quitAsOpened)
        {
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ConfirmationMsg);
            _quitAsOpened = false;
            _confirmationRequest = null;
            _removeButton = ConfirmationButton.Nothing;
        }
        else
        {
            UIText titleText = GameFlow.HUDWindow.ConfirmationMsg.Menu.transform.FindChild("Title").GetComponent<UIText>();
            titleText.IconTextures = _confirmationRequest.Icons;

            GameFlow.HUDWindow.ConfirmationMsg.Menu.GetComponent<UIConfirmation>().SetStats(_confirmationRequest.Target, _confirmationRequest.Type, _confirmationRequest.Title, _confirmationRequest.Data);

            // Only one button can be hidden. The default Nothing shows both buttons, which
            // restores any button hidden by an earlier request.
            if (_removeButton == ConfirmationButton.No)
            {
                GameFlow.HUDWindow.ConfirmationMsg.Menu.transform.FindChild("No").GetComponent<UIButton>().SetDisplay(false);
            }
            else if (_removeButton == ConfirmationButton.Yes)
            {
                GameFlow.HUDWindow.ConfirmationMsg.Menu.transform.FindChild("Yes").GetComponent<UIButton>().SetDisplay(false);
            }
            else
            {
                GameFlow.HUDWindow.ConfirmationMsg.Menu.transform.FindChild("No").GetComponent<UIButton>().SetDisplay(true);
                GameFlow.HUDWindow.ConfirmationMsg.Menu.transform.FindChild("Yes").GetComponent<UIButton>().SetDisplay(true);
            }
            // Consumed here, so the next request shows both buttons unless it asks otherwise.
            _removeButton = ConfirmationButton.Nothing;
        }
    }

    public void ConfirmationWindowClosed()
    {
        _quitAsOpened = false;
        _confirmationRequest = null;
        _removeButton = ConfirmationButton.Nothing;
    }

    /// <summary>
    /// With a pending request, only a matching type closes it. Without one, any type quits the menu
    /// if its object exists.
    /// </summary>
    public void CloseConfirmationWindow(ConfirmationDefines.ConfirmationTypes type)
    {
        if (_confirmationRequest == null)
        {
            if (GameFlow.HUDWindow.ConfirmationMsg.Menu != null)
            {
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ConfirmationMsg);
                _removeButton = ConfirmationButton.Nothing;
            }
        }
        else
        {
            if (type == _confirmationRequest.Type)
            {
                _confirmationRequest = null;
                _removeButton = ConfirmationButton.Nothing;
                // The request is already cleared here. If the menu is not instantiated yet,
                // quitting is deferred through _quitAsOpened.
                if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null)
                    _quitAsOpened = true;
                else
                    GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ConfirmationMsg);
            }
        }
    }
}
