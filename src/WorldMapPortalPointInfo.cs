/*
 * Places one portal on the world map and opens fast travel to its destination level. Start hooks
 * the image and portal buttons to send hover messages here, gives each a PortalInfoProvider, finds
 * the enclosing UIWorldMap and registers this portal under the source level's tribe.
 * FetchPortalInfo requests the portal details; the reply sets the lock state, fills the providers
 * and applies the textures and position. A click travels only when the portal is unlocked and the
 * destination is valid. The inspector hooks describe the destination and add membership text.
 */
using System ;

using A2m.Server ;

using UnityEngine ;

public class WorldMapPortalPointInfo : UIContainer, IInspectable
{
    public bool AddPortalInSearchList = true;
	
    public Vector2 PortalButtonPosition = new Vector2();
    
    /// <summary>
    /// Index 0 is the normal texture and index 1 the hover and selection texture for the Normal
    /// version; index 0 also sizes the button overflow and is passed to fast travel.
    /// </summary>
    public Texture2D[] ImageTextures = new Texture2D[4];
    
    public bool DisableButtonHoverMSG;
    
    public int LevelID;
    public int ToLevelID;
    public int PortalID;
    
    private bool _portalInfoFetched = false;
    private PortalInfoProvider _imagePortalInfoProvider ;
    private PortalInfoProvider _portalPortalInfoProvider ;
    private PortalInfos _portalInfos ;
	
    private UIButton _imageButton ;
    private UIButton _portalButton ;
	
	private UIWorldMap _parentWorldMap;
	
	/// <summary>
	/// Starts locked, so a click before the portal details arrive does nothing.
	/// </summary>
	private bool _portalIsLocked = true ;
    private WorldGraphDefines.LevelInfo _toLevelInfo = new WorldGraphDefines.LevelInfo() ;
	
	
	// Use this for initialization
	public override void Start () 
	{
		base.Start();
		
		Transform buttonTransform = this.transform.FindChild("ImageButton");
		if ( buttonTransform != null )
		{
			_imageButton = buttonTransform.GetComponent<UIButton>();
			_imageButton.MessageToParent = false ;
			_imageButton.ObjectToMessage = this.gameObject ;
			
			_imagePortalInfoProvider = _imageButton.gameObject.AddComponent<PortalInfoProvider>();
			
			_imageButton.MessageHoverChanged = "ImageButtonHoverChanged";


            //Custom
            if(ImageTextures[0] != null)
            {
                // Overflow lets a texture larger than the button spill equally on both sides: a
                // 100 by 60 texture on an 80 by 40 button gives 10 horizontally and 10 vertically.
                int xOverflow = (int)((ImageTextures[0].width - _imageButton.GetScale().x) / 2);
                int yOverflow = (int)((ImageTextures[0].height - _imageButton.GetScale().y) / 2);
                _imageButton.Style.overflow = new RectOffset( xOverflow, xOverflow, yOverflow, yOverflow);
            }
		}
		
        buttonTransform = this.transform.FindChild("PortalButton");
        if ( buttonTransform != null )
        {
            _portalButton = buttonTransform.GetComponent<UIButton>();
			
			// With hover messages disabled, the portal button gets no provider and keeps its own
			// textures and scale in OnPortalInfos.
			if ( !DisableButtonHoverMSG )
			{
            _portalButton.MessageToParent = false ;
            _portalButton.ObjectToMessage = this.gameObject ;
			
            _portalPortalInfoProvider = _portalButton.gameObject.AddComponent<PortalInfoProvider>();
			
            _portalButton.MessageHoverChanged = "PortalButtonHoverChanged";
			}
        }
		
		
		// The search starts four levels up, so the point needs at least four ancestors; the loop
		// stops at the first UIWorldMap or at the root.
		Transform parentT = this.transform.parent.parent.parent.parent;
		while ( parentT != null )
		{
			_parentWorldMap = parentT.GetComponent<UIWorldMap>();
			if ( _parentWorldMap == null )
				parentT = parentT.parent;
			else
				break;
		}
		
		if ( _parentWorldMap != null )
		 {
			 _toLevelInfo = GameFlow.WorldGraph.GetInfoLevel( ToLevelID );
			 // Registered under the tribe of the source level, while _toLevelInfo keeps the
			 // destination used for clicks and the inspector.
			 _parentWorldMap.AddPortalsInDictionary( GameFlow.WorldGraph.GetInfoLevel( LevelID ).Tribe, this );
		 }
	}
	
	public void FetchPortalInfo()
	{
		// The flag is set only when the reply arrives, so each call made before then sends another
		// request.
		if ( !_portalInfoFetched )
        {
            if ( _portalButton != null || _imageButton != null )
                GameGlobals.DescriptionHandlerInfo.RequestPortalInfos( PortalID.ToString(), LevelID, "WorldMapPortalPointInfo: " + LevelInfo.Name, OnPortalInfos );
		}
	}
	
	private void ImageButtonHoverChanged(UIButton.MessageHoverChangedData changedData)
    {
        // Hovering either button shows the other one as selected, so the pair highlights together.
        if ( _portalButton != null )
            _portalButton.ButtonSelection(changedData.HoverOn);
    }
	
    private void PortalButtonHoverChanged(UIButton.MessageHoverChangedData changedData)
    {
        if ( _imageButton != null )
            _imageButton.ButtonSelection(changedData.HoverOn);
    }

