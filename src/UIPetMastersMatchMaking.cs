/*
 * Match-making menu for pet battles. One handler closes it and asks the toaster for a PvP
 * opponent. The other closes it, clears pending notifications and requests an AI opponent at a
 * parsed difficulty.
 */
using UnityEngine;
using System;
using A2m.Server;

public class UIPetMastersMatchMaking : MonoBehaviour
{
    public const Difficulty DIFFICULTY_DEFAULT = Difficulty.MEDIUM;

    private const string DIFFICULTY_EASY = "Easy";
    private const string DIFFICULTY_MEDIUM = "Medium";
    private const string DIFFICULTY_HARD = "Hard";


    public void OnPlayPvP()
    {
        Close();
        GameFlow.HUDWindow.ToasterEventsProxy.PetBattleToaster.OnPetBattleRequestPvPOppponent();
    }

    public void OnPlayAi(string strDifficulty)
    {
        Close();

        //Since the player has requested to battle, notifications are no longer needed
		GameFlow.HUDWindow.ToasterEventsProxy.PetBattleToaster.RemovePendingNotifications();
        Difficulty difficulty = Difficulty.MEDIUM;

        try {
            // Parsing ignores case, so "Medium" and "medium" both give MEDIUM. A null or unknown
            // name throws, and the code falls back to DIFFICULTY_DEFAULT.
            difficulty = (Difficulty)Enum.Parse(typeof(Difficulty), strDifficulty, true);
        }
        catch (Exception e) {
            Debug.LogWarning("Difficulty `" + strDifficulty + "` is invalid.  Defaulting to " + DIFFICULTY_DEFAULT + ". Exception: " + e);
            difficulty = DIFFICULTY_DEFAULT;
        }

        // The arena stores the difficulty before the request goes out.
        GameGlobals.PetBattleArena.AiDifficulty = difficulty;
        GameGlobals.PetBattleHandler.SendPetBattleRequestAiOpponent(difficulty);
    }

    private void Close()
    {
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.PetBattleArenaMatchMaking);
    }
}
