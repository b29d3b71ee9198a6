/*
 * Shared base for the report windows. Awake finds the title, category, priority, description, text
 * area, scroll container and send button by their child paths, and blocks HUD input while the
 * window exists; OnDisable releases that block. Start hides the priority and abuser controls.
 * Update shows the send button only while the report text is non-empty. The scroll handlers
 * forward Up or Down to the scroll view.
 */
using UnityEngine;
using A2m.Server;


public class UIBaseReport : MonoBehaviour
{
	protected UIText					_titleLabel					= null;
	protected UILabel					_descriptionLabel			= null;
	
	protected UILabel					_categoryLabel				= null;
	protected UILabel					_priorityLabel				= null;
	protected UITextField				_abuserField					= null;
	protected UIScrollViewContainer		_reportTextScrollView		= null;
	protected UITextArea				_reportText					= null;
	protected UIButton					_sendReportButton			= null;
	public GameObject					ScrollView					= null;

	protected UIContainer				_confirmationContainer		= null;
	protected UILabel					_blackBackgroundCC			= null;
	
	protected UILabel					_confirmationLabel			= null;
	
	protected UIButton					_confirmationOK				= null;
	protected UIButton					_confirmationCancel			= null;
	
	protected UIScrollBarsViewedContainer	_UIScrollBarsContainer		= null;
	
	// Use this for initialization
	protected void Awake () 
	{
		_titleLabel = transform.FindChild("02_Title").GetComponent<UIText>();
		
		_categoryLabel = transform.FindChild("03_Category").GetComponent<UILabel>();
		
		_priorityLabel = transform.FindChild("06_Priority").GetComponent<UILabel>();

		_abuserField = transform.FindChild("06_Priority").GetComponent<UITextField>();

		_descriptionLabel = transform.FindChild("09_Description").GetComponent<UILabel>();
		
				
		_UIScrollBarsContainer = transform.FindChild("14_ScrollTextArea").GetComponent<UIScrollBarsViewedContainer>();
		_reportText = transform.FindChild("14_ScrollTextArea/15_TextArea").GetComponent<UITextArea>();
		_reportTextScrollView = ScrollView.GetComponent<UIScrollViewContainer>();		
		_sendReportButton = transform.FindChild("13_SendReport").GetComponent<UIButton>();

		// Passes this instance as the blocker, so the matching BlockInput(false, this) in
		// OnDisable releases the same block.
		GameFlow.HUDWindow.InputController.BlockInput(true, this);
	}

	
	protected void OnDisable()
	{
		// Null-checked so that disabling still completes if the HUD input controller is no longer
		// available.
		if (GameFlow.HUDWindow.InputController != null)
		{
			GameFlow.HUDWindow.InputController.BlockInput(false, this);
		}
	}
	// Use this for initialization
	protected void Start ()
	{
		_priorityLabel.SetDisplay(false);
		_abuserField.SetDisplay(false);
	}
	
	//***********************************************
	//Handle text scroll up
	//***********************************************
	private void OnScrollUp()
	{
		_reportTextScrollView.BroadcastMessage("ScrollButton", "Up");
	}
	public void OnScrollDown()
	{

	    // Measures the whole report text wrapped at the text area's width. A Down scroll is sent
	    // only when that height reaches the container's visible height; for example, text 120 high
	    // in a container 140 high does nothing.
	    float totalHeight = (float)_reportText.Style.CalcHeight(new GUIContent(_reportText.GetText()), _reportText.RenderWindow.WindowParams.width);
		
		if (totalHeight >= _UIScrollBarsContainer.RenderWindow.WindowParams.height)
		{
			_reportTextScrollView.BroadcastMessage("ScrollButton", "Down");
		}
	}	

	protected virtual void Update()
	{
		// Re-evaluated every frame, so the button appears as soon as one character is typed and
		// hides again when the text is cleared.
		_sendReportButton.SetDisplay(_reportText.GetText().Length > 0);
	}
}
