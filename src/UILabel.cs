/*
 * Draws a GUIContent with Unity's immediate-mode GUI and prepares its text to fit the label's
 * rectangle. Start calls Init, which resolves a "#UI_" localization key or else formats the text;
 * SetText strips text styles, then formats the text and replaces newline tags. Formatting depends
 * on the style's wordWrap: FitTextInHeight trims the text or steps through fonts until it fits the
 * height, while DispatchTextLineByLine inserts its own line breaks by measured width. Draw applies
 * any rotation or hard scale to GUI.matrix, draws the label, refreshes the mouse-over state on
 * repaint and restores the matrix.
 */
using System;
using UnityEngine;

//-------------------------------------------
// UILabel Class
// Derives of Components class and draws a label
//
//-------------------------------------------
[AddComponentMenu("UI/Components/Labels/Label")]
public class UILabel : UIBaseComponent
{
    public GUIContent Content;   // Drawn content

    /// <summary>
    /// Skips both formatting paths in AddEndLine; the localized path in Init still fits wrapped
    /// text in height.
    /// </summary>
    public bool NoEndLine = false;  //Turn off FitTextInHeight
    /// <summary>
    /// When true, FitTextInHeight drops the last word on each pass; when false, it drops one
    /// character.
    /// </summary>
    public bool ShrinkWordByWord = true; // Experimental, set to false and re-write your text to fit without encountering "..."
    public bool ReplaceNewLineTags = false;
    /// <summary>
    /// When true, FitTextInHeight first swaps to another font from GameFlow.TextProcessor.Fonts
    /// before trimming any text.
    /// </summary>
    public bool ShrinkTextIfToLong = false;
	/// <summary>
	/// Draws through a matrix that maps the rectangle from 800×600 coordinates straight to screen
	/// pixels.
	/// </summary>
	public bool SubPixeling = false;

    #region Delegates

    public delegate void LocalizationEventHandler();
    public event LocalizationEventHandler LocalisationDone;

    #endregion

    private bool _rotate = false;		// Should the text be rotated
    private float _angle = 0f;			// Angle of rotation ( Around Z ) [ 0, 360 ]
    private Vector2 _rotationPivot = new Vector2( );	// Point we want the text to rotate around (in the given coordinates)	
    private bool _hardScale = false;    // Do we want to scale it in a nonlinear kind of way? ( matrix transformation will stack in case of several rotations. )
    private float _scaleFactor = 0f;
    private Vector2 _scalePivot = new Vector2( );
    
    /// <summary>
    /// The first font FitTextInHeight sees; it is restored at the start of each later call so font
    /// stepping begins again from it.
    /// </summary>
    private Font _defaultFont = null;

    private string _localizationText = string.Empty;

    public override void Start()
    {
        base.Start();
		
        Init();
    }

    protected virtual void Init()
    {
        // Check to see if the text should be localized
        if ( Content.text.Contains( "#UI_" ) )
        {
            _localizationText = Content.text.Replace( "#UI_", string.Empty );
            string localizedText = string.Empty;

            // On success, SetText also formats the text and replaces newline tags before
            // LocalisationDone is raised; on failure the label ends up empty.
            if ( GameGlobals.LocalizationHandler.GetUIText( _localizationText, out localizedText ) )
            {
                SetText( localizedText );

                if ( LocalisationDone != null )
                {
                    LocalisationDone();
                }
            }
            else
            {
                Content.text = string.Empty;
            }

            if ( this.Style.wordWrap )
            {
                Content.text = FitTextInHeight( this.Content.text );
            }
        }
        else
        {
            // Unlocalized text is only formatted; newline tags are replaced only on the SetText
            // path.
            this.AddEndLine();
        }
    }

    public static bool IsFloatRangeOK(float aFloat)
    {
        // Comparisons with NaN are false and the infinities lie outside the float range, so this
        // rejects NaN and both infinities.
        return aFloat >= Single.MinValue && aFloat <= Single.MaxValue;
    }

