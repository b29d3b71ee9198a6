/*
 * Shows the end-of-match results panel for a pet arena battle and animates the reward totals
 * counting up. InitTotals must run first: it snapshots the player's reputation, cash and battle
 * points as the starting totals and subscribes to achievement progress. InitPetResultsUI then
 * picks the background and reward layout from win, surrender and AI-or-PvP, fills the labels,
 * stacks up to three hint bubbles and starts the count-up. Update advances one counter step per
 * tick interval, and OnAchievementProgressUpdate can arrive at any time to store or show the best
 * medal progress.
 */
using UnityEngine;
using A2m.Server;

using UnityEngine.SceneManagement;

public class UIPetBattleResults : MonoBehaviour 
{

	/// <summary>
	/// Backgrounds by outcome: 0 for a win, 1 for a loss, 2 for a PvP surrender.
	/// </summary>
	public Texture2D[] ResultsBG;

	public UIContainer _petResultsUIBackground;
	public UIContainer _petResultsUISurrenderBackground;
	public UIButton _petResultsUIGoHomeButton;
	public UILabel _petResultsUIRecord;

	public UIContainer _petResultsUIRewardBanana;
	public UIContainer _petResultsUIRewardBanBackgroundPvP;
	public UIContainer _petResultsUIRewardBanBackgroundAi;
	public UIContainer _petResultsUIAiSurrender;
	public UILabel _petResultsUIRewardBanBananas;
	public UILabel _petResultsUIRewardBanXP;
	public UILabel _petResultsUIRewardBanBP;
	public UILabel _petResultsUIRewardBanTrophy;
	public UILabel _petResultsUIRewardBanBananasTotal;
	public UILabel _petResultsUIRewardBanXPTotal;
	public UILabel _petResultsUIRewardBanBPTotal;
	public UILabel _petResultsUIRewardBanTrophyTotal;

	public UIContainer _petResultsUIRewardEgg;
	public UIContainer _petResultsUIRewardEggEgg;
	public UILabel _petResultsUIRewardEggXP;
	public UILabel _petResultsUIRewardEggBP;
	public UILabel _petResultsUIRewardEggTrophy;
	public UILabel _petResultsUIRewardEggXPTotal;
	public UILabel _petResultsUIRewardEggBPTotal;
	public UILabel _petResultsUIRewardEggTrophyTotal;

	public UIContainer _resultsUILeaderboardsBubble;
	public UILabel _resultsUILeaderboardsArrowIcon;
	public UILabel _resultsUILeaderboardsBG;
	public UILabel _resultsUILeaderboardsIcon;
	public UILabel _resultsUILeaderboardsText1;
	public UILabel _resultsUILeaderboardsText2;
	public UILabel _resultsUILeaderboardsTrophyIcon;
	public UILabel _resultsUILeaderboardsTrophyNum;

	public UIContainer _resultsUIPetBubble;
	public UILabel _resultsUIPetText1;

	public UIContainer _resultsUIMedalsBubble;
	public UILabel _resultsUIMedalsText2;
	public UILabel _resultsUIMedalsProgressBar;

	/// <summary>
	/// Vertical positions for the hint bubbles by slot; this class reads indexes 0 to 2.
	/// </summary>
	public float[] _resultsBubblesPositions;
	/// <summary>
	/// Arrow textures for the leaderboard bubble: 0 for a trophy gain, 1 for a loss.
	/// </summary>
	public Texture2D[] leaderboardArrows;

	/// <summary>
	/// Full progress bar width captured in Awake; the shown width is this times the medal fraction.
	/// </summary>
	private float _savedProgressBarWidth;

	/// <summary>
	/// Totals before this battle's rewards; the count-up shows each one plus its running current
	/// value.
	/// </summary>
	private int totalXP;
	private int totalBananas;
	private int totalBP;
	private int totalTrophy;
	private int currentXP;
	private int currentBananas;
	private int currentBP;
	private int currentTrophy;

	/// <summary>
	/// Reward amounts each counter runs up to.
	/// </summary>
	private int _bpTickUp;
	private int _trophyTickUp;
	private int _xpTickUp;
	private int _bananasTickUp;
	/// <summary>
	/// Picks which labels Update ticks: egg layout (BP, trophies, XP) or banana layout (those plus
	/// bananas).
	/// </summary>
	private bool _petEggBGTickUp;
	/// <summary>
	/// Time.time of the last count-up step.
	/// </summary>
	private float checkTime;

