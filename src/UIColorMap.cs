/*
 * Turns a mouse drag over its UI component into a color and sends it upward under the configured
 * message name. OnGUI maps the mouse to a 0..1 position inside the component's window.
 * SetColorOnMap turns the horizontal ratio into a hue blend and the vertical one into brightness
 * or grey.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIColorMap")]
public class UIColorMap : MonoBehaviour 
{
    private UIBaseComponent _associatedUIComponent;
    /// <summary>
    /// Set only by a press inside the component and cleared on release, so a drag that starts
    /// elsewhere never changes the color.
    /// </summary>
    private bool _moveInColorMap = false;

    public string	MsgOnColorChange = string.Empty;
    private Color	_color = Color.white;

    // Property for getting the color chosen from this map
    public Color ColorOnMap
    {
        get { return _color; }
    }

	void Start () 
	{
        _associatedUIComponent = GetComponent<UIBaseComponent>();
	}

    /// ------------------------------------------------------------------------------------------------
    /// <summary>
    /// Function called for catching the UI inputs
    /// </summary>
    /// ------------------------------------------------------------------------------------------------    
    void OnGUI()
    {
        // If hidden then nothing has to be done
        if (!_associatedUIComponent.GetDisplay())
            return;

        // Flips Unity's bottom-up mouse y to the GUI's top-down axis, then scales to 800 by 600 so
        // it matches the window coordinates compared below.
        Vector2 guiPosition = GUIUtility.ScreenToGUIPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        guiPosition.x = guiPosition.x * (800f / Screen.width);
        guiPosition.y = guiPosition.y * (600f / Screen.height);

        // If the mouse is in one of the button
        if (_associatedUIComponent.MouseInsideUI)
        {
            bool mouseDown = Input.GetMouseButtonDown(0);
            if (mouseDown)
            {
                _moveInColorMap = true;
            }
            else if (Input.GetMouseButton(0) && _moveInColorMap)
            {
                float ratioX = 0f;
                float ratioY = 0f;
                // A zero width or height leaves the ratio at 0 instead of dividing by zero.
                if (_associatedUIComponent.RenderWindow.WindowParams.width != 0)
                {
                    ratioX = (guiPosition.x - (_associatedUIComponent.RenderWindow.WindowParams.x + _associatedUIComponent.ParentedWindowPos.x)) / _associatedUIComponent.RenderWindow.WindowParams.width;
                }
                if (_associatedUIComponent.RenderWindow.WindowParams.height != 0)
                {
                    ratioY = (guiPosition.y - (_associatedUIComponent.RenderWindow.WindowParams.y + _associatedUIComponent.ParentedWindowPos.y)) / _associatedUIComponent.RenderWindow.WindowParams.height;
                }
                SetColorOnMap(ratioX, ratioY);
            }
        }
        // If we are not pressing the left mouse button anymore
        if (!Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0))
        {
            _moveInColorMap = false;
        }
    }

    private void SetColorOnMap(float ratioX, float ratioY)
    {
        float incrementRateR = 0f;
        float incrementRateG = 0f;
        float incrementRateB = 0f;

        // Sections[0][1]
        if (ratioX <= 0.3333f)
        {
            // Each third of the width fades one channel into the next: at ratioX 0.1, R = (0.3333
            // - 0.1) / 0.3333 ≈ 0.7 and G ≈ 0.3.
            incrementRateR = (0.3333f - ratioX)/0.3333f;
            incrementRateG = 1f - incrementRateR;
        }
        // Sections[1][2]
        else if (ratioX <= 0.6666f)
        {
            incrementRateG = (0.6666f - ratioX) / 0.3333f;
            incrementRateB = 1f - incrementRateG;
        }
        // Sections[2][0]
        else
        {
            incrementRateB = (1f - ratioX) / 0.3333f;
            incrementRateR = 1f - incrementRateB;
        }
        // From [Upper]->[Mid]->[Lower]
        if (ratioY <= 0.6666f)
        {
            // The upper two thirds darken the hue going down: ratioY 0 keeps it, 0.3333 halves it,
            // and 0.6666 gives black.
            float tempLightnessFactor = (0.6666f - ratioY)/0.6666f;
            incrementRateR *= tempLightnessFactor;
            incrementRateG *= tempLightnessFactor;
            incrementRateB *= tempLightnessFactor;
        }
        // Mid->Lower
        else
        {
            // The lower third drops the hue for a grey rising from black to white: ratioY 0.8333
            // gives 0.5, and 1 gives 1.
            float tempGreyish = 1f - (1f - ratioY)/0.3333f;
            incrementRateR = tempGreyish;
            incrementRateG = tempGreyish;
            incrementRateB = tempGreyish;
        }
        _color.r = Mathf.Clamp(incrementRateR,0f,1f);
        _color.g = Mathf.Clamp(incrementRateG,0f,1f);
        _color.b = Mathf.Clamp(incrementRateB,0f,1f);

        // Send the value to the color picking object
        if (MsgOnColorChange != string.Empty)
        {
            // DontRequireReceiver avoids an error when no ancestor handles the message.
            SendMessageUpwards(MsgOnColorChange, _color, SendMessageOptions.DontRequireReceiver);
        }
    }
}
