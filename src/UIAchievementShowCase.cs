/*
 * Configures the medal showcase for either the local player or another player, requests that
 * player's achievement data, and arranges the header labels to suit. Start opens the loading
 * timer. _isLocalPlayer, set by either setup method, decides whether QuitMenu reopens the
 * achievement window.
 */
using UnityEngine;

public class UIAchievementShowCase : MonoBehaviour 
{
	
	/// <summary>
	/// These y positions are applied to both the hero score label and the exit button, one for each
	/// player kind.
	/// </summary>
	private const float HERO_SCORE_LABEL_Y_POS_FOR_LOCAL_PLAYER = 10f;
	private const float HERO_SCORE_LABEL_Y_POS_FOR_REMOTE_PLAYER = 16f;
	
	public UIAchievementShowCaseGrid AchievementShowCaseGrid;

	public UIButton BackButton;

	public UIButton ExitButton;

	public UITexture PlayerIconSnapShot;
	public UILabel SnapShotBackground;
	public UILabel BackgroundLabel;

	public UILabel HeroScoreLabel;
	public UILabel CharacterNameLabel;
	public UILabel TitleLabel;
	public UILabel PlayerLevelLabel;

	public AchievementIconStatus BackgroundTextureToggle;
	
	private bool _isLocalPlayer = false;

	// Use this for initialization
	private void Start()
	{
		GameFlow.HUDWindow.OpenLoadingTimer(true);
	}
	
	public void GetAchievementDataForLocalPlayer()
	{
		_isLocalPlayer = true;
		BackButton.SetDisplay(true);
		// The proxy flag is set before the data request is made.
		GameFlow.AchievementProxy.IsDataForLocalPlayer = true;
		GameFlow.AchievementCharacterJson.GetPreviousSessionCharacterAchievementData();
		BackgroundLabel.Style.normal.background = BackgroundTextureToggle.IconActive;
		BackButton.SetDisplay(true);
		PlayerIconSnapShot.SetDisplay(false);
		CharacterNameLabel.SetText(string.Empty);
		TitleLabel.SetText(string.Empty);
		PlayerLevelLabel.SetDisplay(false);
		SnapShotBackground.SetDisplay(false);
		// The local view hides the snapshot, name and level, and moves the score label and exit
		// button to the local y.
		HeroScoreLabel.SetPosition(HeroScoreLabel.GetPosition().x, HERO_SCORE_LABEL_Y_POS_FOR_LOCAL_PLAYER);
		ExitButton.SetPosition(ExitButton.GetPosition().x, HERO_SCORE_LABEL_Y_POS_FOR_LOCAL_PLAYER);
	}
	
	public void GetAchievementDataForPlayer(string uuid, int characterId, string name, int playerLevel)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("uuid : " + uuid + " characterId : " + characterId);
		}
		
		// A null or empty uuid is treated as the local player and runs the local setup instead.
		if (string.IsNullOrEmpty(uuid))
		{
			BackButton.SetDisplay(true);
			_isLocalPlayer = true;
			GetAchievementDataForLocalPlayer();
		}
		else
		{
			BackButton.SetDisplay(false);
			_isLocalPlayer = false;
			GameFlow.AchievementProxy.IsDataForLocalPlayer = false;
			// The remote request passes both uuid and characterId. The header then shows the given
			// name and level along with a snapshot icon.
			GameFlow.AchievementCharacterJson.GetPreviousSessionCharacterAchievementData(uuid, characterId);	
			BackgroundLabel.Style.normal.background = BackgroundTextureToggle.IconInActive;
			BackButton.SetDisplay(false);
			SnapShotBackground.SetDisplay(true);
			PlayerIconSnapShot.SetDisplay(true);
			CharacterNameLabel.SetText(name);
			TitleLabel.SetText(string.Empty);
			PlayerLevelLabel.SetDisplay(true);
			PlayerLevelLabel.SetText(playerLevel.ToString());
			HeroScoreLabel.SetPosition(HeroScoreLabel.GetPosition().x, HERO_SCORE_LABEL_Y_POS_FOR_REMOTE_PLAYER);
			ExitButton.SetPosition(ExitButton.GetPosition().x, HERO_SCORE_LABEL_Y_POS_FOR_REMOTE_PLAYER);
		}
	}

	public void UpdateHeroScoreLabel(int heroScore)
	{
		HeroScoreLabel.SetText("Medal Points: " + heroScore.ToString());
	}
	
	public void DisplayAchievementWindow()
	{
		GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.AchievementWindow);
	}

	public void QuitMenu()
	{
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AchievementShowCase);
		
		// Only the local player's view returns to the achievement window; a remote player's
		// showcase simply closes.
		if (_isLocalPlayer)
		{
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.AchievementWindow);
		}
	}
}