	private bool _medalSet;
	private bool _resultsScreenShowing;
	private float _medalPercentage;
	/// <summary>
	/// Slot where a medal arriving later is placed; -1 means the generic pet hint holds slot 1 and
	/// must be hidden first.
	/// </summary>
	private int _medalIndex;

	/// <summary>
	/// Button position for every outcome except an AI surrender.
	/// </summary>
	public Vector2 _homeButtonNonSurrenderPos = Vector2.zero;
	private Vector2 _homeButtonPos = Vector2.zero;

	public string TICK_SOUND = "OnRoll";
	public string TICK_SOUND_DONE = "OnRollDone";

	/// <summary>
	/// Counter that Update is advancing; -1 stops the count-up, and any index past the last counter
	/// plays the finishing sounds.
	/// </summary>
	private int _indexTickUp = -1;
	private string _medalName = string.Empty;
	private string _currentEndgameUISound = string.Empty;

	/// <summary>
	/// Seconds between steps and the amount each step adds. A reward of 25 shows +0, then +10, then
	/// +25, because the step that reaches 30 writes the exact final value in the same frame.
	/// </summary>
	private static float RACK_UP_TICK_TIME = 0.15f;
	private static int TOTAL_TICK_RATE = 10;

	private void Awake()
	{
		// Stores the button's layout position before InitPetResultsUI can move it; an AI surrender
		// restores it.
		_homeButtonPos.x = _petResultsUIGoHomeButton.RenderWindow.WindowParams.x;
		_homeButtonPos.y = _petResultsUIGoHomeButton.RenderWindow.WindowParams.y;
		_savedProgressBarWidth = _resultsUIMedalsProgressBar.RenderWindow.WindowParams.width;
	}

	public void InitTotals()
	{
		// InitPetResultsUI shows these as starting totals, so this must run before it; totalTrophy
		// is set there from the values passed in.
		CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
		totalXP = character.getReputation();
		totalBananas = character.Cash;
		totalBP = GameGlobals.GetTotalBattlePointsOwnedByPlayer();
		_resultsScreenShowing = false;
		// From here on, achievement updates feed the medal bubble, even before the results screen
		// is showing.
		GameGlobals.AchievementsHandler.OnAchievementProgressUpdate += new AchievementsHandler.OnAchievementProgressUpdateDelegate(OnAchievementProgressUpdate);
	}

