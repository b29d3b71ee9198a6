/*
 * Colors a lowercase chat entry by whether a word check accepts it. Update forces the text to
 * lowercase and strips newlines every frame. A Jump press asks GameFlow.CrispManager to check the
 * text against the PRIVATE whitelist when the chat log is on private messaging, and against PUBLIC
 * otherwise. CheckValidEntry asks the same but sets _sendingTest, so CrispAnswer, besides coloring
 * the text black or red, flashes on rejection and reports the verdict to the chat log's
 * ValidationAnswer. An Erase press resets the text to valid black.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/TextFields/UICrispTextField")]
public class UICrispTextField : UITextField {
	private bool _flashText;
	private float _flashStartTime;
	/// <summary>
	/// True between CheckValidEntry and the next CrispAnswer; a Jump or Erase press clears it, so
	/// that answer only recolors the text.
	/// </summary>
	private bool _sendingTest;
	private UIChatLog _chatLog;
	
	private bool _textValid = true;
	
	public override void Awake() {
		base.Awake ();
		Style.normal.textColor = Color.black;
	}
	
	public override void Start() {
		_chatLog = GameFlow.HUDWindow.Chat.Menu.GetComponent<UIChatLog>();
	}
	
	public void CheckValidEntry () {
		_sendingTest = true;
		CrispDefines.WhiteListTypes type = CrispDefines.WhiteListTypes.PUBLIC;
		if( _chatLog.GetCurrentChannel() == A2m.Server.CannedChatChannel.PRIVATE_MESSAGING)
		{
			type = CrispDefines.WhiteListTypes.PRIVATE;
		}
		
		GameFlow.CrispManager.AsyncCheckWord(Text.ToLower(), type, this);
	}
	
	public override void Update () {
		base.Update();
		
		Text = Text.ToLower();
		
		if(GameFlow.HUDWindow.InputController.HasBeenPressed("Jump")) {
			_sendingTest = false;
			
				CrispDefines.WhiteListTypes type = CrispDefines.WhiteListTypes.PUBLIC;
				if( _chatLog.GetCurrentChannel() == A2m.Server.CannedChatChannel.PRIVATE_MESSAGING)
				{
					type = CrispDefines.WhiteListTypes.PRIVATE;
				}
			
				GameFlow.CrispManager.AsyncCheckWord(Text.ToLower(),type,this);	
		}
		
		// reset text color
		if(GameFlow.HUDWindow.InputController.HasBeenPressed("Erase")){
			_textValid = true;
			_sendingTest = false;
			Style.normal.textColor = Color.black;
		}
		
		if (_flashText) {
			// show error color for a while then back
			if (Time.time - _flashStartTime < 0.5f) {
				// Control swings from 0 to 1 and back every half second, e.g. Time.time 0.1 gives
				// 0.4, blending red toward black; once 0.5 s have passed the text stays red.
				float control = Mathf.PingPong(Time.time, 0.25f) / 0.25f;
				Style.normal.textColor = Color.Lerp(Color.red, Color.black, control);
			} else {
				Style.normal.textColor = Color.red;
				_flashText = false;
			}
		}
		
		if(Text.Contains("\n")) {
			Text = Text.Replace("\n",string.Empty);	
		}
	}
	
	public void CrispAnswer(string resultText, bool valid)
	{
		GameFlow.Log("CrispAnswer !!!! "+resultText+" "+valid);
		Color color = Color.black;
		
		if(!valid)
		{
			color = Color.red;
		}
		
		_textValid = valid;
		Style.normal.textColor = color;
		
		if(_sendingTest)
		{
			_sendingTest = false;
			if(!_textValid){
				_flashText = true;
				_flashStartTime = Time.time;
			}
			
			_chatLog.ValidationAnswer(_textValid);		
		}
	}	
}
