/*
 * Shows the ZenveLin gift amount, hides the mall button in the newbie zone, and closes its own HUD
 * menu on proceed.
 */
using UnityEngine;
using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/Others/UIZenveLin")]
public class UIZenveLin : MonoBehaviour
{
	/// <summary>
	/// Both properties read through the HUD's UILevelUp on every access, so that object must exist
	/// when Start runs.
	/// </summary>
	protected A2m.Server.LevelUpData LevelUpData { get { return GameFlow.HUDWindow.UILevelUp.LevelUpData; } }

	public int ZenveLinGift { get { return GameFlow.HUDWindow.UILevelUp.ZenveLinGift; } }

	void Start()
	{
		transform.FindChild("NC").GetComponent<UIContainer>().SetDisplay(true);
		transform.FindChild("NC/Price").GetComponent<UILabel>().SetText(ZenveLinGift.ToString());
		if (GameFlow.HUDWindow.PlayerInNewbZone)
			transform.FindChild("GoToMallButton").GetComponent<UIButton>().SetDisplay(false);
	}

	public void ProceedToNextMenu()
	{
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ZenveLin);
	}

    public void Update()
    { }
}
