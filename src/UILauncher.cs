/*
 * Drives a launcher HUD panel that follows a world object on screen, shows a 5-second countdown,
 * mirrors D-pad and jump input on key labels, fills a meter from the attached LauncherController's
 * energy, and rotates an arrow by an angle pushed in through CurrentAngle. ShowCannonUI opens or
 * closes the panel and records the attached transform, and SetParameters must supply an
 * InputController before Update does anything. Each frame Update reads input and repositions the
 * panel, then, unless the "EnterLauncher" animation is playing, eases the meter and rotates the
 * arrow. QuitMenu restores the meter captured in Start and releases every key label.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UILauncher")]
public class UILauncher : MonoBehaviour
{
	public UILabel 					RightArrowLabel;
	public UILabel 					LeftArrowLabel;
	public UILabel					SpacebarLabel;
	public UILabel					BigArrow;
	/// <summary>
	/// Its width as read in Start is the reference for every energy ratio; ShowCannonUI also looks
	/// it up by child path.
	/// </summary>
	[MQ] private UILabel			_meterBack;
	private UIContainer				_cannonContainer;
	private Transform				_launcherMeterAttachTo;
	private UITransitionHandler		_containerTransition;
	private LauncherController		_launcher;
	private InputController			_inputController;
	/// <summary>
	/// Pivot for the arrow rotation, recomputed from BigArrow's window each time the arrow turns.
	/// </summary>
	public Vector2					_arrowPosition;
	private float					_referenceWidth;
	private float					_currentAngle;
	private float					_offsetX;
	private bool 					_showLauncherUI;
	/// <summary>
	/// These flags record whether each arrow label is drawn pressed, so VerifyKey changes it only
	/// when the D-pad state changes.
	/// </summary>
	private bool					_inputRightPressed = false;
	private bool					_inputLeftPressed = false;
	private float					_timeStarted;
	private UILabel					_counter;
	
	private enum InputLauncher
	{
		Right,
		Left,
		Spacebar
	}
	
	public float CurrentAngle
	{
		set { _currentAngle = value; }
	}
	
	private void Start()
	{	
		// The meter's starting width and x are kept so Update can compute ratios against them and
		// QuitMenu can restore them.
		_counter = transform.FindChild("Counter").GetComponent<UILabel>();
		_referenceWidth = _meterBack.RenderWindow.WindowParams.width;
		_offsetX = _meterBack.RenderWindow.WindowParams.x;
	}
	
	private void SetArrowPosition()
	{
		// The pivot x is the arrow's horizontal centre, and y is taken as its height.
		_arrowPosition.x = BigArrow.RenderWindow.WindowParams.x + BigArrow.RenderWindow.WindowParams.width / 2;
		_arrowPosition.y = BigArrow.RenderWindow.WindowParams.height;
	}
	
	private void PositionLauncherContainer()
	{
		Vector3 position = GameFlow.SceneCamera.WorldToScreenPoint(_launcherMeterAttachTo.position);
		// Screen pixels are rescaled to an 800x600 layout; on 1600x1200 a point at (800, 300)
		// becomes (400, 150).
		position.x = position.x * 800 / Screen.width;
		position.y = position.y * 600 / Screen.height;
		
		_cannonContainer.RenderWindow.WindowParams.x = position.x - _cannonContainer.RenderWindow.WindowParams.width / 2;
		// Screen y grows upward while window y grows downward, so y is flipped against 600 and the
		// panel is centred on the point; with the example above and a height of 100 the top edge
		// lands at 400.
		_cannonContainer.RenderWindow.WindowParams.y = 600 - position.y - _cannonContainer.RenderWindow.WindowParams.height / 2;
	}
	
	private void Update()
	{
		if (_showLauncherUI && _inputController != null)
		{
			// Shows whole seconds left out of 5 since ShowCannonUI opened the panel, clamped so it
			// stops at 0.
			_counter.Content.text = Mathf.Clamp(5-((int)(Time.time - _timeStarted)), 0, 5).ToString();
			VerifyKey();
			PositionLauncherContainer();
			// While the entry animation plays, the meter and arrow stay frozen, but the countdown,
			// keys and position keep updating.
			if (GameFlow.Slave.GetComponent<AnimationController>().IsPlaying("EnterLauncher"))
				return;
			
			// The meter shows the used share of energy, so a full launcher gives an empty bar.
			float currentEnergyRatio = 1 - _launcher.EnergyLevel;
			
			// Fonction carré 'C = (v1 - v2) ^2' avec une erreur acceptable 'C <= 0.05 ^2' // 
			if (Mathf.Pow((currentEnergyRatio - (_meterBack.RenderWindow.WindowParams.width / _referenceWidth)), 2) > (0.05f * 0.05f))
			{
				// suivant si v1 > ou < v2 //
				if (((currentEnergyRatio - (_meterBack.RenderWindow.WindowParams.width / _referenceWidth)) > 0))
				{
					// Accroit 4% de la totalité du refWidth jusqu'a l'arrivé à v1 //
					_meterBack.RenderWindow.WindowParams.width += _referenceWidth * 0.04f; 
				}
				else
				{
					// Dégrade 4% de la totalité du refWidth jusqu'a l'arrivé à v1 //
					_meterBack.RenderWindow.WindowParams.width -= _referenceWidth * 0.04f;
				}
			}
			else
			{
				// Within 0.05 the width snaps to the target. With reference 200 and target ratio
				// 0.8, a width of 100 grows by 8 each frame to 156 (ratio 0.78), then snaps to
				// 160.
				_meterBack.RenderWindow.WindowParams.width = currentEnergyRatio * _referenceWidth;
			}
			
			RotateLauncher();
		}
	}
	
	private void RotateLauncher()
	{
		SetArrowPosition();
		// Rotates by the negated angle last set through CurrentAngle.
		BigArrow.RotateAroundPivot(_arrowPosition, -_currentAngle);
	}
	
	public void ShowCannonUI(bool show, Transform attachTo)
	{
		// Components and the meter are looked up on every call, before the early return, so these
		// references are set from the first call on.
		_cannonContainer = gameObject.GetComponent<UIContainer>();
		_containerTransition = gameObject.GetComponent<UITransitionHandler>();
		_meterBack = transform.FindChild("CannonMeter/CannonMeterBack").gameObject.GetComponent<UILabel>();
		
		// Repeated calls with the same state do nothing, so the countdown start time is not reset.
		if (_showLauncherUI == show)
			return;
		
		if (show)
		{
			_showLauncherUI = true;
			_timeStarted = Time.time;
			// Stops any running hide transition so a reopened panel is not faded out by it.
			_containerTransition.StopTransition();
			_launcherMeterAttachTo = attachTo;
			_cannonContainer.SetAlpha(1f);
			_cannonContainer.SetDisplay(true);
			// Update reads EnergyLevel from this controller, so attachTo must carry a
			// LauncherController.
			_launcher = attachTo.gameObject.GetComponent<LauncherController>();
		}
		else
		{			
			// Hiding runs a 0.25 s transition instead of turning display off; the panel stays
			// displayed below while that transition runs.
			_containerTransition.Duration = 0.25f;
			_containerTransition.SetTransition(false);
		}
		
		PositionLauncherContainer();
		_cannonContainer.SetDisplay(true);
	}
	
	public void QuitMenu()
	{
		_showLauncherUI = false;
		_meterBack.RenderWindow.WindowParams.x = _offsetX;
		_meterBack.RenderWindow.WindowParams.width = _referenceWidth;
		_cannonContainer.SetDisplay(false);
		ReleaseKey(InputLauncher.Left);
		ReleaseKey(InputLauncher.Right);
		ReleaseKey(InputLauncher.Spacebar);
	}
	
	public void SetParameters(InputController inputController)
	{
		_inputController = inputController;
	}
	
	private void PressKey(InputLauncher key)
	{
		switch(key)
		{
		case InputLauncher.Left:
			// Pressed labels drop 4 units and turn gray; ReleaseKey sets y back to 0 instead of
			// subtracting, so the resting y is 0.
			LeftArrowLabel.RenderWindow.WindowParams.y += 4;
			LeftArrowLabel.SetColor(Color.gray);
			_inputLeftPressed = true;
			break;
		
		case InputLauncher.Right:
			RightArrowLabel.RenderWindow.WindowParams.y += 4;
			RightArrowLabel.SetColor(Color.gray);
			_inputRightPressed = true;
			break;
		
		case InputLauncher.Spacebar:
			SpacebarLabel.RenderWindow.WindowParams.y += 4;
			SpacebarLabel.SetColor(Color.gray);
			break;
			
		default:
			return;
		}
	}
	
	private void ReleaseKey(InputLauncher key)
	{
		switch(key)
		{
		case InputLauncher.Left:
			LeftArrowLabel.RenderWindow.WindowParams.y = 0;
			LeftArrowLabel.SetColor(Color.white);
			_inputLeftPressed = false;
			break;
			
		case InputLauncher.Right:
			RightArrowLabel.RenderWindow.WindowParams.y = 0;
			RightArrowLabel.SetColor(Color.white);
			_inputRightPressed = false;
			break;
			
		case InputLauncher.Spacebar:
			SpacebarLabel.RenderWindow.WindowParams.y = 0;
			SpacebarLabel.SetColor(Color.white);
			break;
			
		default:
			return;
		}
	}
	
	private void VerifyKey()
	{
		// Jump uses the controller's press and release events, while the D-pad is polled and
		// checked against the pressed flags.
		if (_inputController.HasBeenReleased("Jump"))
			ReleaseKey(InputLauncher.Spacebar);
		if (_inputController.HasBeenPressed("Jump"))
			PressKey(InputLauncher.Spacebar);
		// An x of 0 releases whichever arrow is held; if x flips straight from right to left,
		// right stays drawn pressed until x returns to 0.
		if (_inputController.GetDPad().x == 0 && _inputRightPressed)
			ReleaseKey(InputLauncher.Right);
		if (_inputController.GetDPad().x > 0 && !_inputRightPressed)
			PressKey(InputLauncher.Right);
		if (_inputController.GetDPad().x == 0 && _inputLeftPressed)
			ReleaseKey(InputLauncher.Left);
		if (_inputController.GetDPad().x < 0 && !_inputLeftPressed)
			PressKey(InputLauncher.Left);
	}
}