    public static bool IsRectangleVisible(Rect aRect)
    {
        // A zero width or height is invisible; a negative size still counts as visible.
        bool rectangleWidthVisible = aRect.xMin != aRect.xMax;
        bool rectangleHeightVisible = aRect.yMin != aRect.yMax;

        return (rectangleWidthVisible && rectangleHeightVisible );
    }

    public static bool IsRectangleValid(Rect aRect)
    {
        if (false == IsFloatRangeOK(aRect.xMin)) return false;
        if (false == IsFloatRangeOK(aRect.xMax)) return false;
        if (false == IsFloatRangeOK(aRect.yMax)) return false; 
        if (false == IsFloatRangeOK(aRect.yMin)) return false;

        return true;
    }
	
    public override bool Draw()
    {
        Matrix4x4 matrix = Matrix4x4.identity;

        // Nothing is drawn unless the base draw returns true, yet this method returns true either
        // way.
        if (true == base.Draw())
        {
            if (_rotate)
            {
                matrix = GUI.matrix; // Save current transformation
                GUIUtility.RotateAroundPivot(_angle, _rotationPivot);
            }
			if ( _hardScale )
			{
				if ( !_rotate )
				{
                	// The matrix is saved once, before the first transform, so both restore steps
                	// below return to the state from before rotation and scale.
                	matrix = GUI.matrix; // Save current transformation
				}
				GUIUtility.ScaleAroundPivot( new Vector2( _scaleFactor, _scaleFactor ), _scalePivot);
			}
		    if (IsRectangleValid(RenderWindow.WindowParams) && IsRectangleVisible(RenderWindow.WindowParams))
        	{
				if ( SubPixeling )
				{
	                Matrix4x4 subPixelMatrix = GUI.matrix; // Save current
					float pixelScaleX = Screen.width / 800f;
					float pixelScaleY = Screen.height / 600f;
					
					float scaledWidth = RenderWindow.WindowParams.width * pixelScaleX;
					float scaledHeight = RenderWindow.WindowParams.height * pixelScaleY;
					Vector3 translate = new Vector3( RenderWindow.WindowParams.x * pixelScaleX + scaledWidth / 2f, RenderWindow.WindowParams.y * pixelScaleY + scaledHeight / 2f, 0f );
					Quaternion rotate = new Quaternion( 0f, 0f, 0f, 1f );
					// The unit rect drawn below is stretched by this scale. The scale is the
					// already scaled size, so at 1600×1200 a 100 px width becomes
					// 200.
					Vector3 scale = new Vector3( scaledWidth, scaledHeight, 1.0f );
					// This replaces GUI.matrix instead of combining with it, so a rotation or hard
					// scale set above does not apply to this draw; the saved matrix is put back
					// right after.
					GUI.matrix = Matrix4x4.TRS( translate, rotate, scale );
					
					GUI.Label( new Rect( 0f, 0f, 1f, 1f ), Content, Style );
					GUI.matrix = subPixelMatrix;
				}
				else
				{
                	GUI.Label( RenderWindow.WindowParams, Content, Style );
				}
        	}
            // OnGUI runs once per event, so the mouse-over state is refreshed once per frame, on
            // the repaint pass.
            if (Event.current.type == EventType.Repaint)
            {	
                this.UpdateMouseOverState();
            }
			
			if ( _rotate )
			{
				GUI.matrix = matrix; // restore
			}
			if ( _hardScale )
			{
				GUI.matrix = matrix;
			}
		}

        return true;
    }

    public virtual void SetText(string text)
    {
        if( text != Content.text )
        {
            UIUtilities.RemoveTextStyles( ref text );
            this.Content.text = text;

            AddEndLine();
        
            ReplaceNewLines();
        }
    }

    public void SetTextColor(Color color)
    {
        this.Style.normal.textColor = color;

    }

