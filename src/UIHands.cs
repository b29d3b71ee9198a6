/*
 * Plays a short hand animation in a UI container. Initialize sizes the hand label to one of
 * Textures and remembers who opened it, and ShowHands caches the transition handlers, centers the
 * hand and shows the container. Update then steps a scale animation, holds, and fades the
 * container out; isFinished turns true once that fade ends, and CloseMenu tells the opener through
 * an OnMenuClose message.
 */
using UnityEngine;

public class UIHands :  MonoBehaviour
{
    private UITransitionHandler _leftHandTransition;
    private UITransitionHandler _containerTransition;
    private UILabel _leftHand;
    public Texture2D[] Textures;
    private bool _isFinished = false;
    private int _stepLeft = 0;
    private GameObject _openedByObj;

    // Indexes of Textures named for callers (talking to an NPC passes 0, a trade 2).
    public enum HandsCursorType
    {
        Grab = 1
    }
    
    public bool isFinished {
        get {
            return _isFinished;
        }
    }
    		
    public void ShowHands()
    {
        UIContainer container = GetComponent<UIContainer>();
		_leftHand = GetComponentInChildren<UILabel>();
		_leftHandTransition = _leftHand.GetComponent<UITransitionHandler>();
		_containerTransition = GetComponent<UITransitionHandler>();
		
        // Centers the hand on an 800-pixel-wide layout, so width 200 gives x 300.
        _leftHand.RenderWindow.WindowParams.x = (800 - _leftHand.RenderWindow.WindowParams.width) / 2;

        container.SetDisplay(true);
    }
    public void Initialize(GameObject openedByObj, int textureIndex){
        _openedByObj = openedByObj;
        if(_leftHand == null)
			_leftHand = GetComponentInChildren<UILabel>();
			
		// textureIndex must be a valid index into Textures.
		_leftHand.RenderWindow.WindowParams.height = Textures[textureIndex].height;
        _leftHand.RenderWindow.WindowParams.width = Textures[textureIndex].width;
        _leftHand.Style.normal.background = Textures[textureIndex];
    }
    public void Update(){
        // Update does nothing until ShowHands has cached the transitions.
        if(_leftHandTransition == null)
            return;
            
        // Reset every frame; set true again once the fade-out has ended.
        _isFinished = false;
        if(_stepLeft < 0){
            _isFinished = !_containerTransition.IsInTransition();
            return;
        }
        
        // Steps 0 to 20 each start a new scale pass once the previous one ends, and integer
        // division makes the level step/5, so 0 to 4. Steps 21 to 70 then count one per frame as a
        // hold before the fade.
        if(!_leftHandTransition.IsInTransition() && _stepLeft <= 20){
            UIUtilities.ScaleUIAnimation(_leftHand, _stepLeft/5, 15);
            _stepLeft++;
        }
        else if(_stepLeft > 70){
            
            _containerTransition.Fade = true;
            _containerTransition.Duration = 1;
            _containerTransition.CloseWindowFade = true;
            _containerTransition.SetTransition(false);
            // -1 ends the stepping; later frames only poll the fade.
            _stepLeft = -1;
        }
        else if(_stepLeft > 20){
            _stepLeft++;
        }
    }
    public void CloseMenu() {
        if(_openedByObj != null){
            // DontRequireReceiver keeps an opener without OnMenuClose from raising an error.
            _openedByObj.SendMessage("OnMenuClose", null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
