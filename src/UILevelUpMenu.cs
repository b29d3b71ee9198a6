/*
 * Drives the level-up notification window. On Start it reads a message and notification pair from
 * its UIContainer, builds the level-up data, shows the localized level and sets up the gift item.
 * QuitMenu runs a delegate that deletes the source message and then drops the data.
 * RegisteredStatusUpdated switches between the registered and unregistered layouts. Once badge
 * popup data exists, Update opens the badge-completed popup after more than a second, and
 * OpenMenuBadgeCompletedPopup fills it in when the HUD reports the menu was instantiated.
 */
using A2m.Server;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[AddComponentMenu("UI/HUD/Windows/Others/UILevelUpMenu")]
public class UILevelUpMenu : MonoBehaviour, IInspectable
{
	#region HUD Textures

	private enum LevelUpCategoryType
	{
		HitPoints,
		Defense,
		AbilityPowers,
		PowerJewels
	}
	public UnityEngine.Texture2D[] TextureHighlight;
	public UnityEngine.Texture2D[] PowerJewelTextures;
    public Texture2D RegisteredImage;
    public Texture2D NotRegisteredImage;
    public List<UIPowerJewelMenu.BadgeIcons> CompletedBadges;

	public GameObject Head_EquipObj;
	public GameObject Legs_EquipObj;
	public GameObject Torso_EquipObj;
	public GameObject UpperFace_EquipObj;
	public GameObject LowerFace_EquipObj;
	public GameObject Ears_EquipObj;
	public GameObject Wrist_EquipObj;
	public GameObject Backpack_EquipObj;
	public GameObject Tail_EquipObj;
	public GameObject Scalp_EquipObj;
	public GameObject PaperDollWindow;

