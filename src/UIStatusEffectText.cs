/*
 * On Start, copies the HUD's effect icon list into the sibling UIText. RefreshStatusEffectText
 * wraps GetStatusEffectsText in white color markup; that method returns an empty string.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIStatusEffectText")]
public class UIStatusEffectText : MonoBehaviour
{
	private UIText _uiText;

	private void Start()
	{
		this._uiText = base.GetComponent<UIText>();
		// A copy, so icons added to the UIText do not change the HUD's list.
		this._uiText.IconTextures = new System.Collections.Generic.List<Texture>(GameFlow.HUDWindow.EffectIconList);
	}

	private void RefreshStatusEffectText()
	{
		string text = "<color = FFFFFF>" + this.GetStatusEffectsText() + "</color>";
		this._uiText.SetIconXSize(30);
		this._uiText.SetText(text);
	}

	public string GetStatusEffectsText()
	{
		string text = string.Empty;
		return text;
	}
}