    public void RotateAroundPivot( Vector2 pivot, float angle )
    {
        float pixelScaleX = Screen.width / 800f;
        float pixelScaleY = Screen.height / 600f;
        float pivotOffsetX = 0f;
        float pivotOffsetY = 0f;

        UpdateParentPos( );
        
        // p is the gap between the parent's position scaled to the screen and its unscaled
        // position. Example at 1600×1200: a parent at (100, 50) gives p (100, 50), and a pivot of
        // (20, 10) scales to (40, 20) and ends at (140, 70).
        Vector2 p = new Vector2( ParentedWindowPos.x * pixelScaleX, ParentedWindowPos.y * pixelScaleY );
        p -= ParentedWindowPos;
        
        pivot.x *= pixelScaleX;
        pivot.y *= pixelScaleY;
        pivot.x += pivotOffsetX;
        pivot.y += pivotOffsetY;
        pivot += p;

        _angle = angle;
        _rotationPivot = pivot;
        // Stays on for every later Draw; nothing in this class turns it off.
        _rotate = true;
    }

	public void HardScaleAroundPivot( Vector2 pivot, float scaleFactor )
	{
		_scaleFactor = scaleFactor;
		// Unlike the rotation pivot, this pivot is stored without screen scaling.
		_scalePivot = pivot;
		_hardScale = true;
	}

    public virtual string GetText()
    {
        return Content.text;
    }

    public override void UpdateStyle(GUISkin skin)
    {
        if (!this.CustomStyle)
        {
            this.Style = skin.label;
        }
    }

    private void AddEndLine()
    {
        if ( !NoEndLine )
        {
            if ( Style.wordWrap )
            {
                Content.text = FitTextInHeight( Content.text );
            }
            else
            {
                Content.text = DispatchTextLineByLine( Content.text );
            }
        }
    }

    private void ReplaceNewLines()
    {
        if ( ReplaceNewLineTags )
        {
            string modifiedString = string.Empty;
            // Character 10 is the line feed; existing line feeds are dropped so that only tags
            // produce line breaks.
            string stringToModify = Content.text.Replace( Convert.ToChar( 10 ).ToString( ), string.Empty );
            
            int index = stringToModify.ToLower().IndexOf( TextProcessor.NEW_LINE_SEPERATOR );
            // Matching ignores case and skips four characters past each hit; a tag at position 0
            // ends the loop, leaving it and any later tags in the text.
            while ( index > 0 )
            {
                modifiedString += stringToModify.Substring( 0, index ) + Environment.NewLine;

                stringToModify = stringToModify.Substring( index + 4 );
                index = stringToModify.ToLower().IndexOf( TextProcessor.NEW_LINE_SEPERATOR );
            }

            modifiedString += stringToModify;
            Content.text = modifiedString;
        }
    }