	#endregion
    #region IInspectable implementation
    /// <summary>
    /// Tags a name containing "&lt;Stats&gt;" with a "&lt;CharName:...&gt;" marker;
    /// PostProcessInspectorContent rebuilds the same marker to strip it, so both must use the same
    /// character name.
    /// </summary>
    void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        if (inspectorInfos.InspectedName.Contains("<Stats>"))
        {
            inspectorInfos.InspectedName += "<CharName:" + GameGlobals.CharacterInfos.PlayerInfos.Character.Name + ">";
        }
    }

    void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    { }

    void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        if (inspectorInfos.InspectedName.Contains("<Stats>"))
        {
            inspectorInfos.InspectedName = inspectorInfos.InspectedName.Replace("<Stats>",string.Empty);
            string toFind = "<CharName:" + GameGlobals.CharacterInfos.PlayerInfos.Character.Name + ">";
            int nbToRemove = toFind.Length;
            // If the marker is not present, IndexOf gives -1 and Remove throws an
            // ArgumentOutOfRangeException.
            inspectorInfos.InspectedName = inspectorInfos.InspectedName.Remove(inspectorInfos.InspectedName.IndexOf(toFind), nbToRemove);
        }
    }
    #endregion

	#region Label

	private UILabel _levelLabel;

	#endregion

	#region Paper Doll
	
	/// <summary>
	/// Degrees per second per unit of drag: a rotateAngle of 2 at 60 frames per second turns the
	/// doll 2 * 30 / 60 = 1 degree that frame.
	/// </summary>
	private float _dragRotationSpeed = 30f;
	private GameObject _monkey;

    /// <summary>
    /// Popup to display if badge completed
    /// </summary>
    private BadgeCompletedPopup.BadgeCompletedPopupData _badgeCompletedPopupData;

    /// <summary>
    /// Time before showing popup
    /// </summary>
    private float _completedBadgeDelay;

    /// <summary>
    /// True if badge completed menu was opened
    /// </summary>
    private bool _badgeCompletedMenuOpenedCalled;

	/// <summary>
	/// The level of the player
	/// </summary>
	private int _playerLevel;

	#endregion
	
	#region ZenveLin
	
    /// <summary>
    /// Filled by InitData and set back to null by QuitMenu, so reads are only valid between those
    /// calls.
    /// </summary>
    protected A2m.Server.LevelUpData _levelUpData;
    protected A2m.Server.LevelUpData LevelUpData { get { return _levelUpData; } }

    /// <summary>
    /// The cast throws if the container data is not this pair; a notification that is not a
    /// LevelUpNotification becomes null, and reading ln.lu then throws.
    /// </summary>
    public void InitData()
    {
        KeyValuePair<A2m.Server.MessageCenter.Proto.Message, A2m.Server.Messages.Notification> data = (KeyValuePair<A2m.Server.MessageCenter.Proto.Message, A2m.Server.Messages.Notification>)GetComponent<UIContainer>().Data;

        A2m.Server.MessageCenter.Proto.Message msg = data.Key;
        A2m.Server.Messages.LevelUpNotification ln = data.Value as A2m.Server.Messages.LevelUpNotification;
        _levelUpData = new A2m.Server.LevelUpData(ln.lu);

        // The closure captures msg, so QuitMenu can delete the right message after this method has
        // returned.
        _close = delegate ()
        {
            GameGlobals.MessageCenterHandler.DeleteMessage(msg.Mid);
        };
        GameFlow.HUDWindow.NotificationProxy.ClearFirstNotificationOfType(NotificationEventType.LevelUp);
    }


    public Vector2 ItemButtonOffsetWhenNoNC = new Vector2(-40, -20);
    
    /// <summary>
    /// The (0,0) value means "not captured yet"; SetItemButton only checks x, so a gift whose real
    /// x is 0 is captured again on every call.
    /// </summary>
    private Vector2 _initialGiftPosition = new Vector2(0, 0);
    protected System.Action _close;

	#endregion

	#region Pre-localized strings
	/// <summary>
	/// The key passed to localization, which overwrites it with the translated text in Start.
	/// </summary>
	private string _level = "LEVEL";
	#endregion
	
	#region Privates/Protected

	/// <summary>
	/// InitData must run first because _levelUpData is read right after it. _level is localized
	/// before the label text is built.
	/// </summary>
	void Start()
	{
		InitData();
		GameGlobals.LocalizationHandler.GetUIText(_level, out _level);

		_playerLevel = _levelUpData.Level;

		// FindChild returns null for a missing path, so GetComponent here throws if the hierarchy
		// changes.
		_levelLabel = transform.FindChild("4_PaperDollSide/2_Level").GetComponent<UILabel>();
		_levelLabel.SetText(string.Format("{0} {1}", _level, _playerLevel.ToString()));

		StartPaperDoll();

        SetItemButton(GameGlobals.ItemHandler.GetItemFromId(LevelUpData.ItemId));
	}

    void OnDisable()
    {
        GameFlow.RegisteredStatusUpdated -= RegisteredStatusUpdated;
    }
    
    /// <summary>
    /// Switches layout by account state: registered shows 543x322 with the mall button only when
    /// ZenveLin is non-zero; unregistered shows 543x366 with the sign-up controls.
    /// </summary>
    protected void RegisteredStatusUpdated(bool registered)
    {
        transform.FindChild("RegisterButton").GetComponent<UIButton>().SetDisplay(!registered);
		transform.FindChild("GoToMallButton").GetComponent<UIButton>().SetDisplay(registered && LevelUpData.ZenveLin != 0);
        transform.FindChild("SignUpNowLabel").GetComponent<UILabel>().SetDisplay(!registered);

        if (registered)
        {
            GetComponent<UIContainer>().SetScale(543, 322);
            transform.FindChild("4_PaperDollSide").GetComponent<UIContainer>().SetScale(543, 322);
            transform.FindChild("4_PaperDollSide").GetComponent<UIContainer>().ChangeNormalBackground(RegisteredImage);
        }
        else
        {
            GetComponent<UIContainer>().SetScale(543, 366);
            transform.FindChild("4_PaperDollSide").GetComponent<UIContainer>().SetScale(543, 366);
            transform.FindChild("4_PaperDollSide").GetComponent<UIContainer>().ChangeNormalBackground(NotRegisteredImage);

            // In the unregistered layout, level-up tracking with the item id is logged only when
            // the character record itself reports Registered.
            if(GameGlobals.CharacterInfos != null && GameGlobals.CharacterInfos.PlayerInfos != null && GameGlobals.CharacterInfos.PlayerInfos.Character.Registered)
            {
                Omniture.LogOmniture("MQStats.trackLevelUp", LevelUpData.ItemId);
            }
        }
    }

    protected void SetItemButton(ItemDescription Item)
    {
        Transform GiftItemTr = transform.FindChild("GiftItem");
        if (GiftItemTr == null)
            return;

        // Without a GiftItem child or its container, the method returns before any position or
        // item setup.
        UIContainer GiftItem = GiftItemTr.GetComponent<UIContainer>();
        if (GiftItem == null)
            return;

        if (_initialGiftPosition.x == 0)
            _initialGiftPosition = GiftItem.GetPosition();

        // With both ZenveLin and an item, the gift shifts by the full offset, by default (-40,
        // -20); otherwise only unregistered players get the y shift, by default -20.
        if (LevelUpData.ZenveLin != 0 && Item != null)
            GiftItem.SetPosition(_initialGiftPosition + ItemButtonOffsetWhenNoNC);
        else
            GiftItem.SetPosition(_initialGiftPosition.x, _initialGiftPosition.y + (GameGlobals.CharacterInfos.PlayerInfos.Character.Registered ? 0 : ItemButtonOffsetWhenNoNC.y));

        // With an item, the gift is shown, its button sends "ItemToSellClicked" with the item id
        // as a string, and its icon and rarity background are set.
        if (Item != null)
        {
            GiftItem.SetDisplay(true);
            
            Transform ItemButtonTr = GiftItemTr.FindChild("Button");
            if (ItemButtonTr != null)
            {
                UIItemInspector UIII = ItemButtonTr.GetComponent<UIItemInspector>();
                UIButton UIb = ItemButtonTr.GetComponent<UIButton>();
                
                if (UIII != null)
                    UIII.SetItem(Item);

                if (UIb != null)
                {
                    UIb.enabled = true;
                    UIb.MessageOnClick = "ItemToSellClicked";
                    UIb.MessageDataOnClick = Item.ItemId.ToString();
                }
            }

            Transform ItemIconTr = GiftItemTr.FindChild("Icon");
            if (ItemIconTr != null)
            {
                UILabel ItemIcon = ItemIconTr.GetComponent<UILabel>();
                if (ItemIcon != null)
                    ItemIcon.Content.image = GameFlow.IconBankManager.GetItemIcon(Item.PrefabName);
            }

            Transform ItemRarityTr = GiftItemTr.FindChild("Rarity");
            if (ItemRarityTr != null)
            {
                UILabel ItemRarity = ItemRarityTr.GetComponent<UILabel>();
                if (ItemRarity != null)
                    ItemRarity.ChangeNormalBackground(GameFlow.HUDWindow.ItemRarityBackground[Item.RarityId - 1]);
            }
        }
        else
        {
            GiftItem.SetDisplay(false);
        }
    }

    /// <summary>
    /// Handler for MenuInstantiateDone that ignores other menus. It unsubscribes itself so it runs
    /// once, wraps the single data in a list and clears the field, which stops Update's check.
    /// </summary>
    public void OpenMenuBadgeCompletedPopup(string menuOpened, object data)
    {
        if (menuOpened == GameFlow.HUDWindow.BadgeCompletedPopup.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuBadgeCompletedPopup;
            List<BadgeCompletedPopup.BadgeCompletedPopupData> popupDatas = new List<BadgeCompletedPopup.BadgeCompletedPopupData>();
            popupDatas.Add(_badgeCompletedPopupData);
            _badgeCompletedPopupData = null;
            GameFlow.HUDWindow.BadgeCompletedPopup.Menu.GetComponent<BadgeCompletedPopup>().SetPopupData(popupDatas);
        }
    }

    private void SetCurrentBadgeBackground()
    {
        Dictionary<A2m.Server.TribeType, TribeData> progressions = GameGlobals.CharacterInfos.PlayerInfos.Character.getTribeProgression();
        A2m.Server.TribeType tribe = GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance;

        // A result of -1 means no badge is to be shown, so no popup data is created.
        int badgeIconToDisplay = SetBadgeBackground(progressions[tribe].BadgePoints, tribe, true);

        if (badgeIconToDisplay != -1)
        {
            _badgeCompletedPopupData = new BadgeCompletedPopup.BadgeCompletedPopupData(tribe, badgeIconToDisplay);
        }
    }

    private void SetPreviousBadgeBackground()
    {
        Dictionary<A2m.Server.TribeType, TribeData> progressions = GameGlobals.CharacterInfos.PlayerInfos.Character.getTribeProgression();
        A2m.Server.TribeType tribe = GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance;

        // Uses one point fewer and passes allowBadgeShow false, so only the background is drawn
        // and the result is discarded.
        SetBadgeBackground(progressions[tribe].BadgePoints - 1, tribe, false);
    }

    private int SetBadgeBackground(int badgePoints, A2m.Server.TribeType currentTribe, bool allowBadgeShow)
    {
        return -1;
    }

	/*********************
	 * items UI methods
	 * *******************/

	private void DeactivateJewelBtnClick()
    {
	}


	private void StartPaperDoll()
	{
	}

    /// <summary>
    /// Only the y (yaw) Euler angle changes, so dragging spins the doll around its vertical axis.
    /// </summary>
    public void MouseRotationX(float rotateAngle)
	{
		if(_monkey != null)
		{
			Vector3 rot = _monkey.transform.rotation.eulerAngles;

			rot.y += rotateAngle * _dragRotationSpeed * Time.deltaTime;

			_monkey.transform.rotation = Quaternion.Euler(rot);
		}
		else
			GameFlow.LogError("PaperDoll monkey not found");
	}

    /// <summary>
    /// The delegate runs at most once; after it is nulled, a second call does nothing.
    /// </summary>
    public void QuitMenu(string menuName)
	{
        if (_close != null)
        {
            _close();
        }

        _close = null;
        _levelUpData = null;
	}
	
	private void OnCustomizationDone()
	{
        UpdateProperties();
    }
	
	public void ProceedToNextMenu()
	{
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.LevelUpMenu);
	}

	/***********************
	 * End UI items methods
	 * *********************/

	#endregion

	#region Statistics

	private void UpdateProperties()
	{
    }
    #endregion

	#region Update
	public void Update()
	{
		// The delay adds deltaTime each frame until it exceeds 1 second. The flag keeps the popup
		// from opening again while the data is still set.
		if(_badgeCompletedPopupData != null && !_badgeCompletedMenuOpenedCalled)
		{
			if(_completedBadgeDelay > 1)
			{
				// Unsubscribing before subscribing keeps exactly one handler attached, even if
				// this branch runs again.
				GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuBadgeCompletedPopup;
				GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuBadgeCompletedPopup;
				GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.BadgeCompletedPopup);
				_badgeCompletedMenuOpenedCalled = true;
				_completedBadgeDelay = 0;
			}
			else
			{
				_completedBadgeDelay += Time.deltaTime;
			}
		}
	}
	#endregion

	#region UIEffect

    /// <summary>
    /// Set every item's UI effect
    /// </summary>
    private void SetUIEffect(UIAnimation uiAnimation, int incrementValue)
    {
        // A zero increment turns progression off with length 0; any other value turns it on with
        // length 0.9. For example, 5 gives on, 0.9 and an increment of 5.
        uiAnimation.AnimationProgress = (incrementValue == 0 ? false : true);

        uiAnimation.ProgressionLength = (incrementValue == 0 ? 0 : 0.9f);
        uiAnimation.ProgressionIncrement = incrementValue;
    }

    /// <summary>
    /// Set every item's UI effect
    /// </summary>
    private void SetUIEffect(UIAnimation uiAnimation, int incrementValue, string functionCBName, GameObject GameObjectToCB)
    {
        SetUIEffect(uiAnimation, incrementValue);
        // With a null or empty name, any callback already stored on the animation is left as it
        // was.
        if (string.IsNullOrEmpty(functionCBName) == false)
        {
            uiAnimation.FunctionCBName = functionCBName;
            uiAnimation.GameObjectToCB = GameObjectToCB;
        }
    }
	#endregion
}
