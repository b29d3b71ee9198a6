/*
 * Serializable settings for one menu: a name, interaction menu names and behaviour flags, plus
 * runtime-only references to the menu object and its container.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UIMenu
{
    public string MenuName = string.Empty;

    public bool InteractionMenuAll;

    /// <summary>
    /// Starts as an empty list, so a serialized menu never holds null here.
    /// </summary>
    public List<string> InteractionMenu = new List<string>();

    public bool BlockInput = true;

    public bool CloseOnDoubleOpen;

    public bool FadeBottomHud;

    public bool LoadingTimer = true;

    public bool LockMenuBar;

    public bool IsNotAMenu;

    public bool Modal;

    /// <summary>
    /// NonSerialized, so Unity does not save this in serialized data and it holds only what is
    /// assigned at run time.
    /// </summary>
    [NonSerialized]
    public string OriginalMenuName = string.Empty;

    /// <summary>
    /// Also runtime-only, like OriginalMenuName.
    /// </summary>
    [NonSerialized]
    public UIContainer MenuContainer;

    private bool _locked;

    private GameObject _menu;

    /// <summary>
    /// Plain wrapper over _menu with no extra logic.
    /// </summary>
    public GameObject Menu
    {
        get
        {
            return _menu;
        }

        set
        {
            _menu = value;
        }
    }

    public bool Locked
    {
        get
        {
            return _locked;
        }

        set
        {
            _locked = value;
        }
    }
}