    public virtual string DispatchTextLineByLine( string text )
    {
        if ( string.IsNullOrEmpty(text) || text == " ")
        {
            return string.Empty;
        }

        // Existing line breaks become spaces, double spaces are halved once and the ends are
        // trimmed, so only this method's breaks remain.
        text = text.Replace( Environment.NewLine, " " );
        text = text.Replace( "  ", " " );
        text = text.Trim( );

        string returnString = string.Empty;
        bool lastRow = false;
        string tmpString = string.Empty;

        float currentSize = 0;
        const float MARGIN = 2;
        // Greedy wrapping against the width minus a 2 px margin: a word joins the current line if
        // the measured line plus the word plus 2 stays under this.
        float maxSize = this.RenderWindow.WindowParams.width - MARGIN;

        string remainingText = text;
        string strToken = string.Empty;
        string previousToken = string.Empty;
        while ( !lastRow )
        {
            int indexToken = remainingText.IndexOf( " " );
            if ( indexToken <= 0 )
            {
                lastRow = true;
                strToken = remainingText;
                remainingText = string.Empty;                
            }
            else
            {
                strToken = remainingText.Substring( 0, indexToken );                
                remainingText = remainingText.Substring( indexToken + 1 );
            }
            
            GUIContent size = new GUIContent( strToken );
            Vector2 tokenSize = Style.CalcSize( size );
            // Example: width 102 gives a limit of 100. A line measuring 40 with a 50-wide word
            // totals 92 and fits, while a line at 70 with a 30-wide word totals 102 and breaks.
            if ( currentSize + tokenSize.x + MARGIN < maxSize)    // new token and previous tmpString is less than maxSize
            {
                tmpString += strToken;
                if ( lastRow )
                {
                    if ( !String.IsNullOrEmpty(previousToken) )
                    {
                        returnString = returnString + previousToken + Environment.NewLine;
                    }

                    returnString += tmpString;
                }
                else
                {
                    tmpString += " ";
                }
            }
            else
            {
                // previousToken holds the last completed line and is written out one break late,
                // so the output lags the line being built until the final token.
                if ( !string.IsNullOrEmpty(previousToken) )
                {
                    returnString = returnString + previousToken + Environment.NewLine;
                }
                
                previousToken = tmpString;
                tmpString = strToken + " ";
                
                if ( lastRow )
                {
                    if ( previousToken.Length > 0 )
                    {
                        returnString = returnString + previousToken + Environment.NewLine + tmpString;
                    }
                    else
                    {
                        returnString = returnString + Environment.NewLine + tmpString;
                    }
                }
            }

            GUIContent content = new GUIContent(tmpString);
            // The built line is remeasured with its trailing space, so currentSize is its rendered
            // width rather than a sum of word widths.
            currentSize = Style.CalcSize(content).x;
        }

        return returnString;
    }

    public string FitTextInHeight( string text )
    {
        if ( string.IsNullOrEmpty(text) || text == " ")
        {
            return string.Empty;
        }

        text = text.Replace( Environment.NewLine, " " );
        text = text.Replace( "  ", " " );
        text = text.Trim( );

        float maxWidth = this.RenderWindow.WindowParams.width;
        float maxHeight = this.RenderWindow.WindowParams.height;

        if ( _defaultFont == null )
        {
             _defaultFont = Style.font;
        }
        else
        {
            Style.font = _defaultFont;
        }

        const int MAX_NUMBER_RETRYS = 25;
        int safetyCounter = MAX_NUMBER_RETRYS;
        // At most 25 passes; the result can still be too tall when the passes run out or no space
        // is left to cut at.
        while ( safetyCounter > 0 )
        {
            safetyCounter--;

            float height = Style.CalcHeight(new GUIContent(text), maxWidth);

            if (height > maxHeight)
            {
                bool foundNewFont = false;
                if ( ShrinkTextIfToLong )
                {
                    // Are we using the original font?
                    for ( int i = 1; i < GameFlow.TextProcessor.Fonts.Count; i++ ) // First index is the default font that we set.
                    {
                        // When the current font sits at index i of 1 or more, it is swapped for
                        // index i-1; at index 0, or when absent from the list, trimming takes
                        // over.
                        if ( GameFlow.TextProcessor.Fonts[ i ].name == Style.font.name )
                        {
                            Style.font = GameFlow.TextProcessor.Fonts[ i - 1 ];
                            foundNewFont = true;
                            break;
                        }
                    }
                }

                if ( !foundNewFont )
                {
                    int index = -1;
                    if ( ShrinkWordByWord )
                    {
                        // The previous pass's "..." sticks to the last word, so each cut removes
                        // it with that word: "one two three" becomes "one two...", then "one...",
                        // then stops because no space is left.
                        index = text.LastIndexOf( " " );
                    }
                    else
                    {
                        // In character mode the old "..." is removed first, so "abc..." shortens
                        // to "ab...".
                        text = text.Replace("...", string.Empty);
                        index = text.Length - 1;
                    }

                    if ( index >= 0 )
                    {
                        text = text.Remove(index);
                        text += "...";
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                break;
            }
        }

        return text;
    }

    private void OnDisable()
    {
        RemoveDelegateListener();
    }

    private void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

    private void RemoveDelegateListener()
    {
    }
}
