/*
 * Drives a hover inspector panel laid out in a fixed 800x600 UI space. Each frame Update compares
 * the globally requested inspected object with the one shown. On a change, HandleInspectedItem
 * clears the panel and gathers name, icon, description and sale data from a UIItemInspector,
 * UIInspector or ObjectUniqueId component on the object, tried in that order. SetInfos lets an
 * IInspectable component and the shared text processor rewrite that data, then PrepareToRender
 * fills the labels, SetDimension stretches the frame pieces around the text and SetPosition places
 * the panel beside the mouse or the object. The panel appears only after the 0.3 second timer set
 * in SetUIPosition runs out, and only if the requested object is still the same; all layout grows
 * from the sizes captured in Start, which ResetInspector restores before each inspection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIScreenObjectInfos : MonoBehaviour
{
    /// <summary>
    /// Update calls GameGlobals.ResetInspector once the frame counter reaches this value without
    /// being set back through FrameSinceLastInspectUpdated; the counter keeps growing, so after
    /// that the call repeats every frame.
    /// </summary>
    private const int UPDATE_INSPECT_EACH_NB_FRAMES = 3;

    /// <summary>
    /// Frame textures indexed in ChangeInspectorFrameType: the three title lists by tribe value
    /// (plus 10 for Premium), MiddleTextTexture by frame type value, and BottomTextTexture by 0 to
    /// 3, so each list needs entries for those indexes.
    /// </summary>
    public List<Texture2D> TopTitleTexture = new List<Texture2D>();
    public List<Texture2D> MiddleTitleTexture = new List<Texture2D>();
    public List<Texture2D> BottomTitleTexture = new List<Texture2D>();
    public List<Texture2D> MiddleTextTexture = new List<Texture2D>();
    public List<Texture2D> BottomTextTexture = new List<Texture2D>();
    
    private UIContainer _inspector;
    /// <summary>
    /// One info record reused for every inspection: ResetInspector clears it, HandleInspectedItem
    /// refills it, and it is passed by ref to the inspectable hooks and the text processor.
    /// </summary>
    private InspectorDefines.InspectedObjectInfos _inspectedItem = new InspectorDefines.InspectedObjectInfos();
    private float _bottomTitleInitialY;
    private float _titleIconInitialY;
    private float _titleIconInitialHeight;
    private float _midInitialY;
    private float _inspectorBottomInitialY;
    private float _midTitleInitialHeight;
    private float _midInspectorInitialHeight;
    /// <summary>
    /// Sum of the top title, bottom title and bottom inspector heights taken in Start; SetDimension
    /// adds the two stretched middle pieces to it to get the panel height.
    /// </summary>
    private float _staticInspectorHeight;
    private float _tribeIconInitialY;
    /// <summary>
    /// Gap from the top title's y to the title text in SetDimension, also subtracted from the title
    /// text height there.
    /// </summary>
    private float _offsetFromTopTitle = 30.0f;
    
    private UILabel _topTitle;
    private UILabel _midTitle;
    private UILabel _bottomTitle;
    private UILabel _midInspector;
    private UILabel _bottomInspector;
    private UILabel _titleText;
    private UILabel _titleIcon;
    private UILabel _titleTribeIcon;
    private UIText _infos;
    
    private float _defaultTitleTextXPos;
    private float _defaultTitleTextWidth;
    private UIContainer _bottomLimitedEditionAndSalesContainer;
    private UILabel _bottomInspectorLimitedEdition;
    private UILabel _bottomInspectorLimitedEditionDate;
    private UILabel _bottomInspectorSaleItemSlashGraphic;
    private UILabel _bottomInspectorSaleOriginalPrice;
    private UILabel _bottomInspectorSaleEndDate;
    private UILabel _bottomInspectorSalePrice;
    private UILabel _simpleToolTip;

    /// <summary>
    /// Time at which Update shows the panel; float.MaxValue means no show is pending.
    /// </summary>
    private float _timerShowGUI = float.MaxValue;
    /// <summary>
    /// Starts at the threshold, so the very first Update already calls GameGlobals.ResetInspector.
    /// </summary>
    private int _frameSinceLastInspectUpdated = UPDATE_INSPECT_EACH_NB_FRAMES;
    
    /// <summary>
    /// Bottom inspector size taken in Start; ResetSaleAndLimitedEditionInspects restores it after
    /// SaleItem or LimitedEditionItem enlarged it.
    /// </summary>
    private Vector2 _bottomInspectorRegularSize = Vector2.zero; 
    /// <summary>
    /// Width and height given to the bottom inspector in LimitedEditionItem; SetDimension also adds
    /// the height to the whole panel.
    /// </summary>
    private static Vector2 LIMITED_EDITION_BOTTOM_INSPECTOR_SIZE= new Vector2(259.0f, 136.0f);
    /// <summary>
    /// Same use for the sale layout in SaleItem and SetDimension; it is 26 units taller than the
    /// limited-edition size.
    /// </summary>
    private static Vector2 SALES_BOTTOM_INSPECTOR_SIZE = new Vector2(259.0f, 162.0f);
    
    public InspectorDefines.InspectedObjectInfos InspectedItem
    {
        get { return _inspectedItem; }
    }

    public int FrameSinceLastInspectUpdated
    {
        // Write-only; setting it back below UPDATE_INSPECT_EACH_NB_FRAMES holds off the
        // GameGlobals.ResetInspector call in Update until the counter reaches the threshold again.
        set { _frameSinceLastInspectUpdated = value; }
    }

    public void Awake()
    {
        gameObject.transform.parent = RoomManager.GetPermanentUIFolder().transform;        
    }

    // Use this for initialization
    public void Start()
    {
        // Subscribed here and removed in OnApplicationQuit; OnTextFromGoId drops replies that do
        // not match the current inspection.
        GameGlobals.DescriptionHandlerInfo.OnTextFromGoId += OnTextFromGoId;
        
        // Child objects are found by these fixed names, so the hierarchy must keep them. The
        // initial y and height values read here are the baseline that ResetInspector restores and
        // SetDimension grows from.
        _inspector = GetComponent<UIContainer>();        
        _topTitle = transform.FindChild("1_TopTitle").GetComponent<UILabel>();
        _staticInspectorHeight = _topTitle.RenderWindow.WindowParams.height;
        _midTitle = transform.FindChild("2_MiddleTitle").GetComponent<UILabel>();
        _midTitleInitialHeight = _midTitle.RenderWindow.WindowParams.height;

        _bottomTitle = transform.FindChild("3_BottomTitle").GetComponent<UILabel>();
        _bottomTitleInitialY = _bottomTitle.RenderWindow.WindowParams.y;
        _staticInspectorHeight += _bottomTitle.RenderWindow.WindowParams.height;
        _midInspector = transform.FindChild("4_MiddleInspectorText").GetComponent<UILabel>();
        _midInitialY = _midInspector.RenderWindow.WindowParams.y;
        _midInspectorInitialHeight = _midInspector.RenderWindow.WindowParams.height;
        _bottomInspector = transform.FindChild("5_BottomInspectorText").GetComponent<UILabel>();
        _inspectorBottomInitialY = _bottomInspector.RenderWindow.WindowParams.y;
        _staticInspectorHeight += _bottomInspector.RenderWindow.WindowParams.height;
        _infos = transform.FindChild("6_InspectorText").GetComponent<UIText>();
        _titleText = transform.FindChild("7_TitleText").GetComponent<UILabel>();
        _titleIcon = transform.FindChild("8_TitleIcon").GetComponent<UILabel>();
        _titleIconInitialY = _titleIcon.RenderWindow.WindowParams.y;
        _titleIconInitialHeight = _titleIcon.RenderWindow.WindowParams.height;
        _titleTribeIcon = transform.FindChild("9_TitleTribeIcon").GetComponent<UILabel>();
        _tribeIconInitialY = _titleTribeIcon.RenderWindow.WindowParams.y;
        
        // BSS items
        _bottomLimitedEditionAndSalesContainer = transform.FindChild("10_BottomLimitedAndSales").GetComponent<UIContainer>();
        _bottomInspectorLimitedEdition = transform.FindChild("10_BottomLimitedAndSales/10_LimitedEdition").GetComponent<UILabel>();
        _bottomInspectorLimitedEditionDate = transform.FindChild("10_BottomLimitedAndSales/10_LimitedEditionDate").GetComponent<UILabel>();
        _bottomInspectorSaleItemSlashGraphic = transform.FindChild("10_BottomLimitedAndSales/10_SaleItemSlashGraphic").GetComponent<UILabel>();
        _bottomInspectorSaleOriginalPrice = transform.FindChild("10_BottomLimitedAndSales/10_OriginalPrice").GetComponent<UILabel>();
        _bottomInspectorSaleEndDate = transform.FindChild("10_BottomLimitedAndSales/10_SaleEndDate").GetComponent<UILabel>();
        _bottomInspectorSalePrice = transform.FindChild("10_BottomLimitedAndSales/10_SalePrice").GetComponent<UILabel>();
        _simpleToolTip = transform.FindChild("11_SimpleToolTip").GetComponent<UILabel>();
                
        _infos.TextFonts = GameFlow.TextProcessor.Fonts;

        // Default title placement, used as is when no icon is shown; PrepareToRender offsets from
        // these values when there is one.
        _defaultTitleTextXPos = _titleText.GetPosition().x;
        _defaultTitleTextWidth = _titleText.GetScale().x;
        
        _bottomInspectorRegularSize = _bottomInspector.GetScale();
    }

    // Update is called once per frame
    public void Update()
    {
        ++_frameSinceLastInspectUpdated;
        if (_frameSinceLastInspectUpdated >= UPDATE_INSPECT_EACH_NB_FRAMES)
        {
            GameGlobals.ResetInspector();
        }

        // Lets the current inspectable refresh the shown content before the target comparison
        // below.
        if (_inspectedItem.InspectedObject != null)
        {
            CheckForContentUpdate();
        }

        if (GameGlobals.InspectorData.InspectedObject != null)
        {
            // Only a different object restarts the inspection; the same object is left alone so a
            // pending show timer keeps running.
            if (GameGlobals.InspectorData.InspectedObject != _inspectedItem.InspectedObject)
            {
                HandleInspectedItem(GameGlobals.InspectorData.InspectedObject, GameGlobals.InspectorData.Positioning, GameGlobals.InspectorData.Technique);
            }
        }
        else
        {
            // No requested target: the panel is cleared and hidden, and this repeats every frame
            // while nothing is requested.
            ResetInspector();
        }

        // The target check keeps a delayed show from revealing a panel built for an object that is
        // no longer requested.
        if (Time.time >= _timerShowGUI && GameGlobals.InspectorData.InspectedObject == _inspectedItem.InspectedObject)
        {
            _timerShowGUI = float.MaxValue;
            _inspector.SetDisplay(true);
        }
    }

    // This function checks if the content of the displayed info needs to be updated
    private void CheckForContentUpdate()
    {
        if (_inspectedItem.InfoInterface != null)
        {
            // Hash of the record before and after UpdateInspectorContent; only a difference
            // triggers a new render, so an unchanged record costs no layout pass each frame.
            int contentHash = _inspectedItem.GetHashCode();
            _inspectedItem.InfoInterface.UpdateInspectorContent(ref _inspectedItem);

            if (_inspectedItem.GetHashCode() != contentHash)
            {
                PrepareToRender(_inspectedItem.InspectedName, (Texture2D)_inspectedItem.InspectedIcon, _inspectedItem.Description, _inspectedItem.InspectedNameColor);
            }
        }
    }

    /// <summary>
    /// Called when the requested target changes and from UpdateInspectedInformation. Starts from a
    /// cleared panel, records target, positioning and technique, then fills the record; rendering
    /// happens in SetInfos, either directly, after a delay, or when async text arrives.
    /// </summary>
    private void HandleInspectedItem(GameObject inspectedObject, InspectorDefines.PositioningStrategy positioning, InspectorDefines.TriggeredTechnique technique)
    {
        ResetInspector();
        _inspectedItem.InspectedObject = inspectedObject;
        _inspectedItem.Positioning = positioning;
        _inspectedItem.Technique = technique;
        // Normal unless the sale check below changes it; PrepareToRender and SetDimension branch
        // on this value.
        _inspectedItem.specialEditionType = InspectorDefines.InspectorSpecialEditionType.Normal;

        //UI ELEMENTS (WITH ITEMS)
        UIItemInspector theHarvester = _inspectedItem.InspectedObject.GetComponent<UIItemInspector>();
        //UI ELEMENTS (EVERYTHING ELSE)
        UIInspector itemInspector = _inspectedItem.InspectedObject.GetComponent<UIInspector>();
        //IN GAME OBJECTS
        var objectUniqueId = _inspectedItem.InspectedObject.GetComponent<ObjectUniqueId>();

        // Returns after the target was recorded, so Update sees the same object next frame and
        // does not retry; a blocked hotkey item leaves the panel hidden.
        if (GameFlow.HUDWindow.HotKeysBlocked && theHarvester != null && theHarvester.InspectedObjectType == InspectorDefines.InspectedObjectType.HotkeyItem)
        {
            return;
        }

        if (theHarvester != null && theHarvester.enabled)
        {
            if (theHarvester.GameItem != null)
            {
                _inspectedItem.Type = theHarvester.InspectedObjectType;
                _inspectedItem.InspectedIcon = theHarvester.ItemIcon;
                _inspectedItem.InspectedName = theHarvester.GameItem.ItemName;
                _inspectedItem.IsPremiumInspect = theHarvester.GameItem.Currency == A2m.Server.CurrencyType.Premium;
                _inspectedItem.HeaderFromTribe = theHarvester.GameItem.Tribe;
                  
                _inspectedItem.InformationObject = theHarvester.informationObject;
                _inspectedItem.Description = theHarvester.GameItem.DescriptionText;                

                _inspectedItem.ItemDescription = theHarvester.GameItem;
                System.DateTime discountEndDateTime = _inspectedItem.ItemDescription.DiscountedTo;
                System.DateTime nowTime = Clock.RoomTimeToDateTime(Clock.time);
                
                // The window counts as open while DiscountedTo is not earlier than the room clock
                // time. A DiscountPrice of -1 marks a limited-time item with no reduced price; any
                // other value marks a discount sale.
                if (theHarvester.ShowSaleAndDiscount && (discountEndDateTime.CompareTo(nowTime) >= 0)) // Combination of NS and Restriction BSS inspector
                {                               
                    if (theHarvester.GameItem.DiscountPrice.Equals(-1))     // Sale requirement
                    {
                        _inspectedItem.specialEditionType = InspectorDefines.InspectorSpecialEditionType.LimitedTime;
                    }
                    else
                    {
                        _inspectedItem.specialEditionType = InspectorDefines.InspectorSpecialEditionType.DiscountSale;  
                    }
                }
             
                // With the delay, SetInfos runs one second later from SetInfosAfterDelay, and the
                // 0.3 second show timer is added on top of that.
                if (theHarvester.AddDelayBeforeInspectDisplay)
                {
                    StopCoroutine("SetInfosAfterDelay");
                    StartCoroutine(SetInfosAfterDelay());
                }
                else
                {
                    SetInfos();
                }
            }
            else if (theHarvester.DefaultName != null)
            {
                _inspectedItem.Type = InspectorDefines.InspectedObjectType.UIElement;
                _inspectedItem.InspectedIcon = theHarvester.ItemIcon;
                _inspectedItem.InspectedName = theHarvester.DefaultName;
                _inspectedItem.InformationObject = theHarvester.informationObject;

                string loadedInspectableName = string.Empty;
                string loadedDescription = string.Empty;

                if (GameGlobals.LocalizationHandler.GetUIText(_inspectedItem.InspectedName, ref loadedInspectableName, ref loadedDescription))
                {
                    _inspectedItem.InspectedName = loadedInspectableName;
                    _inspectedItem.Description = loadedDescription;
                    SetInfos();
                }
            }
        }
        else if (itemInspector != null && itemInspector.enabled)
        {
            GameFlow.Log("UIElement " + itemInspector.InspectName);

            _inspectedItem.Type = InspectorDefines.InspectedObjectType.UIElement;
            _inspectedItem.InspectedIcon = itemInspector.InspectIcon;
            _inspectedItem.InspectedName = itemInspector.InspectName;
            _inspectedItem.InspectedNameColor = itemInspector.InspectNameColor;
            _inspectedItem.IsPremiumInspect = itemInspector.IsPremiumInspect;
            _inspectedItem.UseSimpleTooltip = itemInspector.UseSimpleTooltip;
            _inspectedItem.InformationObject = itemInspector.informationObject;

            // Icons are appended to the list ResetInspector just cleared; AddIconToDescription
            // hands out indexes into this same list.
            _infos.IconTextures.AddRange(itemInspector.InspectIcons);
            
            string loadedInspectableName = string.Empty;
            string loadedDescription = string.Empty;

            // An empty name still goes through SetInfos so the inspectable hooks and text
            // processor can supply content; if the name stays empty, SetInfos stops before
            // rendering.
            if (itemInspector.InspectName == string.Empty)
            {
                _inspectedItem.InspectedName = string.Empty;
                _inspectedItem.Description = string.Empty;
                SetInfos();
            }
            else if (GameGlobals.LocalizationHandler.GetUIText(itemInspector.InspectName, ref loadedInspectableName, ref loadedDescription))
            {            
                _inspectedItem.InspectedName = loadedInspectableName;
                _inspectedItem.Description = loadedDescription;
                SetInfos();
            }
            else if (itemInspector.InspectName != string.Empty)
            {
                _inspectedItem.InspectedName = itemInspector.InspectName;
                _inspectedItem.Description = string.Empty;
                SetInfos();
            }
        }
        else if (objectUniqueId != null)
        {
            _inspectedItem.Type = InspectorDefines.InspectedObjectType.InGameObject;
            GameObject linkedObj = GameFlow.GetSceneObject(objectUniqueId.ObjectId);
            // The linked object's name must contain an underscore, or Remove receives -1 and
            // throws. Example: name "Lamp_2" with id "abc" gives "Lamp" and the icon key
            // "Lamp__abc", falling back to plain "Lamp" when that key has no icon.
            var name = linkedObj.name.Remove(linkedObj.name.LastIndexOf("_"));
            var lookupKey = name+"__"+objectUniqueId.ObjectId;
            _inspectedItem.InspectedIcon = GameFlow.IconBankManager.GetItemIcon(lookupKey);
            if(_inspectedItem.InspectedIcon == null)
                _inspectedItem.InspectedIcon = GameFlow.IconBankManager.GetItemIcon(name);
            // The object id sits in InspectedName until OnTextFromGoId replaces it; that is how
            // the reply to this request is matched.
            _inspectedItem.InspectedName = objectUniqueId.ObjectId;
            GameGlobals.DescriptionHandlerInfo.RequestTextFromGameObjectId(objectUniqueId.ObjectId);
        }
    }

    // On text gameobject id loaded callback
    public void OnTextFromGoId(string goId, string name, string text, A2m.Server.ItemDescription itemDescription)
    {
        // Replies for other ids, or ones arriving after the target changed and InspectedName was
        // replaced, are ignored.
        if (goId == _inspectedItem.InspectedName)
        {
            _inspectedItem.InspectedName = name;
            _inspectedItem.Description = text;
            _inspectedItem.ItemDescription = itemDescription;
            SetInfos();
        }
    }

    // On mouse over
    private IEnumerator SetInfosAfterDelay()
    {
        float timeToWait = 1.0f;
        yield return new WaitForSeconds(timeToWait);
        SetInfos();
    }

    // Set the texts to display on the inspector
    private void SetInfos()
    {
        // Does nothing without a target.
        if (_inspectedItem.InspectedObject != null)
        {
            GameObject objectToInspect = _inspectedItem.InspectedObject;
            // When an InformationObject is set, the IInspectable component is looked up there
            // instead of on the hovered object.
            if (_inspectedItem.InformationObject != null)
            {
                objectToInspect = _inspectedItem.InformationObject;
            }
            
            // Order matters: the inspectable's pre-process hook, then the shared text processor,
            // then its post-process hook, each editing the same record by ref. The stored
            // InfoInterface is also what CheckForContentUpdate polls each frame.
            _inspectedItem.InfoInterface = GetInspectable(objectToInspect);
            if(_inspectedItem.InfoInterface != null)
            {
                _inspectedItem.InfoInterface.PreProcessInspectorContent(ref _inspectedItem);
            }
            GameFlow.TextProcessor.PreProcessText(ref _inspectedItem);

            if (_inspectedItem.InfoInterface != null)
            {
                _inspectedItem.InfoInterface.PostProcessInspectorContent(ref _inspectedItem);
            }

            // Nothing is rendered when the name is empty, name plus description is whitespace
            // only, or either holds the literal "None"; the show timer is then never set, so the
            // panel stays hidden.
            if (string.IsNullOrEmpty(_inspectedItem.InspectedName) || string.IsNullOrEmpty( _inspectedItem.InspectedName.Trim()+_inspectedItem.Description.Trim()) ||
                _inspectedItem.InspectedName == "None" || _inspectedItem.Description == "None" )
            {
                return;
            }
            
            Texture2D icon = null;
            if (_inspectedItem.InspectedIcon != null)
            {
                icon = (Texture2D)_inspectedItem.InspectedIcon;
            }                                              
            PrepareToRender(_inspectedItem.InspectedName, icon, _inspectedItem.Description, _inspectedItem.InspectedNameColor);
        }
    }

    /// <summary>
    /// Fills title, icon, description and the sale or limited-edition fields, sizes the icon, then
    /// hands off to SetUIPosition for layout, placement and the show timer.
    /// </summary>
    private void PrepareToRender(string titleText, Texture2D titleIcon, string description, Color nameColor)
    {
        // Without an icon the title is centered over its default width; with one it moves 45
        // right, loses 50 of width and is left-aligned beside the icon.
        if (titleIcon == null)
        {
            _titleText.SetPosition(_defaultTitleTextXPos, _titleText.GetPosition().y);
            _titleText.SetScale(_defaultTitleTextWidth, _titleText.GetScale().y);
            _titleText.Style.alignment = TextAnchor.MiddleCenter;
        }
        else
        {
            _titleText.SetPosition(_defaultTitleTextXPos + 45.0f, _titleText.GetPosition().y);
            _titleText.SetScale(_defaultTitleTextWidth - 50.0f, _titleText.GetScale().y);
            _titleText.Style.alignment = TextAnchor.MiddleLeft;
        }

        if (_inspectedItem.UseSimpleTooltip == true)
        {
            _simpleToolTip.SetText(titleText);
            _simpleToolTip.SetColor(nameColor);
        }
        
        _titleText.SetText(titleText);
        _titleText.SetColor(nameColor);

        _titleIcon.ChangeNormalBackground(titleIcon);

        // An empty description keeps the current text, which is empty after ResetInspector or the
        // previous text on a re-render from CheckForContentUpdate.
        if (!string.IsNullOrEmpty(description))
        {
            _infos.SetText(description);
        }

        // Sale fields are filled only while the item is still inside its discount window at
        // GameGlobals.Now, with an " NC" suffix on both prices. A DiscountSale item past its
        // window reaches the last branch, which hides the strip.
        if (_inspectedItem.specialEditionType.Equals(InspectorDefines.InspectorSpecialEditionType.DiscountSale) && _inspectedItem.ItemDescription.IsInDiscountWindow(GameGlobals.Now))  // If item IS discounted
        {
            _bottomInspectorSaleOriginalPrice.SetText(_inspectedItem.ItemDescription.RegularPrice.ToString()+" NC");
            _bottomInspectorSalePrice.SetText(_inspectedItem.ItemDescription.DiscountPrice.ToString()+" NC");
            _bottomInspectorSaleEndDate.SetText(formatToolTipDate(_inspectedItem.ItemDescription.DiscountedTo));
        }
        else if(_inspectedItem.specialEditionType.Equals(InspectorDefines.InspectorSpecialEditionType.LimitedTime))  // Item is NOT discounted, but it's limited edition
        {
            _bottomInspectorLimitedEditionDate.SetText(formatToolTipDate(_inspectedItem.ItemDescription.DiscountedTo));    // uses DiscountedTo as the "valid until" date
        }
        else if(_inspectedItem.ItemDescription != null)
        {
            ResetSaleAndLimitedEditionInspects();
        }

        // Example: a 64x32 icon with an initial height of 40 gets height 32*40/64 = 20 and moves
        // down (40-20)/2 = 10 to stay centered in its original slot.
        if (titleIcon != null)
        {
            // Keep the icon proportional.
            _titleIcon.RenderWindow.WindowParams.height = (titleIcon.height * _titleIconInitialHeight) / titleIcon.width;
            // Set the icon correctly when using multiple lines text
            _titleIcon.RenderWindow.WindowParams.y = _titleIconInitialY + (_titleIconInitialHeight - _titleIcon.RenderWindow.WindowParams.height) / 2f;
        }

        // Runs before SetUIPosition, whose SetDimension reads the text's TextHeight and
        // LineHeight.
        _infos.CalculateFirstDraw();
        SetUIPosition();
    }

    private void OnApplicationQuit()
    {
        GameGlobals.DescriptionHandlerInfo.OnTextFromGoId -= OnTextFromGoId;
    }

    private void SetDimension()
    {
        // Height the title text needs at its current width; it grows the middle title so long
        // names wrap instead of overlapping.
        float titlePreferedHeight = _titleText.Style.CalcHeight(new GUIContent(_titleText.GetText()), _titleText.GetScale().x);

        // Don't need it to be big if using simple tooltip option
        if (!_inspectedItem.UseSimpleTooltip)
        {
            // Each piece below the title shifts down by the title growth, and the bottom inspector
            // also by the text growth. Example: initial middle title 20 and a title needing 30
            // give height 50 and heigthDiff 30; text height 120 with line height 20 against an
            // initial 60 gives max(60, 100) = 100, a text growth of 40, so the bottom inspector
            // moves down 70.
            _midTitle.RenderWindow.WindowParams.height = _midTitleInitialHeight + titlePreferedHeight;
            _midInspector.RenderWindow.WindowParams.height = Mathf.Max(_midInspectorInitialHeight, (_infos.TextHeight + _infos.LineHeight) - 40);
            float heigthDiff = _midTitle.RenderWindow.WindowParams.height - _midTitleInitialHeight;

            float midInspectorHeightDiff = _midInspector.RenderWindow.WindowParams.height - _midInspectorInitialHeight;
            
            _bottomTitle.RenderWindow.WindowParams.y = _bottomTitleInitialY + heigthDiff;
            _midInspector.RenderWindow.WindowParams.y = _midInitialY + heigthDiff;
            _bottomInspector.RenderWindow.WindowParams.y = _inspectorBottomInitialY + heigthDiff + midInspectorHeightDiff;
            // Added to the y already set in PrepareToRender, so the icon moves down by half the
            // title growth and stays centered in the taller title area.
            _titleIcon.RenderWindow.WindowParams.y = _titleIcon.RenderWindow.WindowParams.y + heigthDiff / 2;
            _titleTribeIcon.RenderWindow.WindowParams.y = _tribeIconInitialY + heigthDiff;
            _titleText.RenderWindow.WindowParams.y = _topTitle.RenderWindow.WindowParams.y + _offsetFromTopTitle;
            _titleText.RenderWindow.WindowParams.height = _topTitle.RenderWindow.WindowParams.height - _offsetFromTopTitle + _midTitle.RenderWindow.WindowParams.height;
            _infos.RenderWindow.WindowParams.y = _bottomTitle.RenderWindow.WindowParams.y + 12.0f;

            // Panel height is the fixed pieces plus the two stretched ones; a sale or
            // limited-edition strip adds its own height and is aligned to the bottom inspector's
            // new y.
            _inspector.RenderWindow.WindowParams.height = _staticInspectorHeight + _midTitle.RenderWindow.WindowParams.height + _midInspector
                .RenderWindow.WindowParams.height;



            // Inspector size changes if item is limited edition (ready to display Date Added discovered)
            if (_inspectedItem.specialEditionType.Equals(InspectorDefines.InspectorSpecialEditionType.LimitedTime))
            {
                _inspector.RenderWindow.WindowParams.height += LIMITED_EDITION_BOTTOM_INSPECTOR_SIZE.y;
                _bottomLimitedEditionAndSalesContainer.RenderWindow.WindowParams.y = _bottomInspector.RenderWindow.WindowParams.y;
            }
            // Inspector size changes if item is on sale (ready to display Original Price, Sale Price, Clearance dates discovered)
            else if (_inspectedItem.specialEditionType.Equals(InspectorDefines.InspectorSpecialEditionType.DiscountSale))
            {
                _inspector.RenderWindow.WindowParams.height += SALES_BOTTOM_INSPECTOR_SIZE.y;
                _bottomLimitedEditionAndSalesContainer.RenderWindow.WindowParams.y = _bottomInspector.RenderWindow.WindowParams.y;
            }
        }
    }

    private void SetUIPosition()
    {
        // Dimensions come first because SetPosition uses the panel width and height to flip and
        // clamp it.
        SetDimension();
        _infos.CalculateFirstDraw();

        switch (_inspectedItem.Positioning)
        {
            case InspectorDefines.PositioningStrategy.MousePointer:
                {
                    SetPosition(GetMousePositionAsScreenCoordinates() + _inspectedItem.Offset);

                    break;
                }
            case InspectorDefines.PositioningStrategy.ObjectPosition:
                {
                    SetPosition(GetObjectPositionAsScreenCoordinates(_inspectedItem.InspectedObject) + _inspectedItem.Offset);
                    break;
                }
            default:
                {
                    // Any other strategy leaves the panel where ResetInspector moved it,
                    // off-screen.
                    Debug.LogError("Unhandled positioning strategy.");
                    break;
                }
        }

        // The show timer starts only if there is some text or a title icon to display; Update
        // shows the panel 0.3 seconds later.
        if (!string.IsNullOrEmpty(_infos.Content.text) || !string.IsNullOrEmpty(_titleText.Content.text) || _titleIcon.Style.normal.background != null)
        {
            _timerShowGUI = Time.time + 0.3f;
        }
    }

    /// <summary>
    /// Places the panel at pos in 800x600 space: in the right half it opens to the left of the
    /// point, in the bottom half above it, otherwise 10 units right or below. Example: width 200 at
    /// x=600 gives sign(400-600) = -1 and offset -210, so x = 390; at x=400 the sign is 0 and the
    /// offset is the 10 padding.
    /// </summary>
    private void SetPosition(Vector2 pos)
    {
        float padding = 10.0f;

        int h = Math.Sign(800.0f / 2.0f - pos.x);
        float offset = h < 0 ? (_inspector.RenderWindow.WindowParams.width + padding) * h : padding;
        _inspector.RenderWindow.WindowParams.x = pos.x + offset;

        int v = Math.Sign(600.0f / 2.0f - pos.y);
        offset = v < 0 ? (_inspector.RenderWindow.WindowParams.height + padding) * v : padding;
        _inspector.RenderWindow.WindowParams.y = pos.y + offset;

        // Clamped so the panel plus padding stays inside the 800x600 area.
        _inspector.RenderWindow.WindowParams.x = Mathf.Clamp(_inspector.RenderWindow.WindowParams.x, 0.0f, 800.0f - (_inspector.RenderWindow.WindowParams.width + padding));
        _inspector.RenderWindow.WindowParams.y = Mathf.Clamp(_inspector.RenderWindow.WindowParams.y, 0.0f, 600.0f - (_inspector.RenderWindow.WindowParams.height + padding));

        // When the panel plus padding is taller than 600, the clamp's upper bound is negative and
        // Mathf.Clamp returns it; this pins such a panel to the top.
        if (_inspector.RenderWindow.WindowParams.y < 0.0f)
        {
            _inspector.RenderWindow.WindowParams.y = 0.0f;
        }
    }

    private Vector2 GetMousePositionAsScreenCoordinates()
    {
        // Unity's mouse origin is bottom-left, so y is flipped to top-left, then both axes are
        // scaled to 800x600. Example: on a 1600x1200 screen, mouse (400, 300) becomes (400, 900)
        // and then (200, 450).
        Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

        mousePosition.x = mousePosition.x * (800.0f / Screen.width);
        mousePosition.y = mousePosition.y * (600.0f / Screen.height);

        return mousePosition;
    }

    private Vector2 GetObjectPositionAsScreenCoordinates(GameObject gobj)
    {
        // y is flipped, then like the mouse path the result is scaled from real screen pixels to
        // 800x600.
        Vector3 pos = GameFlow.SceneCamera.WorldToScreenPoint(gobj.transform.position);
        pos.y = Screen.height - pos.y;
        pos.x = pos.x * (800.0f / Screen.width);
        pos.y = pos.y * (600.0f / Screen.height);

        // The Vector3 is returned as a Vector2, dropping the depth.
        return pos;
    }

    /// <summary>
    /// Scans every MonoBehaviour on the object; if several implement IInspectable the last in
    /// component order wins, and none yields null.
    /// </summary>
    private IInspectable GetInspectable(GameObject inspected)
    {
        IInspectable inspectable = null;
        Component[] components = inspected.GetComponents<MonoBehaviour>();

        foreach (Component comp in components)
        {
            if (comp is IInspectable)
            {
                inspectable = (IInspectable)comp;
            }
        }

        return inspectable;
    }

    /// <summary>
    /// Restores every stretched piece to the values taken in Start, clears texts, icons and the
    /// record, cancels a pending show and hides the panel.
    /// </summary>
    private void ResetInspector()
    {
        _midTitle.RenderWindow.WindowParams.height = _midTitleInitialHeight;
        _midInspector.RenderWindow.WindowParams.height = _midInspectorInitialHeight;
        _bottomTitle.RenderWindow.WindowParams.y = _bottomTitleInitialY;
        _midInspector.RenderWindow.WindowParams.y = _midInitialY;
        _bottomInspector.RenderWindow.WindowParams.y = _inspectorBottomInitialY;
        _titleIcon.RenderWindow.WindowParams.y = _titleIconInitialY;
        _titleIcon.RenderWindow.WindowParams.height = _titleIconInitialHeight;
        _titleTribeIcon.RenderWindow.WindowParams.y = _tribeIconInitialY;
        // Reads the bottom inspector y restored just above, so it must stay after that line.
        _bottomLimitedEditionAndSalesContainer.RenderWindow.WindowParams.y = _bottomInspector.RenderWindow.WindowParams.y;
        ResetSaleAndLimitedEditionInspects();
        _infos.IconTextures.Clear();
        _infos.SetText(string.Empty);
        _titleText.SetText(string.Empty);
        _titleIcon.Style.normal.background = null;
        _titleTribeIcon.Style.normal.background = null;

        // 2000 lies outside the 800x600 area, so the panel is off-screen as well as hidden.
        _inspector.RenderWindow.WindowParams.x = 2000.0f;
        _inspector.RenderWindow.WindowParams.y = 2000.0f;

        _inspectedItem.Clear();
        _timerShowGUI = float.MaxValue;
        _inspector.SetDisplay(false);
    }

    /// <summary>
    /// Hides/Displays the simpleToolTip over the full tooltip
    /// </summary>
    /// <param name="showSimpleToolTip"></param>
    private void ShowSimpleToolTip(bool showSimpleToolTip)
    {
        _simpleToolTip.SetDisplay(showSimpleToolTip);
        _topTitle.SetDisplay(!showSimpleToolTip);
        _midTitle.SetDisplay(!showSimpleToolTip);
        _bottomTitle.SetDisplay(!showSimpleToolTip);
        _midInspector.SetDisplay(!showSimpleToolTip);
        _bottomInspector.SetDisplay(!showSimpleToolTip);
        _infos.SetDisplay(!showSimpleToolTip);
        _titleText.SetDisplay(!showSimpleToolTip);
        _titleIcon.SetDisplay(!showSimpleToolTip);
        _titleTribeIcon.SetDisplay(!showSimpleToolTip);

        _bottomLimitedEditionAndSalesContainer.SetDisplay(!showSimpleToolTip);
    }
    
    /// <summary>
    /// Returns the texture's index in the description icon list, adding it only once: adding A, B,
    /// A returns 0, 1, 0. The list is emptied by ResetInspector, so indexes hold for one
    /// inspection.
    /// </summary>
    public int AddIconToDescription(Texture texture)
    {
        if (_infos.IconTextures.Contains(texture))
        {
            return _infos.IconTextures.IndexOf(texture);
        }

        _infos.IconTextures.Add(texture);
        return _infos.IconTextures.Count - 1;
    }

    public void UpdateInspectedInformation()
    {
        // Re-runs the full gathering for the current target; since HandleInspectedItem starts with
        // ResetInspector, the panel hides and shows again after the show delay.
        if (_inspectedItem.InspectedObject != null)
        {   // Trigger a refresh of the currently inspected object.            
            HandleInspectedItem(_inspectedItem.InspectedObject, _inspectedItem.Positioning, _inspectedItem.Technique);
        }
    }

    /// <summary>
    /// Applies frame textures for a tribe and frame type and shows either the simple tooltip or the
    /// full frame with its sale or limited-edition strip. A Non_Tribe value changes nothing.
    /// </summary>
    public void ChangeInspectorFrameType(InspectorDefines.InspectorFrameType newType, A2m.Server.TribeType tribe,
        InspectorDefines.InspectorSpecialEditionType specialEditionType)
    {
        if (tribe != A2m.Server.TribeType.Non_Tribe)
        {
            int tribeNumber = (int) tribe;

            if (newType == InspectorDefines.InspectorFrameType.Premium)
            {
                // Premium frames use the entry 10 places after the tribe's own, e.g. tribe value 3
                // reads index 13.
                tribeNumber += 10;
            }

            if (_inspectedItem.UseSimpleTooltip == true)
            {
                ShowSimpleToolTip(true);
            }
            else
            {
                ShowSimpleToolTip(false);

                Texture2D texture;
                int textureNumber;
                
                if (specialEditionType.Equals(InspectorDefines.InspectorSpecialEditionType.DiscountSale))       // BSS Discount
                {
                    texture = BottomTextTexture[3];
                    _bottomLimitedEditionAndSalesContainer.SetDisplay(true);
                    SaleItem(true);
                    LimitedEditionItem(false);
                }
                else if (specialEditionType.Equals(InspectorDefines.InspectorSpecialEditionType.LimitedTime))   // BSS Limited Edition
                {
                    texture = BottomTextTexture[2];
                    _bottomLimitedEditionAndSalesContainer.SetDisplay(true);
                    SaleItem(false);
                    LimitedEditionItem(true);
                }
                else
                {
                    // Normal uses bottom texture 0, anything else 1; 2 and 3 are kept for
                    // limited-time and sale.
                    textureNumber = (newType == InspectorDefines.InspectorFrameType.Normal) ? 0 : 1;
                    texture = BottomTextTexture[textureNumber];
                }
                
                _topTitle.Style.normal.background = TopTitleTexture[tribeNumber];
                _midTitle.Style.normal.background = MiddleTitleTexture[tribeNumber];
                _bottomTitle.Style.normal.background = BottomTitleTexture[tribeNumber];
                // The middle text texture is picked by the frame type's numeric value.
                _midInspector.Style.normal.background = MiddleTextTexture[(int) newType];
                _bottomInspector.Style.normal.background = texture;
                
                // Only tribe values 3 to 7 get a tribe icon; for the others the icon cleared in
                // ResetInspector stays empty.
                if ((int) tribe > 2 && (int) tribe < 8)
                {
                    _titleTribeIcon.Style.normal.background = GameFlow.HUDWindow.TribeIcon[(int) tribe];
                }
            }
        }
    }
    
    /// <summary>
    /// Hides the strip and all its labels, then restores the bottom inspector size, which SaleItem
    /// and LimitedEditionItem leave unchanged when passed false.
    /// </summary>
    private void ResetSaleAndLimitedEditionInspects()
    {
        _bottomLimitedEditionAndSalesContainer.SetDisplay(false);
        SaleItem(false);
        LimitedEditionItem(false);
        
        _bottomInspector.RenderWindow.WindowParams.width = _bottomInspectorRegularSize.x;
        _bottomInspector.RenderWindow.WindowParams.height = _bottomInspectorRegularSize.y;
    }
    
    // Following two functions manage the correct display of UI elements for different UI situations
    private void SaleItem(bool isSale)
    {
        _bottomInspectorSaleItemSlashGraphic.SetDisplay(isSale);
        _bottomInspectorSaleOriginalPrice.SetDisplay(isSale);
        _bottomInspectorSaleEndDate.SetDisplay(isSale);
        _bottomInspectorSalePrice.SetDisplay(isSale);

        if (isSale)
        {
            _bottomInspector.RenderWindow.WindowParams.width = SALES_BOTTOM_INSPECTOR_SIZE.x;
            _bottomInspector.RenderWindow.WindowParams.height = SALES_BOTTOM_INSPECTOR_SIZE.y;
        }
    }
    
    private void LimitedEditionItem(bool isLimitedEdition)
    {
        _bottomInspectorLimitedEdition.SetDisplay(isLimitedEdition);
        _bottomInspectorLimitedEditionDate.SetDisplay(isLimitedEdition);
        
        if (isLimitedEdition)
        {
            _bottomInspector.RenderWindow.WindowParams.width = LIMITED_EDITION_BOTTOM_INSPECTOR_SIZE.x;
            _bottomInspector.RenderWindow.WindowParams.height = LIMITED_EDITION_BOTTOM_INSPECTOR_SIZE.y;
        }
    }

    /// <summary>
    /// Shifts the time back 7 hours when IsDaylightSavingTime is true and 8 otherwise, then prints
    /// month/day/two-digit year; a time early in the day lands on the previous date, e.g. 05:00
    /// with the 8 hour shift becomes 21:00 the day before.
    /// </summary>
    private string formatToolTipDate(DateTime time)
    {
        if(time.IsDaylightSavingTime())
        {
            time = time.AddHours(-7);
        }
        else
        {
            time = time.AddHours(-8);
        }
        return time.ToString("MM/dd/yy");
    }
}
