/*
 * Shows a title banner whose background is the narrowest texture that fits the text, then closes
 * itself once its transitions finish. InitTitle runs once, from Start or from SetText through
 * UpdateBackground; it sorts the textures by width and starts the transition. Update starts the
 * closing transition when the first one ends, and quits the zone title menu after the second.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITitle : UILabel
{
    public Texture2D[] Backgrounds;

    public bool Center = true;

    private List<Texture2D> _backgrounds = new List<Texture2D>( );
    
    private UITransitionHandler _transHandler;
    
    private bool _closingTitle;

    private bool _initTitle;

    private void InitTitle()
    {
        // Guarded so the textures are added and sorted once, whichever of Start or SetText gets
        // here first.
        if ( !_initTitle )
        {
            _initTitle = true;

            foreach ( Texture2D background in Backgrounds )
            {
                _backgrounds.Add( background );
            }

            // Sorted by ascending width, so the first fitting texture in the loop below is the
            // narrowest.
            _backgrounds.Sort( ( Texture2D a, Texture2D b ) => a.width.CompareTo( b.width ) );
            
            Init( );

            _transHandler = transform.GetComponent< UITransitionHandler >( );
            if ( _transHandler != null )
            {
                _transHandler.SetTransition( true );
            }
        }
    }

    new void Start()
    {
        base.Start( );
        
        InitTitle();

        UpdateBackground();
    }

    new void Update()
    {
        base.Update();

        // No transition in progress means the current one has finished. The first time, the
        // closing transition starts; the next time, the title menu is closed.
        if ( _transHandler != null && !_transHandler.IsInTransition( ) )
        {
            if ( !_closingTitle )
            {
                _transHandler.SetTransition( false );
                _closingTitle = true;
            }
            else
            {
                GameFlow.HUDWindow.QuitMenu( GameFlow.HUDWindow.ZoneTitle );
            }
        }
    }

    public override void SetText( string text )
    {
        base.SetText( text );

        UpdateBackground();
    }

    private void UpdateBackground()
    {
        InitTitle();
        if ( _backgrounds.Count == 0 )
        {
            return;
        }

        GUIContent content = new GUIContent( this.Content.text );
        Vector2 wantedSize = this.Style.CalcSize( content );

        // Try to find smallest fitting background
        for ( int i = 0; i < _backgrounds.Count; ++i )
        {
            // Leaves 40 px plus the content offset: a 256-wide texture with an offset of 8 fits
            // text narrower than 208 px.
            if ( _backgrounds[i].width - 40 - this.Style.contentOffset.x > wantedSize.x )
            {
                this.Style.normal.background = _backgrounds[i];
                break;
            }
        }

        // No fitting background, so set background to the largest one.
        if ( this.Style.normal.background == null )
        {
            GameFlow.LogError( "UpdateBackground() : Style.normal.background is null, this most likely means that the text you are trying to display in the title is to long for the background. Defaulting to the biggest background." );
            this.Style.normal.background = _backgrounds[ _backgrounds.Count - 1 ];
        }

        // update position so the labels appears centered
        if ( Center )
        {
            // Resizing to the texture keeps the center: x 100 and width 200 center at 200, so a
            // 300-wide texture moves x to 50.
            float centerX = this.RenderWindow.WindowParams.x + this.RenderWindow.WindowParams.width / 2.0f;
            float centerY = this.RenderWindow.WindowParams.y + this.RenderWindow.WindowParams.height / 2.0f;

            this.RenderWindow.WindowParams.width = this.Style.normal.background.width;
            this.RenderWindow.WindowParams.height = this.Style.normal.background.height;

            this.RenderWindow.WindowParams.x = centerX - this.RenderWindow.WindowParams.width / 2.0f;
            this.RenderWindow.WindowParams.y = centerY - this.RenderWindow.WindowParams.height / 2.0f;
        }
        else
        {
            this.RenderWindow.WindowParams.width = this.Style.normal.background.width;
            this.RenderWindow.WindowParams.height = this.Style.normal.background.height;
        }
    }
}
