/*
 * Floats a signed number above a world transform: it rises while fully shown for two seconds, then
 * fades out over one second. InitializeUI sets the text, the color and the vertical offset for the
 * stat type and restarts the timer. Update advances the rise and the fade, then projects the
 * position through the scene camera into the 800×600 GUI space. It hides the label whenever the
 * point is outside the follow camera's view.
 */
using UnityEngine;

// Class for drawing a UI Label
[AddComponentMenu("UI/Components/Labels/Others/UIOverheadStats")]
public class UIOverheadStats : MonoBehaviour
{
	private float 		_upOffset = 0f;
	private float 		_rightOffset = 0f;
	private float 		_lifeDuration = 2f;
	private float 		_fadeDuration = 1f;
	
	private Vector3 		_visualPosition;
	/// <summary>
	/// World units per second added to the up offset.
	/// </summary>
	private float 		_upSpeed = 1;
	private float 		_updateTime;
	private bool 		_alive;
	private UILabel 		_uiLabel;
	private Transform 	_attachTo;
	
	private void Awake()
	{
		_uiLabel = GetComponent< UILabel >();
	}
	
	public void InitializeUI( Transform attachTo, OverheadStatsDefines.OverheadStatsTypes statsType, int stats, float upOffset
		, float rightOffset )
	{
		_attachTo = attachTo;
		
		_updateTime = 0;
		_upOffset = upOffset;
		_rightOffset = rightOffset;
		_alive = true;
		if ( stats > 0 )
		{
			// Positive values get a "+"; zero and negative values print as they are.
			_uiLabel.Content.text = "+" + stats.ToString( );
		}
		else
		{
			_uiLabel.Content.text = stats.ToString();
		}
		switch( statsType )
		{
		case 	OverheadStatsDefines.OverheadStatsTypes.OverheadStats_Health:
			_upOffset += .4f;
			{
				if ( stats > 0 )
				{
					_uiLabel.Style.normal.textColor = Color.green;
				}
				else
				{
					_uiLabel.Style.normal.textColor = Color.red;
				}
				break;
			}
		case 	OverheadStatsDefines.OverheadStatsTypes.OverheadStats_Pet:
			_upOffset += 1f;
			_uiLabel.Style.normal.textColor = new Color(0.52f, 0.11f, 0.925f);
			break;
		case 	OverheadStatsDefines.OverheadStatsTypes.OverheadStats_Reputation:
			_uiLabel.Style.normal.textColor = Color.blue;
			break;
		case 	OverheadStatsDefines.OverheadStatsTypes.OverheadStats_Banana:
			_uiLabel.Style.normal.textColor = Color.yellow;
			break;
		}
	}
	
	void Update()
	{
		if (! _alive )
		{
			return;
		}
		
		Color label_color = _uiLabel.Style.normal.textColor;
		_upOffset += _upSpeed * Time.deltaTime;
		
		_updateTime += Time.deltaTime;
		
		if ( _updateTime > _lifeDuration )
		{
			// Linear fade: at 2.5 s alpha is (2 + 1 - 2.5) / 1 = 0.5. Past 3 s the label is hidden
			// and Update does nothing until InitializeUI runs again.
			label_color.a = (_lifeDuration + _fadeDuration - _updateTime) / _fadeDuration;
		
			if ( _updateTime > _lifeDuration + _fadeDuration )
			{
				label_color.a = 0f;
				
				_alive = false;
				
				_uiLabel.SetDisplay( false );
				return;
			}
		}
		
		_uiLabel.Style.normal.textColor = label_color;
		
		if ( GameFlow.GameMode == GameFlow.GameModes.Normal || GameFlow.GameMode == GameFlow.GameModes.DebugError )
		{
			if ( GameFlow.SceneCamera != null && GameFlow.CameraManager != null )
			{
				bool is_in_fov = GameFlow.CameraManager.GetFollowCam( ).InCamFOV( _visualPosition );
			
				// The anchor is read only while the label is hidden, so once shown the label stays
				// at that point instead of following the transform.
				if ( _attachTo != null && !_uiLabel.GetDisplay( ) )
				{
					_visualPosition = _attachTo.position;
				}
				
				_uiLabel.SetDisplay( is_in_fov );
				if ( is_in_fov )
				{
					Vector3 screen_pos = GameFlow.SceneCamera.WorldToScreenPoint( new Vector3( _visualPosition.x + _rightOffset, _visualPosition.y + _upOffset, _visualPosition.z ));
					
					screen_pos.x = screen_pos.x * ( 800f / Screen.width ) ;
					screen_pos.y = screen_pos.y * ( 600f / Screen.height );
					
					_uiLabel.RenderWindow.WindowParams.x = screen_pos.x - _uiLabel.RenderWindow.WindowParams.width / 2f;
					// Screen y grows upward while GUI y grows downward, so y is flipped against
					// the 600 reference height; x centers the label on the point.
					_uiLabel.RenderWindow.WindowParams.y = 600f - ( screen_pos.y + _uiLabel.RenderWindow.WindowParams.height / 1.8f);
				}
			}
		}
	}
}