    private void OnPortalInfos(PortalInfos portalInfos )
    {
        _portalInfoFetched = true;
        _portalInfos = portalInfos;
        if (_imagePortalInfoProvider != null)
        { 
            _imagePortalInfoProvider.PortalInfos = portalInfos;
        }
        if (_portalPortalInfoProvider != null)
        {
            _portalPortalInfoProvider.PortalInfos = portalInfos;
        }

        // Only the Normal version is used: its value indexes the normal texture, and the next slot
        // holds the hover and selection texture, in both PortalTextures and ImageTextures.
        UIWorldMap.PortalTextureVersion portalTextureVersion = UIWorldMap.PortalTextureVersion.Normal;
        _portalIsLocked = portalInfos.IsLocked ;
        if (_portalButton != null)
        {
			if ( !DisableButtonHoverMSG )
			{
            // Needs the world map found in Start, since its PortalTextures supply these
            // backgrounds.
            _portalButton.ChangeHoverBackground(_parentWorldMap.PortalTextures[(int)portalTextureVersion + 1]);
            _portalButton.ChangeSelectionBackground(_parentWorldMap.PortalTextures[(int)portalTextureVersion + 1]);
            _portalButton.ChangeNormalBackground(_parentWorldMap.PortalTextures[(int)portalTextureVersion]);

            _portalButton.SetScale(new Vector2(_portalButton.HoverFX.width, _portalButton.HoverFX.height));
			}
			
            // Centers the button on PortalButtonPosition, rounding half the size up: a 33 by 21
            // button gives an offset of 17 by 11.
            Vector2 center = _portalButton.GetScale() / 2;
            center.x =Mathf.CeilToInt(center.x);
            center.y = Mathf.CeilToInt(center.y);
            _portalButton.SetPosition(PortalButtonPosition - center);
        }
        if (_imageButton != null)
        {
            _imageButton.ChangeHoverBackground(ImageTextures[(int)portalTextureVersion + 1]);
            _imageButton.ChangeSelectionBackground(ImageTextures[(int)portalTextureVersion + 1]);
            _imageButton.ChangeNormalBackground(ImageTextures[(int)portalTextureVersion]);
        }
    }
	
    private void PortalPointClicked()
    {
		if ( Debug.isDebugBuild )
			Debug.Log("POrtal Point CLicked!!!");

			if ( Debug.isDebugBuild )
				Debug.Log(" _portalIsLocked : " + _portalIsLocked + " _parentWorldMap : " + _parentWorldMap + " _toLevelInfo.IsValid() : " + _toLevelInfo.IsValid() + " _toLevelInfo.Name " + _toLevelInfo.Name);
			
			// All three conditions must hold before the membership check; otherwise the click only
			// logs in debug builds. The image texture is passed only when an image button exists.
			if ( !_portalIsLocked && _parentWorldMap != null && _toLevelInfo.IsValid() )
			{
                //check subscribe status and only let town square can allow to be accessed
                if (GameFlow.Subscribe || _toLevelInfo.Name == "LV_CRS_townsquare01")
                {
                    // Uses the details kept from the last OnPortalInfos reply.
                    _parentWorldMap.FastTravelClicked(_toLevelInfo, _portalInfos, _imageButton == null ? null : ImageTextures[0]);
                }
			}
    }
	
	#region Inspect
    public WorldGraphDefines.LevelInfo LevelInfo 
	{ 
		get 
		{ 
			return _toLevelInfo; 
		}
	}
	
	void IInspectable. PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
		if ( inspectorInfos.InspectedObject != null )
		{
			PortalInfoProvider p = inspectorInfos.InspectedObject.GetComponent<PortalInfoProvider>();

			if ( p != null && p.PortalInfos != null )
			{
				// The icon comes from the destination level's tribe and the name from the
				// provider's portal details, so inspection shows no name until those details
				// arrive.
				inspectorInfos.InspectedIcon = GameFlow.HUDWindow.TribeIcon[((int)_toLevelInfo.Tribe)];
				inspectorInfos.InspectedName = p.PortalInfos.Destination;
				inspectorInfos.Description = "<TEMPLATE_GENERIC_PORTAL>";
			}
			else
				inspectorInfos.InspectedName = string.Empty;
		}
		else
			inspectorInfos.InspectedName = string.Empty;
		
	}
    
	void IInspectable. UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}

	void IInspectable. PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
        if ( inspectorInfos.InspectedObject != null )
		{
			if ( inspectorInfos.InspectedObject != null )
			{
				UIButton b = inspectorInfos.InspectedObject.transform.GetComponent<UIButton>();
				// Only clickable buttons get the extra line; for the one level open to non-members
				// the text stays empty, leaving an empty colored span after the separator.
				if ( b != null && !string.IsNullOrEmpty(b.MessageOnClick) )
				{
                    inspectorInfos.Description += TextProcessor.NEW_LINE_SEPERATOR;
                    
                    string subscribeText = string.Empty;
                    
                    //check subscribe status and only let town square can allow to be accessed
                    if (_toLevelInfo.Name != "LV_CRS_townsquare01")
                    {
                        GameGlobals.LocalizationHandler.GetUIText((GameFlow.Subscribe) ? "INSP_FastTravelInsp_Member" : "INSP_FastTravelInsp_NonMember", out subscribeText);
                    }
                    inspectorInfos.Description += "<color = ffcc33>" + subscribeText + "</color>";
				}
			}
		}
	}

	#endregion
}
