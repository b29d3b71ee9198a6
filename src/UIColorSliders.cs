/*
 * Keeps an RGB color edited by three slider callbacks. Each change is shown on an optional child
 * label and sent up the hierarchy as MessageOnClick with the whole Color.
 */
using UnityEngine;

public class UIColorSliders : MonoBehaviour 
{
    public string MessageOnClick;
    protected UILabel _uiDisplayLabel;
    protected Color _color = new Color(1.0f, 1.0f, 1.0f);

    public void Start()
	{
        // The preview label is optional and found by child name; without it, changes are still
        // sent upward.
        Transform colorDisplay = this.transform.FindChild("2_ColorDisplay");
        if (colorDisplay != null)
        {
            _uiDisplayLabel = colorDisplay.GetComponent<UILabel>();
            _uiDisplayLabel.SetColor(_color);
        }
	}

    public void RedColorChanged(float redValue)
    {
        _color.r = redValue;
        SendColorChanged();
    }

    public void GreenColorChanged(float greenValue)
    {
        _color.g = greenValue;
        SendColorChanged();
    }

    public void BlueColorChanged(float blueValue)
    {
        _color.b = blueValue;
        SendColorChanged();
    }

    protected void SendColorChanged()
    {
        if (_uiDisplayLabel != null)
            _uiDisplayLabel.SetColor(_color);

        SendMessageUpwards(MessageOnClick, _color, SendMessageOptions.DontRequireReceiver);        
    }
}
