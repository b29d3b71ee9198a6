/*
 * Runs AI-versus-AI pet battles one turn per SimulateTurn call and keeps running totals across
 * battles. StartSimulateBattle has each player pick three cards, makes player one the first
 * player, clears the win flags and the turn count, and counts the battle. SimulateTurn then plays
 * each player's turn against the other's three cards until a PlayTurn returns true. After that,
 * further calls return false and change nothing. ResetBattleStats clears the totals but not the
 * win flags, and ResultsToString formats the totals.
 */
using UnityEngine;

public class PetBattlePetAIBattleSimulator : MonoBehaviour
{
    private PetBattlePetAICoroutineMonobehavior _coroutineMonobehavior;

    public bool StartBattle;
    public int PlayType;
    public int NumberOfBattlesToSimulate;
    public int NumberOfBattles;
    
    public int NumberOfTurnsPerBattle;
    public int NumberOfTimesPlayerOneWon;
    public int NumberOfTimesPlayerTwoWon;

    private bool _hasPlayOneWon;
    private bool _hasPlayTwoWon;   

    public bool HasPlayerOneWon()
    {
        return _hasPlayOneWon;
    }

    public bool HasPlayerTwoWon()
    {
        return _hasPlayTwoWon;
    }

    public void StartSimulateBattle(PetBattlPetAIPlayer aiPlayerOne, PetBattlPetAIPlayer aiPlayerTwo, int numberOfTimes)
    {
        // A non-positive count leaves all state untouched, including the previous battle's win
        // flags.
        if (numberOfTimes <= 0)
        {
            return;
        }
        NumberOfBattlesToSimulate = numberOfTimes;
            
        aiPlayerOne.PickThreeCards();
        aiPlayerTwo.PickThreeCards();

        aiPlayerOne.SetFirstPlayer(true);
        aiPlayerTwo.SetFirstPlayer(false);

        StartBattle = true;

        _hasPlayOneWon = false;
        _hasPlayTwoWon = false;
        NumberOfTurnsPerBattle = 0;
        NumberOfBattles++;
    }

    public void ResetBattleStats()
    {
        NumberOfBattlesToSimulate = 0;
        NumberOfBattles = 0;
        NumberOfTurnsPerBattle = 0;
        NumberOfTimesPlayerOneWon = 0;
        NumberOfTimesPlayerTwoWon = 0;
    }
   
    public bool SimulateTurn(PetBattlPetAIPlayer aiPlayerOne, PetBattlPetAIPlayer aiPlayerTwo)
    {
        // Once either flag is set the battle is over, and every later call falls through to return
        // false until StartSimulateBattle clears the flags.
        if (!_hasPlayOneWon && !_hasPlayTwoWon)
        {
            //player 2 plays top abilities
            if (PlayType == 2)
            {
                // Player one only takes a turn when PlayType is 2; with any other value only
                // player two's PlayTurn runs each call.
                _hasPlayOneWon = aiPlayerOne.PlayTurn(aiPlayerTwo.GetThreeCards());
                if (_hasPlayOneWon)
                {
                    NumberOfTimesPlayerTwoWon++;
                    return _hasPlayOneWon;
                }
            }

            _hasPlayTwoWon = aiPlayerTwo.PlayTurn(aiPlayerOne.GetThreeCards());
            if (_hasPlayTwoWon)
            {                
                NumberOfTimesPlayerOneWon++;
                return _hasPlayTwoWon;
            }
            // The count rises only on calls where nobody won, so a battle won on its third call
            // records 2 turns.
            NumberOfTurnsPerBattle++;
        }
        return false;
    }

	public string ResultsToString ()
	{
		string results = string.Empty;
		results += "Number Of Battles : " + NumberOfBattles + "\n";
		results += "Turns in last battle " + NumberOfTurnsPerBattle + "\n";
		results += "Number of times Player One won : " + NumberOfTimesPlayerOneWon + "\n";
		results += "Number of times Player Two won : " + NumberOfTimesPlayerTwoWon+ "\n";
		return results;
	}
}
