/*
 * Animates a UI component's window position, alpha, size and colour over time, one frame at a time
 * from Update. A run starts when SetTransition or one of the public setters captures start and end
 * values into private fields and raises _updateTransition. Update then advances a shared clock and
 * passes the clock minus OffsetDuration to each Compute step. Once Duration has passed (never,
 * when Duration is -1), the SetFinal steps snap every enabled effect to its end value and the run
 * stops. Alpha, scale and display changes go out by SendMessage, while position and colour are
 * written straight onto the UIBaseComponent found in Awake.
 */
using System;
using LitJson;
using UnityEngine;
using System.Security.Cryptography;
using Random = System.Random; // there are more than one Random



[AddComponentMenu("UI/Utilities/Transition")]
public class UITransitionHandler : MonoBehaviour
{    
    #region Members
    
    /// <summary>
    /// Added to the current position to get the slide target when transitioning in, and subtracted
    /// from it when transitioning out.
    /// </summary>
    public Vector3 InitialOffset;    
    /// <summary>
    /// Length in seconds of each effect and the divisor in every Compute step; -1 keeps Update in
    /// its compute branch until StopTransition or ResetTransition.
    /// </summary>
    public float Duration;
    public bool Slide ;        
    /// <summary>
    /// Delay subtracted from the clock before every Compute step, so a run lasts Duration plus
    /// this; ComputeSlide clamps the negative time to 0 and ComputeScale skips it.
    /// </summary>
    public float OffsetDuration;
    
    public bool Fade;    
    public bool Blink;    
    /// <summary>
    /// After a fade-out finishes, QuitMenu is sent up the hierarchy with this object's name.
    /// </summary>
    public bool CloseWindowFade;    
    /// <summary>
    /// SetDisplay true is sent when a fade-in starts and SetDisplay false when a fade-out ends.
    /// </summary>
    public bool HideWindowFade;
    /// <summary>
    /// During a fade-out, alpha updates stop once alpha falls to or below this non-zero value; e.g.
    /// 0.3 with Duration 1 stops sending at t = 0.7, and SetFinalFade still sends 0 at the end.
    /// </summary>
    public float FadeOutUptoAlpha ;    
    
    public bool ScaleFromZero ;    
    /// <summary>
    /// Only takes effect after BeginSizeScale has supplied the target size.
    /// </summary>
    public bool ScaleFromSize ;    
    
    public bool ScaleX ;    
    public bool ScaleY;

	public bool SmoothFPSTransition;
    
    /// <summary>
    /// Found in Awake; every other method reads and writes through this reference, so a
    /// UIBaseComponent must sit on the same GameObject.
    /// </summary>
    private UIBaseComponent     _associatedUIComponent ;    
    /// <summary>
    /// Shared clock for all effects; SetTransitionFade may start it partway so a fade resumes from
    /// the current alpha.
    /// </summary>
    private float               _transitionTime ;    
    private bool                _updateTransition ;    
    
    private Vector3             _initialPosition ;
    private Vector3             _finalPosition ;        
    /// <summary>
    /// 0 when fading in and 1 when fading out; SetFinalFade also uses it as the direction flag.
    /// </summary>
    private float               _initialFade ;    
    /// <summary>
    /// 0 when growing and 1 when shrinking; it plays the same direction role for the scale steps as
    /// _initialFade does for fading.
    /// </summary>
    private float               _initialScale ;    
    private float               _initialWidth;
    private float               _initialHeight ;    
    /// <summary>
    /// Top-left corner captured when a scale starts; ComputeScale offsets from it to keep the box
    /// centred, and SetFinalScale and ResetTransition restore it.
    /// </summary>
    private float               _initialX ;
    private float               _initialY ;    
    private float               _finalWidth ;
    private float               _finalHeight ;        
    /// <summary>
    /// Set by BeginSizeScale and cleared when a run ends, so ScaleFromSize acts only on the run
    /// that BeginSizeScale starts.
    /// </summary>
    private bool                _beginSizeScale ;
    
    private Color               _initialColor ;
    private Color               _finalColor;
    /// <summary>
    /// Half period of the blink ping-pong; zero turns ComputeBlink off.
    /// </summary>
    private float               _colorShiftingSpeed ;
    
    /// <summary>
    /// Last requested direction; SetTransition ignores a request for the same direction until
    /// ResetTransition puts this back to None.
    /// </summary>
    private TransitionState     _transitionState ;
    
