/*
 * Mail text field that starts out not editable, becomes editable on a click inside it, and strips
 * newlines and over-length input.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Mail/UIMailTextField")]
public class UIMailTextField : UITextField {

    public override void Start() {
        base.Start();
        this._enabled = false;
        this._needUpdate = true;
    }
	
    private void BlockPlayerInput(bool block) {
        if (GameFlow.Player != null) {
			InputController inputController = GameFlow.Player.GetComponent<InputController>();
			inputController.BlockInput(block, this);
        }
    }
	
	public void OnLeftClickUp(object clickInside) {
		bool clickedInside = (bool)clickInside;
		_enabled = clickedInside;
		_needUpdate = true;
		
		// Blocks the player's input while editing and releases it on a click outside; this is
		// skipped while the component is disabled.
		if(enabled)
			BlockPlayerInput(clickedInside);
    }
	
	protected override void OnTextChange(string oldText) {
		//Prevent newline input
		if(Text.EndsWith("\n"))
			Text = Text.Substring(0, Text.Length - 1);
		
		//Prevent expansion of text
		if(Text.Length == MaxTextLength) 
			Text = Text.Substring(0,MaxTextLength-1);

	}
}