	public void InitPetResultsUI(bool winner, int wins, int losses, bool surrendered, int petEggItemId, int bananas, int xp, int bp, int trophy, int totTrophy)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("InitPetResultsUI: winner=" + winner + ", wins=" + wins + ", losses=" + losses + ", surrendered=" + surrendered + ", petEggItemId=" + petEggItemId + ", bananas=" + bananas + ", xp=" + xp + ", bp=" + bp + ", trophy=" + trophy);
		}

		// An AI surrender keeps the button at the position saved in Awake; every other outcome
		// moves it to _homeButtonNonSurrenderPos.
		if (surrendered && GameGlobals.PetBattleArena.IsAIBattle)
		{
			_petResultsUIGoHomeButton.RenderWindow.WindowParams.x = _homeButtonPos.x;
			_petResultsUIGoHomeButton.RenderWindow.WindowParams.y = _homeButtonPos.y;
		}
		else
		{
			_petResultsUIGoHomeButton.RenderWindow.WindowParams.x = _homeButtonNonSurrenderPos.x;
			_petResultsUIGoHomeButton.RenderWindow.WindowParams.y = _homeButtonNonSurrenderPos.y;
		}

		GameFlow.HUDWindow.PlayUISound("OnOpenMenu");
		LocalPlayerSessionRegister.GetInstance().RecordNumberOfVisitsInLevel(GameFlow.InfoLevel.Name);

		if (winner)
		{
			GameGlobals.PetBattleArena.PlayEmote("VictoryLevelUp");
			GameGlobals.PetBattleArena.PlayEmoteOnAI("Cheer");
			_currentEndgameUISound = "PetArenaWinnerSound";
			GameGlobals.PetBattleArena.ShowWinningPetVFX();
		}
		else
		{
			GameGlobals.PetBattleArena.PlayEmote("Cry");
			GameGlobals.PetBattleArena.PlayEmoteOnAI("Sad");
			_currentEndgameUISound = "PetArenaLoserSound";
		}

		// A win uses ResultsBG[0], a loss without surrender ResultsBG[1] and a PvP surrender
		// ResultsBG[2]; an AI surrender shows the separate surrender container instead.
		if (winner)
		{
			_petResultsUIBackground.ChangeNormalBackground(ResultsBG[0]);
			_petResultsUISurrenderBackground.SetDisplay(false);
			_petResultsUIBackground.SetDisplay(true);
		}
		else if (surrendered)
		{
			if (GameGlobals.PetBattleArena.IsAIBattle)
			{
				_petResultsUISurrenderBackground.SetDisplay(true);
				_petResultsUIBackground.SetDisplay(false);
			}
			else
			{
				_petResultsUIBackground.ChangeNormalBackground(ResultsBG[2]);
				_petResultsUISurrenderBackground.SetDisplay(false);
				_petResultsUIBackground.SetDisplay(true);
			}
		}
		else
		{
			_petResultsUIBackground.ChangeNormalBackground(ResultsBG[1]);
			_petResultsUISurrenderBackground.SetDisplay(false);
			_petResultsUIBackground.SetDisplay(true);
		}

		_petResultsUIRewardEgg.SetDisplay(false);
		_petResultsUIRewardBanana.SetDisplay(false);
		_petResultsUIAiSurrender.SetDisplay(false);

		bool eggReward = false;

		if (!GameGlobals.PetBattleArena.IsAIBattle)
		{
			_petResultsUIRecord.SetText("PvP Total: " + wins + " Wins");

			// A nonzero egg id picks the egg layout. Bananas are zeroed so no banana counter runs,
			// and the trophy start is the new total minus this battle's change: totTrophy 120 and
			// trophy 15 shows 105 counting up to 120.
			if (petEggItemId != 0)
			{
				ItemDescription eggItem = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(petEggItemId);
				_petResultsUIRewardEgg.SetDisplay(true);
				_petResultsUIRewardEggEgg.ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(eggItem.PrefabName));
				_petResultsUIRewardEggXP.SetText(xp.ToString());
				_petResultsUIRewardEggBP.SetText(bp.ToString());
				_petResultsUIRewardEggTrophy.SetText(trophy.ToString());
				_petResultsUIRewardEggXPTotal.SetText(totalXP.ToString());
				_petResultsUIRewardEggBPTotal.SetText(totalBP.ToString());
				_petResultsUIRewardEggTrophyTotal.SetText((totTrophy - trophy).ToString());
				totalTrophy = totTrophy - trophy;
				bananas = 0;
				eggReward = true;
			}
			else
			{
				_petResultsUIRewardBanana.SetDisplay(true);
				_petResultsUIRewardBanBackgroundPvP.SetDisplay(true);
				_petResultsUIRewardBanBackgroundAi.SetDisplay(false);
				_petResultsUIRewardBanBananas.SetText(bananas.ToString());
				_petResultsUIRewardBanXP.SetText(xp.ToString());
				_petResultsUIRewardBanBP.SetText(bp.ToString());
				_petResultsUIRewardBanTrophy.SetText(trophy.ToString());
				_petResultsUIRewardBanBananasTotal.SetText(totalBananas.ToString());
				_petResultsUIRewardBanXPTotal.SetText(totalXP.ToString());
				_petResultsUIRewardBanBPTotal.SetText(totalBP.ToString());
				_petResultsUIRewardBanTrophyTotal.SetText((totTrophy - trophy).ToString());
				totalTrophy = totTrophy - trophy;
			}
		}
		else
		{
			_petResultsUIRewardBanBackgroundPvP.SetDisplay(false);
			_petResultsUIRecord.SetDisplay(false);

			if (surrendered)
			{
				_petResultsUIAiSurrender.SetDisplay(true);
			}
			else
			{
				_petResultsUIRewardEgg.SetDisplay(false);
				_petResultsUIRewardBanana.SetDisplay(true);
				_petResultsUIRewardBanBackgroundAi.SetDisplay(true);
				_petResultsUIRewardBanBananas.SetText(bananas.ToString());
				_petResultsUIRewardBanXP.SetText(xp.ToString());
				_petResultsUIRewardBanBP.SetText(bp.ToString());
				// AI battles show no trophy change. The label is blank and trophy is forced to 0,
				// so the start total is totTrophy itself, no trophy count-up runs, and the
				// leaderboard bubble stays hidden.
				_petResultsUIRewardBanTrophy.SetText(string.Empty);
				trophy = 0;
				_petResultsUIRewardBanBananasTotal.SetText(totalBananas.ToString());
				_petResultsUIRewardBanXPTotal.SetText(totalXP.ToString());
				_petResultsUIRewardBanBPTotal.SetText(totalBP.ToString());
				_petResultsUIRewardBanTrophyTotal.SetText((totTrophy - trophy).ToString());
				totalTrophy = totTrophy;
			}
		}

		// An AI surrender ends here with no bubbles and no count-up; _indexTickUp of -1 keeps
		// Update idle.
		if (surrendered && GameGlobals.PetBattleArena.IsAIBattle)
		{
			_resultsUILeaderboardsBubble.SetDisplay(false);
			_resultsUIPetBubble.SetDisplay(false);
			_resultsUIMedalsBubble.SetDisplay(false);
			_petResultsUIGoHomeButton.enabled = true;
			_indexTickUp = -1;
			_resultsScreenShowing = true;
			return;
		}

		// Resets the running counters and starts with BP; setting checkTime now delays the first
		// step by one tick interval.
		currentBP = 0;
		currentTrophy = 0;
		currentXP = 0;
		currentBananas = 0;
		checkTime = Time.time;
		_indexTickUp = 0;
		_bpTickUp = bp;
		_trophyTickUp = trophy;
		_xpTickUp = xp;
		_bananasTickUp = bananas;
		_petEggBGTickUp = eggReward;

		// Shows the trophy change with the gain arrow or the loss arrow; the bubble is hidden when
		// the change is zero.
		if (trophy > 0)
		{
			_resultsUILeaderboardsBubble.SetDisplay(true);
			_resultsUILeaderboardsArrowIcon.ChangeNormalBackground(leaderboardArrows[0]);
			_resultsUILeaderboardsTrophyNum.SetText(trophy.ToString());
		}
		else if (trophy < 0)
		{
			_resultsUILeaderboardsBubble.SetDisplay(true);
			_resultsUILeaderboardsArrowIcon.ChangeNormalBackground(leaderboardArrows[1]);
			_resultsUILeaderboardsTrophyNum.SetText(trophy.ToString());
		}
		else
		{
			_resultsUILeaderboardsBubble.SetDisplay(false);
		}

		bool canLevelUp = false;
		// Checks the player's own pets: Pets when challenger, EnemyPets otherwise. Each item id
		// must be a key in PetBattlePetsDictionary. Any pet with a next tier (not -1) whose
		// required points are at most the pre-reward totalBP triggers the level-up hint.
		for (int petIndex = 0; petIndex < PetBattleArena.PetBattleArenaHUDWindow.NUM_PETS; petIndex++)
		{
			int petItemId = 0;
			if (GameGlobals.PetBattleArena.IsChallenger)
			{
				petItemId = GameGlobals.PetBattleArena.Pets[petIndex].itemDescription.ItemId;
			}
			else
			{
				petItemId = GameGlobals.PetBattleArena.EnemyPets[petIndex].itemDescription.ItemId;
			}

			PetBattlePetsXML.PetBattlePet petData = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[petItemId];
			int pointsNeeded = petData.nextTierBattlePointsNeeded;
			if (pointsNeeded != -1 && pointsNeeded <= totalBP)
			{
				canLevelUp = true;
				break;
			}
		}

		if (canLevelUp)
		{
			_resultsUIPetText1.SetText("LEVEL UP your pets in Pet Masters Cards!");
			_resultsUIPetBubble.SetDisplay(true);
		}
		else
		{
			_resultsUIPetBubble.SetDisplay(false);
		}

		bool showMedal = false;
		float medalPercentage = 0.7f;
		string medalName = "Pet Promoter 3/4";
		if (_medalSet)
		{
			showMedal = true;
			medalPercentage = _medalPercentage;
			medalName = _medalName;
		}

		// Counts bubbles above the medal bubble, so the medal takes the next free slot: with a
		// trophy change and a level-up hint it goes to _resultsBubblesPositions[2].
		int bubbleCount = 0;
		if (trophy != 0)
		{
			bubbleCount++;
		}
		if (canLevelUp)
		{
			bubbleCount++;
		}

		if (showMedal)
		{
			_resultsUIMedalsText2.SetText(medalName);
			_resultsUIMedalsProgressBar.RenderWindow.WindowParams.width = _savedProgressBarWidth * medalPercentage;
			_resultsUIMedalsBubble.RenderWindow.WindowParams.y = _resultsBubblesPositions[bubbleCount];
			_resultsUIMedalsBubble.SetDisplay(true);
			bubbleCount++;
		}
		else
		{
			// With no medal yet, its slot is saved so OnAchievementProgressUpdate can place the
			// bubble later.
			_medalIndex = bubbleCount;
			_resultsUIMedalsBubble.SetDisplay(false);
		}

		// With nothing else to show, the pet bubble is reused at slot 1 with a general hint;
		// _medalIndex -1 tells a later medal update to hide it and take slot 1.
		if (trophy == 0 && !canLevelUp && !showMedal)
		{
			_medalIndex = -1;
			_resultsUIPetBubble.RenderWindow.WindowParams.y = _resultsBubblesPositions[1];
			_resultsUIPetText1.SetText("Earn Pet XP to level up your Pets!");
			_resultsUIPetBubble.SetDisplay(true);
		}
		else if (bubbleCount == 1)
		{
			// When exactly one bubble is shown it moves to slot 1; with more, the leaderboard and
			// pet bubbles keep their layout positions.
			if (trophy != 0)
			{
				_resultsUILeaderboardsBubble.RenderWindow.WindowParams.y = _resultsBubblesPositions[1];
			}
			else if (canLevelUp)
			{
				_resultsUIPetBubble.RenderWindow.WindowParams.y = _resultsBubblesPositions[1];
			}
			else
			{
				_resultsUIMedalsBubble.RenderWindow.WindowParams.y = _resultsBubblesPositions[1];
			}
		}

		_petResultsUIGoHomeButton.enabled = true;
		_resultsScreenShowing = true;
	}

	private void OnAchievementProgressUpdate(string[] args)
	{
		// Needs the static achievement data loaded and at least seven arguments; index 3 is parsed
		// as the achievement id and index 6 as total progress.
		if (GameFlow.AchievementStaticJson.IsDownloadedAndParsed() && args.Length > 6)
		{
			int achievementId = int.Parse(args[3]);
			float progressValue = float.Parse(args[4]);
			int progressStep = int.Parse(args[5]);
			int totalProgress = int.Parse(args[6]);

			Achievement.StaticData.AchievementStaticData staticData = GameFlow.AchievementStaticJson.GetStaticDataOfAchievementId(achievementId);
			AchievementValueObject achievement = GameFlow.AchievementProxy.MergeStaticDataWithCharacterData(staticData, null);
			achievement.TotalProgress = totalProgress;

			// Keeps the medal closest to completion: an update whose fraction is not above the
			// stored one is dropped, so 3/4 replaces 1/2 but 2/4 does not.
			if (_medalSet)
			{
				float percentage = (float)achievement.TotalProgress / achievement.TotalForCompletion;
				if (percentage <= _medalPercentage)
				{
					return;
				}
			}

			_medalSet = true;
			_medalName = achievement.Title + " " + achievement.TotalProgress + "/" + achievement.TotalForCompletion;
			// Casting to float keeps the fraction: 3 of 4 gives 0.75 rather than integer 0.
			_medalPercentage = (float)achievement.TotalProgress / achievement.TotalForCompletion;

			// If the results are already up, the medal bubble appears at once; otherwise
			// InitPetResultsUI uses the stored values when it runs.
			if (_resultsScreenShowing)
			{
				// The generic pet hint holds slot 1 in this case, so it is hidden and the medal
				// takes that slot.
				if (_medalIndex == -1)
				{
					_medalIndex = 1;
					_resultsUIPetBubble.SetDisplay(false);
				}
				_resultsUIMedalsText2.SetText(_medalName);
				_resultsUIMedalsProgressBar.RenderWindow.WindowParams.width = _savedProgressBarWidth * _medalPercentage;
				_resultsUIMedalsBubble.RenderWindow.WindowParams.y = _resultsBubblesPositions[_medalIndex];
				_resultsUIMedalsBubble.SetDisplay(true);
			}
		}
	}

	private void Update()
	{
		// Does nothing when no count-up is running; otherwise moves at most one step per
		// RACK_UP_TICK_TIME.
		if (_indexTickUp <= -1 || Time.time - checkTime <= RACK_UP_TICK_TIME)
		{
			return;
		}

		if (_petEggBGTickUp)
		{
			// The egg layout ticks BP, trophies and XP in that order; the banana layout below adds
			// bananas as a fourth counter.
			switch (_indexTickUp)
			{
				case 0:
					_petResultsUIRewardEggBPTotal.SetText((totalBP + currentBP).ToString());
					currentBP += TOTAL_TICK_RATE;
					GameFlow.HUDWindow.PlayUISound(TICK_SOUND);
					// Once the counter passes the reward, the exact final total is written and the
					// next counter starts on a later tick. A zero or negative reward finishes in
					// one step.
					if (currentBP > _bpTickUp)
					{
						_petResultsUIRewardEggBPTotal.SetText((totalBP + _bpTickUp).ToString());
						_indexTickUp++;
					}
					break;

				case 1:
					_petResultsUIRewardEggTrophyTotal.SetText((totalTrophy + currentTrophy).ToString());
					currentTrophy += TOTAL_TICK_RATE;
					GameFlow.HUDWindow.PlayUISound(TICK_SOUND);
					if (currentTrophy > _trophyTickUp)
					{
						_petResultsUIRewardEggTrophyTotal.SetText((totalTrophy + _trophyTickUp).ToString());
						_indexTickUp++;
					}
					break;

				case 2:
					_petResultsUIRewardEggXPTotal.SetText((totalXP + currentXP).ToString());
					currentXP += TOTAL_TICK_RATE;
					GameFlow.HUDWindow.PlayUISound(TICK_SOUND);
					if (currentXP > _xpTickUp)
					{
						_petResultsUIRewardEggXPTotal.SetText((totalXP + _xpTickUp).ToString());
						_indexTickUp++;
					}
					break;

				// After the last counter, the finish and outcome sounds play once and the count-up
				// stops.
				default:
					GameFlow.HUDWindow.PlayUISound(TICK_SOUND_DONE);
					GameFlow.HUDWindow.PlayUISound(_currentEndgameUISound);
					_indexTickUp = -1;
					break;
			}
		}
		else
		{
			switch (_indexTickUp)
			{
				case 0:
					_petResultsUIRewardBanBPTotal.SetText((totalBP + currentBP).ToString());
					currentBP += TOTAL_TICK_RATE;
					GameFlow.HUDWindow.PlayUISound(TICK_SOUND);
					if (currentBP > _bpTickUp)
					{
						_petResultsUIRewardBanBPTotal.SetText((totalBP + _bpTickUp).ToString());
						_indexTickUp++;
					}
					break;

				case 1:
					_petResultsUIRewardBanTrophyTotal.SetText((totalTrophy + currentTrophy).ToString());
					currentTrophy += TOTAL_TICK_RATE;
					GameFlow.HUDWindow.PlayUISound(TICK_SOUND);
					if (currentTrophy > _trophyTickUp)
					{
						_petResultsUIRewardBanTrophyTotal.SetText((totalTrophy + _trophyTickUp).ToString());
						_indexTickUp++;
					}
					break;

				case 2:
					_petResultsUIRewardBanXPTotal.SetText((totalXP + currentXP).ToString());
					currentXP += TOTAL_TICK_RATE;
					GameFlow.HUDWindow.PlayUISound(TICK_SOUND);
					if (currentXP > _xpTickUp)
					{
						_petResultsUIRewardBanXPTotal.SetText((totalXP + _xpTickUp).ToString());
						_indexTickUp++;
					}
					break;

				case 3:
					_petResultsUIRewardBanBananasTotal.SetText((totalBananas + currentBananas).ToString());
					currentBananas += TOTAL_TICK_RATE;
					GameFlow.HUDWindow.PlayUISound(TICK_SOUND);
					if (currentBananas > _bananasTickUp)
					{
						_petResultsUIRewardBanBananasTotal.SetText((totalBananas + _bananasTickUp).ToString());
						_indexTickUp++;
					}
					break;

				default:
					GameFlow.HUDWindow.PlayUISound(TICK_SOUND_DONE);
					GameFlow.HUDWindow.PlayUISound(_currentEndgameUISound);
					_indexTickUp = -1;
					break;
			}
		}

		// Restarts the interval from this step, so steps stay at least the tick time apart at any
		// frame rate.
		checkTime = Time.time;
	}
}