    enum TransitionState
    {
        None ,
        Out ,
        In
    }
    
    #endregion Members
    
    public void Awake ()
    {
        _associatedUIComponent = GetComponent<UIBaseComponent>() ;
        
    }
    
    public void Update ()
    {
        if( _updateTransition == true )
        {              
			// With smoothing on, one long frame advances the clock by at most the capped step, so
			// the transition runs longer in real time instead of jumping ahead.
			_transitionTime += SmoothFPSTransition ? Mathf.Min(Time.deltaTime,0.0166666675f) : Time.deltaTime;  //60fps for max			
		
            // E.g. Duration 0.5 and OffsetDuration 0.2 compute while the clock is under 0.7, then
            // finalise on the next frame.
            if( Duration == -1 || _transitionTime - OffsetDuration < Duration )
            {                
                ComputeSlide( _transitionTime - OffsetDuration ) ;
                
                ComputeFade( _transitionTime - OffsetDuration ) ;
                
                ComputeScale( _transitionTime - OffsetDuration ) ;            
                
                ComputeScaleX( _transitionTime - OffsetDuration ) ;            
                
                ComputeScaleY( _transitionTime - OffsetDuration ) ;                            
                
                ComputeBlink( _transitionTime - OffsetDuration ) ;
            }
            else
            {                
                // Frame steps rarely land exactly on Duration, so every enabled effect is snapped
                // to its end value here.
                SetFinalSlide () ;            
                                
                SetFinalFade () ;                                
                
                SetFinalScale () ;                                
                
                SetFinalScaleX () ;                                            
                
                SetFinalScaleY () ;
                
                SetFinalBlink () ;
                
                _updateTransition = false ;
                _transitionTime = 0.0f ;                    
                
                // Cleared so that a later SetTransition does not repeat a ScaleFromSize unless
                // BeginSizeScale is called again.
                _beginSizeScale = false ;
            }
        }    
    }
    
    /// <summary>
    /// Restores the start values captured by the last run for each enabled effect and sets the
    /// state to None, so the next SetTransition in either direction runs. Fade always returns to
    /// alpha 1, whatever the direction was.
    /// </summary>
    public void ResetTransition ()
    {
        _updateTransition = false ;
        _transitionTime = 0.0f ;
        
        if( Slide == true )
        {
            _associatedUIComponent.RenderWindow.WindowParams.x = _initialPosition.x ;
            _associatedUIComponent.RenderWindow.WindowParams.y = _initialPosition.y ;
        }
        
        if( Blink == true )
        {
            _associatedUIComponent.SetColor( _initialColor );
        }
            
        if (Fade == true)
        {
            _associatedUIComponent.SetAlpha( 1.0f );
        }
        
        if( ScaleFromZero == true || ScaleFromSize == true )
        {
            _associatedUIComponent.RenderWindow.WindowParams.x = _initialX ;
            _associatedUIComponent.RenderWindow.WindowParams.y = _initialY ;
        }
        
        if( ScaleX == true || ScaleY == true )
        {
            _associatedUIComponent.RenderWindow.WindowParams.width = _initialWidth ;
            _associatedUIComponent.RenderWindow.WindowParams.height = _initialHeight ;
        }
        
        _transitionState = TransitionState.None ;        
    }
    
    /// <summary>
    /// Clears the effect flags only; Blink, CloseWindowFade and HideWindowFade keep their values.
    /// </summary>
    public void ResetTransitionsType()
    {
        Slide = false ;
        Fade = false ;
        ScaleFromZero = false ;
        ScaleFromSize = false ;        
        ScaleX = false ;
        ScaleY = false ;        
    }
    
    /// <summary>
    /// Only a change of direction starts a run, so calling SetTransition(true) twice does not
    /// restart. The clock is zeroed before SetTransitionFade, which may then overwrite it to resume
    /// from the current alpha.
    /// </summary>
    public void SetTransition (bool transitionIn)
    {
        TransitionState transitionState = transitionIn == true ? 
            TransitionState.In : TransitionState.Out ;
        
        if (_transitionState != transitionState)
        {
            _transitionState = transitionState ;
            _updateTransition = true ;    
            _transitionTime = 0.0f ;
            
            SetTransitionSlide( transitionIn ) ;
            SetTransitionFade( transitionIn ) ;
            SetTransitionScale( transitionIn ) ;
        }
    }
    
