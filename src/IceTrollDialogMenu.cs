/*
 * Shows a dialog box in one of three modes, switching which title and icon children of the
 * container are visible.
 */
using UnityEngine;
public class IceTrollDialogMenu : MonoBehaviour
{
	public enum DialogMenuMode
	{
		Boss,
		Companion,
		None
	}
	private UILabel _iconLabel;
	private UIContainer _mainContainer;
	private UILabel _displayedText;
	private UILabel _chameleonTitleLabel;
	private UITitle _bossTitle;
	/// <summary>
	/// Children are found by the names Text, BossTitle, ChameleonTitle and Icon; a missing child
	/// makes Start throw.
	/// </summary>
	private void Start()
	{
		this._mainContainer = base.transform.GetComponent<UIContainer>();
		this._displayedText = base.transform.FindChild("Text").GetComponent<UILabel>();
		this._bossTitle = base.transform.FindChild("BossTitle").GetComponent<UITitle>();
		this._chameleonTitleLabel = base.transform.FindChild("ChameleonTitle").GetComponent<UILabel>();
		this._iconLabel = base.transform.FindChild("Icon").GetComponent<UILabel>();
	}
	public void DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode dmm, string titleText, string dalogText)
	{
		// Text and title are set in every mode, even None, where the whole container is hidden.
		this._displayedText.SetText(dalogText);
		this._bossTitle.SetText(titleText);
		switch (dmm)
		{
		case IceTrollDialogMenu.DialogMenuMode.Boss:
			this._chameleonTitleLabel.SetDisplay(false);
			this._bossTitle.SetDisplay(true);
			this._iconLabel.SetDisplay(true);
			this._mainContainer.SetDisplay(true);
			break;
		case IceTrollDialogMenu.DialogMenuMode.Companion:
			// Companion mode shows the chameleon title label, while titleText still goes only to
			// the hidden boss title.
			this._chameleonTitleLabel.SetDisplay(true);
			this._bossTitle.SetDisplay(false);
			this._iconLabel.SetDisplay(false);
			this._mainContainer.SetDisplay(true);
			break;
		case IceTrollDialogMenu.DialogMenuMode.None:
		default:
			this._chameleonTitleLabel.SetDisplay(false);
			this._bossTitle.SetDisplay(false);
			this._iconLabel.SetDisplay(false);
			this._mainContainer.SetDisplay(false);
			break;
		}
	}
}