    /// <summary>
    /// Sets explicit endpoints but leaves the clock and state untouched, so a run already in
    /// progress continues at its current time; it does nothing unless Slide is on.
    /// </summary>
    public void SetTransitionSlide( Vector2 initialPos , Vector2 finalPos )
    {
        if( Slide == true )
        {
            Vector3 origin = new Vector3 ( initialPos.x , initialPos.y , 0.0f ) ;
            _finalPosition = new Vector3( finalPos.x , finalPos.y , 0.0f );
            _initialPosition = origin ;
            _updateTransition = true ;
        }
    }
    
    /// <summary>
    /// Freezes every effect where it stands; no final values are applied.
    /// </summary>
    public void StopTransition ()
    {
        _updateTransition = false ;    
    }
    
    public bool IsInTransition ()
    {
        return _updateTransition ;
    }

    /// <summary>
    /// E.g. fullScaleWidth 200 with ratios 0.5 and 1 sets the width to 100 at once, then Update
    /// animates it to 200. These width fields are shared with the scale-from-zero path.
    /// </summary>
    public void SetScaleXTransition( float fullScaleWidth , 
        float initialeRatio , float finalRatio )
    {
        _transitionTime = 0.0f ;
        _initialWidth = fullScaleWidth * initialeRatio ;
        _finalWidth = fullScaleWidth * finalRatio ;
        _associatedUIComponent.RenderWindow.WindowParams.width = _initialWidth ;        
        _updateTransition = true ; 
    }
    
    public void SetScaleYTransition( float fullScaleHeight , 
        float initialeRatio , float finalRatio )
    {
        _transitionTime = 0.0f ;
        _initialHeight = fullScaleHeight * initialeRatio ;
        _finalHeight = fullScaleHeight * finalRatio ;
        _associatedUIComponent.RenderWindow.WindowParams.height = _initialHeight ;
        _updateTransition = true ;         
    }
    
    /// <summary>
    /// Blink must be enabled separately, and the clock is not reset here.
    /// </summary>
    public void SetBlinkTransition( Color initialColor , 
        Color finalColor ,
        float colorShiftingSpeed )
    {
        _initialColor = initialColor ;
        _finalColor = finalColor ;
        _colorShiftingSpeed = colorShiftingSpeed ;
        _updateTransition = true ; 
    }
    
    /// <summary>
    /// The target size is stored before SetTransition(true) because SetTransitionScale captures
    /// only the start size and position for ScaleFromSize. If the state is already In, no run
    /// starts, but _beginSizeScale stays set.
    /// </summary>
    public void BeginSizeScale ( float x , float y )
    {
        _finalWidth = x ;
        _finalHeight = y ;
        _beginSizeScale = true ;
        SetTransition( true ) ;
    }
    
    /// <summary>
    /// Uses the window's current position as the origin. E.g. origin (100, 50) with offset (0, 20)
    /// slides to (100, 70) when moving in, and to (100, 30) when moving out.
    /// </summary>
    private void SetTransitionSlide( bool transitionIn )
    {        
        if( Slide == true )
        {
            Vector3 origin = new Vector3 ( _associatedUIComponent.RenderWindow.WindowParams.x , 
                                _associatedUIComponent.RenderWindow.WindowParams.y , 0.0f ) ;
            
            if( transitionIn == true )
            {
                _finalPosition = origin + InitialOffset ;
                _initialPosition = origin ;            
            }
            else
            {
                _initialPosition = origin ;
                _finalPosition = _initialPosition - InitialOffset ;
            }
        }
    }
    
    private void ComputeSlide( float transitionTime )
    {
        if( Slide == true )
        {
            float lerpFactor = transitionTime / Duration ;
            lerpFactor = Mathf.Clamp (lerpFactor, 0, 1 );
            // Eases the clamped progress with a half sine, 0.5 * (sin(pi x - pi/2) + 1), which
            // maps 0, 0.5 and 1 to 0, 0.5 and 1 and moves slowest at both ends.
            lerpFactor = 0.5f* ( Mathf.Sin (lerpFactor * Mathf.PI - Mathf.PI* 0.5f) + 1);
            
            Vector3 position = lerpFactor * _finalPosition + ( 1.0f - lerpFactor) * _initialPosition ;
            
            _associatedUIComponent.RenderWindow.WindowParams.x = position.x ;
            _associatedUIComponent.RenderWindow.WindowParams.y = position.y ;
        }
    }
    
    public void SetFinalSlide ()
    {
        if( Slide == true )
        {
            _associatedUIComponent.RenderWindow.WindowParams.x = _finalPosition.x ;
            _associatedUIComponent.RenderWindow.WindowParams.y = _finalPosition.y ;
        }
        
        // Each UIButton found here gets UpdateUIParents even when Slide is off;
        // GetComponentsInChildren also includes the component's own GameObject.
        Component[] components = _associatedUIComponent.GetComponentsInChildren<UIButton>();
        if (_associatedUIComponent.GetType() == typeof(UIButton) || components.Length > 0)
        {
            foreach (Component component in components)
            {
                component.GetComponent<UIButton>().UpdateUIParents();
            }
        }        
    }
    
    
    /// <summary>
    /// Starts the clock partway so the fade continues from the current alpha. With Duration 1 and
    /// alpha 0.4, a fade-in starts at 0.4, giving |0 - 0.4| = 0.4, and a fade-out starts at 0.6,
    /// giving |1 - 0.6| = 0.4.
    /// </summary>
    private void SetTransitionFade( bool transitionIn )
    {
        if( Fade == true )
        {            
            if( transitionIn == true )
            {
                _transitionTime = _associatedUIComponent.GetAlpha() * Duration ;                                
                if (HideWindowFade)
                {
                    SendMessage("SetDisplay", true);
                }
                _initialFade = 0.0f ;
            }
            else
            {                
                _transitionTime = ( 1.0f - _associatedUIComponent.GetAlpha() ) * Duration ;
                _initialFade = 1.0f ;
            }            
        }
    }
    
    private void ComputeFade( float transitionTime )
    {
        if( Fade == true )
        {
            // The absolute value makes alpha rise from 0 when _initialFade is 0 and fall from 1
            // when it is 1.
            float fade = System.Math.Abs( _initialFade - ( transitionTime / Duration ) );            
            if (_initialFade == 1.0f && (FadeOutUptoAlpha != 0.0f && fade <= FadeOutUptoAlpha))
            {
                return;                
            }
            SendMessage( "SetAlpha" , fade ) ;            
        }
    }
    
    private void SetFinalFade ()
    {
        if( Fade == true )
        {                        
            // 1 - _initialFade leaves alpha at 1 after a fade-in and at 0 after a fade-out.
            SendMessage( "SetAlpha" , 1.0f - _initialFade );
            
        }        
        if( CloseWindowFade == true && Fade == true && _initialFade == 1.0f )
        {
            // DontRequireReceiver means no error is raised if nothing up the hierarchy handles
            // QuitMenu.
            SendMessageUpwards("QuitMenu", name, SendMessageOptions.DontRequireReceiver);
        }

        if(HideWindowFade && _initialFade == 1.0f)
        {
            SendMessage("SetDisplay", false);
        }
    }
    
    
    /// <summary>
    /// ScaleFromSize takes its start from the current window and its target from BeginSizeScale.
    /// ScaleFromZero targets the current size and resizes the window to zero or full size before
    /// the first Update. When both flags are on, ScaleFromZero runs second and overwrites the
    /// shared fields.
    /// </summary>
    private void SetTransitionScale(bool transitionIn)
    {
        if(ScaleFromSize == true && _beginSizeScale == true)
        {
            _initialWidth = _associatedUIComponent.RenderWindow.WindowParams.width;
            _initialHeight = _associatedUIComponent.RenderWindow.WindowParams.height;

            _initialX = _associatedUIComponent.RenderWindow.WindowParams.x;
            _initialY = _associatedUIComponent.RenderWindow.WindowParams.y;
            _initialScale = transitionIn ? 0.0f : 1.0f;
        }
        if(ScaleFromZero == true)
        {
            _initialWidth = 0.0f;
            _initialHeight = 0.0f;
            _finalWidth = _associatedUIComponent.RenderWindow.WindowParams.width;
            _finalHeight = _associatedUIComponent.RenderWindow.WindowParams.height;

            _initialX = _associatedUIComponent.RenderWindow.WindowParams.x;
            _initialY = _associatedUIComponent.RenderWindow.WindowParams.y;

            if (transitionIn == true)
            {
                _associatedUIComponent.RenderWindow.WindowParams.width = _initialWidth;
                _associatedUIComponent.RenderWindow.WindowParams.height = _initialHeight;
                _initialScale = 0.0f ;
            }
            else
            {
                _associatedUIComponent.RenderWindow.WindowParams.width = _finalWidth;
                _associatedUIComponent.RenderWindow.WindowParams.height = _finalHeight;
                _initialScale = 1.0f;
            }
        }
    }
    
    private void ComputeScale( float transitionTime )
    {
        if (ScaleFromZero == true || (ScaleFromSize == true && _beginSizeScale == true))
        {
            // Nothing changes while the clock is still inside OffsetDuration.
            if (transitionTime > 0.0f)
            {
                // Goes from 0 to 1 when growing and from 1 to 0 when shrinking.
                float scale = System.Math.Abs(_initialScale - transitionTime / Duration);

                Vector2 newScale = new Vector2((_finalWidth - _initialWidth) * scale + _initialWidth,
                                                (_finalHeight - _initialHeight) * scale + _initialHeight);

                // Keeps the box centred. E.g. _finalWidth 200, _initialX 50 and a current width of
                // 100 give x = 50 + 50 = 100.
                _associatedUIComponent.RenderWindow.WindowParams.x = (_finalWidth - newScale.x)/2.0f + _initialX;
                _associatedUIComponent.RenderWindow.WindowParams.y = (_finalHeight - newScale.y)/2.0f + _initialY;

                SendMessage("SetScale", newScale);
            }
        }
    }
    
    private void SetFinalScale ()
    {
        if (ScaleFromZero == true || (ScaleFromSize == true && _beginSizeScale == true))
        {
            // After growing this is the full final size, and after shrinking it is zero; the
            // position returns to the captured corner.
            Vector2 newscale = new Vector2(_finalWidth * (1.0f - _initialScale), _finalHeight * (1.0f - _initialScale));

            _associatedUIComponent.RenderWindow.WindowParams.x = _initialX;
            _associatedUIComponent.RenderWindow.WindowParams.y = _initialY;

            SendMessage("SetScale", newscale);            
        }
    }
    
    private void ComputeScaleX( float transitionTime )
    {
        if( ScaleX == true )
        {
            // Linear and unclamped; the other axis keeps the window's current height.
            float scaleFactor = transitionTime / Duration ;
            Vector2 newScale = new Vector2( ( 1.0f - scaleFactor) * _initialWidth + scaleFactor * _finalWidth , 
                _associatedUIComponent.RenderWindow.WindowParams.height ) ;
            SendMessage( "SetScale" , newScale ) ; 
        }
    }
    
    private void ComputeScaleY( float transitionTime )
    {
        if( ScaleY == true )
        {
            // Linear and unclamped; the other axis keeps the window's current width.
            float scaleFactor = transitionTime / Duration ;
            Vector2 newScale = new Vector2( _associatedUIComponent.RenderWindow.WindowParams.width , 
                ( 1.0f - scaleFactor) * _initialHeight + scaleFactor * _finalHeight );
            SendMessage( "SetScale" , newScale ) ; 
        }
    }
    
    private void SetFinalScaleX ()
    {
        if( ScaleX == true )
        {
            Vector2 newScale = new Vector2( _finalWidth , 
                _associatedUIComponent.RenderWindow.WindowParams.height ) ;
            
            SendMessage( "SetScale" , newScale ) ; 
        }
    }
    
    private void SetFinalScaleY ()
    {
        if( ScaleY == true )
        {
            Vector2 newScale = new Vector2( _associatedUIComponent.RenderWindow.WindowParams.width , 
                _finalHeight );
            SendMessage( "SetScale" , newScale ) ; 
        }
    }
    
    private void ComputeBlink ( float transitionTime )
    {
        if( Blink == true && _colorShiftingSpeed != 0.0f )
        {
            // Follows global Time.time rather than the transition clock, going 0 to 1 and back
            // over twice the speed. E.g. with speed 0.5, times 0.25, 0.5 and 0.75 give 0.5, 1 and
            // 0.5.
            float colorScaleFactor = Mathf.PingPong ( Time.time , _colorShiftingSpeed) / _colorShiftingSpeed ;
            Color newColor = Color.Lerp( _initialColor , _finalColor , colorScaleFactor );
            _associatedUIComponent.SetColor( newColor ) ;
        }
    }
    
    private void SetFinalBlink ()
    {
        if( Blink == true )
        {
            // The blink always ends on the initial colour.
            _associatedUIComponent.SetColor( _initialColor );
        }
    }

}
