/*
 * Drives a computer-controlled side of a pet card battle. PickThreeCards draws a hand of three
 * pets from the loaded AI pet lists and wraps each one in a card component under a per-player
 * folder object; DeckOffensiveness and the arena difficulty bias the draw. PlayTurn acts on every
 * second call. It ranks each usable combination of friendly pet, ability and target by weight,
 * picks one with random nudges from ReactionaryMindSet and Offensiveness, and applies it. A
 * separate arena path builds candidates from PetInfoState lists and pet data looked up by item id,
 * then picks one at random. The string helpers describe the current hand and draw it first when
 * there is none.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;

public class PetBattlPetAIPlayer
{
    /// <summary>
    /// Line separator appended after every entry in CardDetailsToString and AbilityToString.
    /// </summary>
    static string NEXT_LINE_DELIMINATOR = "\n";

    /// <summary>
    /// Bounds of the percentage rolls. The float roll in ChooseOffensiveOrDefensive can land on
    /// either end. Integer rolls use MAX_RANDOM_VALUE + 1 because the integer Random.Range excludes
    /// its upper bound, so they yield 0 to 100.
    /// </summary>
    private const float MIN_RANDOM_VALUE = 0.0f;
    private const float MAX_RANDOM_VALUE = 100.0f;
    /// <summary>
    /// Hand size drawn by PickThreeCards; PetNamesToStringArray reads exactly three cards, so it
    /// relies on this being 3.
    /// </summary>
    private const int TOTAL_NUMBER_OF_CARDS_IN_A_DRAW = 3;

    [SerializeField]
    public int Bullheadedness;

    /// <summary>
    /// Compared against a 0–100 roll in EvaluateAIStrategy; the higher it is, the more likely a
    /// random entry of the ranked list is chosen instead of the top one.
    /// </summary>
    [SerializeField]
    public int ReactionaryMindSet;          // Indicates how the AI will react to internal triggers (health of AI pets, etc.)

    /// <summary>
    /// A 0–100 roll above this value forces the top or second ranked entry when that entry's
    /// ability is offensive; at 100 this never happens.
    /// </summary>
    [SerializeField]
    public int Offensiveness;               // Indicates holw defensive or offensive the AI will play

    /// <summary>
    /// ChooseOffensiveOrDefensive reads this as roughly the percent chance that a draw comes from
    /// the offensive list, shifted five toward the middle.
    /// </summary>
    [SerializeField]
    public int DeckOffensiveness;           // This will bias the three cards the AI gets.  A small value means they are more likely to get defensive cards

    [SerializeField]
    public bool IsCompassionate;            // This will indicate weather or not the AI always aims for the pet with the smallest amount of health
    /// <summary>
    /// 1 uses the player-one hand folder; any other value uses the player-two folder.
    /// </summary>
    public int PlayerNumber = 1;
    public int OpponentPetIndex;            // Used when the AI is setting abilities

    /// <summary>
    /// Filled from SelectedAbilityIndex by splitting it into card and ability positions.
    /// </summary>
    public SelectedAbility SelectedAbilityObj = new SelectedAbility();
    /// <summary>
    /// Setting this also updates SelectedAbilityObj, so the two agree after each assignment.
    /// </summary>
    public int SelectedAbilityIndex                       // Used when AI is playing against human
    {
        get
        {
            return _selectedAbilityIndex;
        }
        set
        {
            _selectedAbilityIndex = value;
            DetermineSelectedAbilityIndex();
        }
    }

    /// <summary>
    /// Current hand, rebuilt by PickThreeCards; several accessors draw it first when it is null or
    /// empty.
    /// </summary>
    List<PetBattlePetAICardComponent> _threeCards;
    /// <summary>
    /// Candidate list for the arena path, reused across calls and cleared at the start of each
    /// evaluation.
    /// </summary>
    List<ArenaPetAbilityWeight> _rankedArenaPetAbilityWeight;
    int _selectedAbilityIndex;
    /// <summary>
    /// Flipped at the start of every PlayTurn; the AI only acts on calls that leave it false.
    /// </summary>
    bool _hasPlayedTurn = false;
    /// <summary>
    /// Set once evaluation finds every opponent pet dead; cleared only by PickThreeCards.
    /// </summary>
    bool _hasWon = false;

    /// <summary>
    /// Seeds the turn toggle: true makes the first PlayTurn call act, because it flips to false;
    /// false makes the first call pass.
    /// </summary>
    public void SetFirstPlayer(bool isFirstPlayer)
    {
        _hasPlayedTurn = isFirstPlayer;
    }

    /// <summary>
    /// Replaces any existing hand folder for this player with a fresh one. Each draw then rolls
    /// offensive or defensive, picks a pet from that list, and attaches a card component carrying
    /// the pet and its computed weight. The same pet may be drawn more than once; the draw index
    /// suffix keeps object names distinct, such as Name_0 and Name_2.
    /// </summary>
    public void PickThreeCards()
    {
        _threeCards = new List<PetBattlePetAICardComponent>();
        _hasWon = false;

        GameObject cardFolder;
        GameObject handFolder;

        cardFolder = GameObject.Find(PetBattlePetAICardCreator.CARD_FOLDER_NAME);
        if (PlayerNumber == 1)
        {
            handFolder = GameObject.Find(PetBattlePetAICardCreator.PICKED_CARDS_PLAYER_ONE_FOLDER_NAME);
            if (handFolder != null)
            {
                // Removes the previous hand and its cards before the replacement folder of the
                // same name is created.
                GameObject.DestroyImmediate(handFolder);
            }

            handFolder = new GameObject(PetBattlePetAICardCreator.PICKED_CARDS_PLAYER_ONE_FOLDER_NAME);
        }
        else
        {
            handFolder = GameObject.Find(PetBattlePetAICardCreator.PICKED_CARDS_PLAYER_TWO_FOLDER_NAME);
            if (handFolder != null)
            {
                GameObject.DestroyImmediate(handFolder);
            }

            handFolder = new GameObject(PetBattlePetAICardCreator.PICKED_CARDS_PLAYER_TWO_FOLDER_NAME);
        }



        for (int i = 0; i < TOTAL_NUMBER_OF_CARDS_IN_A_DRAW; i++)
        {
            bool isOffensive = ChooseOffensiveOrDefensive();
            PetBattlePetAIXML.PetBattlePet petToChooseFrom = GetCardOfType(isOffensive);

            Transform cardTransform = cardFolder.transform.FindChild(petToChooseFrom.petName);
            GameObject cardGO = new GameObject(petToChooseFrom.petName + "_" + i);
            cardGO.transform.parent = handFolder.transform;


            PetBattlePetAICardComponent cardComponent = cardGO.AddComponent<PetBattlePetAICardComponent>();
            // The weight comes from the pet data alone and is stored on the card alongside it.
            float weightValue = PetBattlePetAICardWeight.CalculateCardWeight(petToChooseFrom);
            cardComponent.AddCardDetails(petToChooseFrom, weightValue);
            cardComponent.IsOffensive = isOffensive;

            _threeCards.Add(cardComponent);
        }
    }

    /// <summary>
    /// Performs only the offensive-or-defensive roll used for each draw in PickThreeCards; it
    /// creates no card and leaves the hand unchanged.
    /// </summary>
    public bool SimulatePickCard()
    {
        GameObject cardFolder;       
        cardFolder = GameObject.Find(PetBattlePetAICardCreator.CARD_FOLDER_NAME);

        bool isOffensive = ChooseOffensiveOrDefensive();
        return isOffensive;
    }

    //returns whether the AI has won
    public bool PlayTurn(List<PetBattlePetAICardComponent> opponentThreeCards)
    {
        // Toggle first. If _hasPlayedTurn was false before the call it becomes true and the AI
        // passes; the next call flips it back and the AI acts.
        _hasPlayedTurn = !_hasPlayedTurn;

        // A won game or a passing turn goes straight to returning _hasWon.
        if (!_hasPlayedTurn  && !_hasWon)
        {
            SimulationPetAbilityToOpponentPet strategyToUse = EvaluateAIStrategy(opponentThreeCards);

            // An empty ranked list means no living, ready, unstunned pet has a positive-weight
            // option. The turn is skipped, but UpdateDurationAndCooldowns is still called once,
            // through the first card, with both hands.
            if (strategyToUse == null)
            {
                _threeCards[0].UpdateDurationAndCooldowns(_threeCards, opponentThreeCards);

                Debug.Log("There are no strategies to use! Skip turn");
                return false;
            }

            //Checking for cooldown here so the pet will not waste its turn
            if (strategyToUse.FriendlyPet.GetPetBattlePet().cooldownRoundsLeft > 0)
            {
                _threeCards[0].UpdateDurationAndCooldowns(_threeCards, opponentThreeCards);
                return false;
            }

            // Using an ability ends the acting pet's hiding.
            strategyToUse.FriendlyPet.GetPetBattlePet().hidingDuration = 0;
            // A null opponent marks an own-team ability: it is applied with the acting pet as
            // target and no opponent list.
            if (strategyToUse.OpponentPet == null)
            {
                strategyToUse.FriendlyPet.ApplyAbilityAndCheckIfDead(strategyToUse.FriendlyPet.GetPetBattlePet(), strategyToUse.AbilityToUse, this._threeCards, null);
            }
            else
            {
                strategyToUse.FriendlyPet.ApplyAbilityAndCheckIfDead(strategyToUse.OpponentPet.GetPetBattlePet(), strategyToUse.AbilityToUse, this._threeCards, opponentThreeCards);
            }
        }

        // True once evaluation has seen every opponent dead, in this call or an earlier one, even
        // on a call that still applied an own-team ability.
        return this._hasWon;
    }

    /// <summary>
    /// Builds a candidate for each living, off-cooldown friendly pet, each of its abilities, and
    /// each target. The target is the acting pet itself for non-offensive abilities other than the
    /// two stun types, and otherwise every living opponent. Candidates are weighted, filtered by
    /// AddToRankedList and sorted highest weight first, then one is chosen; returns null when none
    /// remain. Sets _hasWon as a side effect.
    /// </summary>
    private SimulationPetAbilityToOpponentPet EvaluateAIStrategy(List<PetBattlePetAICardComponent> opponentThreeCards)
    {
        List<SimulationPetAbilityToOpponentPet> rankedAndTasAbilityList = new List<SimulationPetAbilityToOpponentPet>();
        for (int i = 0; i < _threeCards.Count; i++)
        {
            if (_threeCards[i].GetPetBattlePet().isDead)  // dead pet, no need to go over their abilities
            {
                continue;
            }

            if (_threeCards[i].GetPetBattlePet().cooldownRoundsLeft > 0)
            {
                continue;
            }

            List<PetBattlePetAIXML.PetBattlePetAbility> abilities = _threeCards[i].GetPetAbilities();
            for (int j = 0; j < abilities.Count; j++)
            {
                PetBattlePetAIXML.PetBattlePetAbility ability = abilities[j];
                int offensinessValue = PetBattlePetAICardWeight.CalculateAbilityOffensiveness(ability);

                int weightValue = 0;
                if (offensinessValue <= 0 && ability.abilityTypeId != PetBattlePetAIConstants.STUN && ability.abilityTypeId != PetBattlePetAIConstants.AOE_STUN)
                // AOE Ability or negative abilities (AOE heal, shield) are weighted for the pets own team
                {
                    // Own-team weight is computed against the acting pet's own card.
                    weightValue = _threeCards[i].CalculateAbilityStrengthForRound(_threeCards[i].GetPetBattlePet(), ability);
                    AddToRankedList(weightValue, rankedAndTasAbilityList, ability, null, _threeCards[i]);
                }
                else
                {
                    // Counts dead opponents seen so far for this ability; reaching the full count,
                    // such as the third dead pet out of three, marks the game won and stops the
                    // target loop.
                    int numberOfDeadPets = 0;    // Everyone has died
                    for (int k = 0; k < opponentThreeCards.Count; k++)
                    {
                        if (opponentThreeCards[k].GetPetBattlePet().isDead)
                        {
                            numberOfDeadPets++;
                            if (numberOfDeadPets >= opponentThreeCards.Count)
                            {
                                _hasWon = true;
                                break;
                            }
                            continue;
                        }

                        // The target's card computes the weight, given the attacker's pet and the
                        // ability.
                        weightValue = opponentThreeCards[k].CalculateAbilityStrengthForRound(_threeCards[i].GetPetBattlePet(), abilities[j]);
                        AddToRankedList(weightValue, rankedAndTasAbilityList, ability, opponentThreeCards[k], _threeCards[i]);

                    }
                }
            }
        }

        // SortByAbilityRank orders by descending WeightValue; List.Sort is unstable, so equal
        // weights have no fixed order.
        rankedAndTasAbilityList.Sort(new SortByAbilityRank());


        if (rankedAndTasAbilityList.Count == 0)
        {
            return null;
        }

        //Select the ability
        int index = 0;
        // Roll of 0–100; a value below ReactionaryMindSet makes the choice a uniformly random
        // entry. With ReactionaryMindSet 30, rolls 0–29 trigger it, 30 of 101 outcomes.
        int reactionaryValue = UnityEngine.Random.Range(0, (int)MAX_RANDOM_VALUE + 1);
        SimulationPetAbilityToOpponentPet selectedStrategy = null;
        if (reactionaryValue < ReactionaryMindSet)
        {
            index = UnityEngine.Random.Range(0, rankedAndTasAbilityList.Count);
        }


        // With at least two entries, a second roll above Offensiveness prefers offense: index 0 if
        // the top ability is offensive, else index 1 if the second is, else the earlier index
        // stands. This replaces any random pick from the first roll. With Offensiveness 70, rolls
        // 71–100 trigger it.
        if (rankedAndTasAbilityList.Count >= 2)
        {
            SimulationPetAbilityToOpponentPet topSelection = rankedAndTasAbilityList[0];
            SimulationPetAbilityToOpponentPet secondSelection = rankedAndTasAbilityList[1];
            int offensiveVersusDefensiveValue = UnityEngine.Random.Range(0, (int)MAX_RANDOM_VALUE + 1);
            bool overrideSelection = false;
            if (offensiveVersusDefensiveValue > Offensiveness)
            {
                overrideSelection = true;
            }


            if (overrideSelection)
            {
                if (topSelection.AbilityToUse.offensiveness > 0)
                {
                    index = 0;
                }
                else if (secondSelection.AbilityToUse.offensiveness > 0)
                {
                    index = 1;
                }
            }
        }

        selectedStrategy = rankedAndTasAbilityList[index];

        // Log label for own-team abilities.
        string opponetPetName = "yourself";
        if (selectedStrategy.OpponentPet != null)
        {
            opponetPetName = selectedStrategy.OpponentPet.GetPetBattlePet().petName;
        }

        Debug.Log("Pet : " + selectedStrategy.FriendlyPet.GetPetBattlePet().petName + " AbilityToUse : " + selectedStrategy.AbilityToUse.abilityType + "(" + selectedStrategy.AbilityToUse.abilityTypeId + ") On pet : " + opponetPetName);


        return rankedAndTasAbilityList[index];
    }

    /// <summary>
    /// Drops candidates with zero or negative weight and every candidate of a stunned acting pet,
    /// so a fully stunned hand leads to a skipped turn.
    /// </summary>
    private void AddToRankedList(int weightValue, List<SimulationPetAbilityToOpponentPet> rankedList, PetBattlePetAIXML.PetBattlePetAbility abilityUsed, PetBattlePetAICardComponent opponentPet, PetBattlePetAICardComponent friendlyPet)
    {
        if (weightValue <= 0)
        {
            return;
        }

        if (friendlyPet.GetPetBattlePet().stunnedDuration > 0)
        {
            return;
        }


        SimulationPetAbilityToOpponentPet rankedAbility = new SimulationPetAbilityToOpponentPet();
        rankedAbility.WeightValue = weightValue;
        rankedAbility.AbilityToUse = abilityUsed;
        rankedAbility.OpponentPet = opponentPet;
        rankedAbility.FriendlyPet = friendlyPet;
        rankedList.Add(rankedAbility);
    }

    // Used for AI vs human
    private void DetermineSelectedAbilityIndex()
    {
        int abilitiesPerPet = 3;
        int cardIndex = this._selectedAbilityIndex / abilitiesPerPet;
        int abilityIndex = _selectedAbilityIndex - (cardIndex * abilitiesPerPet);

        SelectedAbilityObj.CardIndex = cardIndex;
        SelectedAbilityObj.AbilityIndex = abilityIndex;
    }

    /// <summary>
    /// Picks from the offensive or defensive list at random, retrying up to three times until the
    /// tier suits the arena difficulty. EASY wants tier 1, NORMAL tier 1 or 2, and HARD tier 2 or
    /// 3. When no roll suits, the third pick is returned anyway, as it is for any difficulty value
    /// none of the branches name.
    /// </summary>
    private PetBattlePetAIXML.PetBattlePet GetCardOfType(bool isOffensive)
    {
        List<PetBattlePetAIXML.PetBattlePet> cardOptions;
        PetBattlePetAIXML.PetBattlePet petToReturn = null;
        if (isOffensive)
        {
            cardOptions = PetBattlePetAICardCreator.PET_BATTLE_PETS_AI_XML.OffensivePetBattlePets;
        }
        else
        {
            cardOptions = PetBattlePetAICardCreator.PET_BATTLE_PETS_AI_XML.DefensivePetBattlePets;
        }


        Difficulty difficulty = GameGlobals.PetBattleArena.AiDifficulty;
        const int maxRollAttempts = 3;                  // We will attempt to use the difficulty pick 3 times.  This will prevent infinate loops and still give tiered cards
        for (int i = 0; i < maxRollAttempts; i++)
        {
            int randomValue = UnityEngine.Random.Range(0, cardOptions.Count);
            petToReturn = cardOptions[randomValue];

            if (difficulty == Difficulty.EASY && petToReturn.tier == 1 )
            {
                break;
            }
            else if (difficulty == Difficulty.NORMAL && petToReturn.tier <= 2)
            {
                break;
            }
            else if (difficulty == Difficulty.HARD && petToReturn.tier > 1 && petToReturn.tier <= 3)
            {
                break;
            }
        }

        return petToReturn;
    }

    /// <summary>
    /// Returns true, an offensive draw, when a 0–100 float roll is at most DeckOffensiveness moved
    /// five toward the middle. Values above 5 drop by 5 and values of 5 or less rise by 5, so
    /// DeckOffensiveness 50 gives a limit of 45 and 3 gives 8.
    /// </summary>
    private bool ChooseOffensiveOrDefensive()
    {
        float randomValueMightBeZero = UnityEngine.Random.Range(MIN_RANDOM_VALUE, MAX_RANDOM_VALUE);
        int randomValue = UnityEngine.Random.Range(0, 2);

        int deckOffensivenessThreshhold = 5;            // This controls how far away from the middle the defensive or offensive rolls can be
        if (DeckOffensiveness <= deckOffensivenessThreshhold)
        {
            deckOffensivenessThreshhold = -deckOffensivenessThreshhold;
        }

        int tempDeckOffensiveness = DeckOffensiveness - deckOffensivenessThreshhold;
        // On a roll of exactly 0 the limit reverts to DeckOffensiveness itself. For
        // DeckOffensiveness -3 the limit of 2 becomes -3, so the zero roll gives a defensive draw.
        if (randomValueMightBeZero == 0)           // We don't random rolls for defensive to go into infinate percentages
        {
            tempDeckOffensiveness += deckOffensivenessThreshhold;
        }

        bool spunTrue = true;

        if (randomValueMightBeZero > tempDeckOffensiveness)
        {
            spunTrue = false;
        }

        return spunTrue;
    }

    /// <summary>
    /// Returns the hand list itself, drawing it first when there is none.
    /// </summary>
    public List<PetBattlePetAICardComponent> GetThreeCards()
    {
        if (_threeCards == null || _threeCards.Count == 0)
        {
            PickThreeCards();
        }
        return _threeCards;
    }

    /// <summary>
    /// Draws the hand if needed; an index past the end logs an error and returns null.
    /// </summary>
    public PetBattlePetAICardComponent GetCardAtIndex(int index)
    {
        if (_threeCards == null || _threeCards.Count == 0)
        {
            PickThreeCards();
        }

        if (_threeCards.Count <= index)
        {
            Debug.LogError("Index : " + index + " does not exist");
            return null;
        }

        return _threeCards[index];
    }

    /// <summary>
    /// Unlike the other accessors this does not draw a hand; it answers false when there is none or
    /// the index is out of range.
    /// </summary>
    public bool IsCardIndexOffensive(int index)
    {
        if (_threeCards == null || _threeCards.Count <= index)
        {
            return false;
        }

        return _threeCards[index].IsOffensive;
    }

    /// <summary>
    /// Returns the three card object names, which carry the draw suffix such as Name_0. When no
    /// hand has been drawn, the array holds three nulls.
    /// </summary>
    public string[] PetNamesToStringArray()
    {
        string[] abilityNames = new string[3];

        if(_threeCards == null)
        {
            return abilityNames; 
        }

        abilityNames[0] = _threeCards[0].gameObject.name;
        abilityNames[1] = _threeCards[1].gameObject.name;
        abilityNames[2] = _threeCards[2].gameObject.name;

        return abilityNames;
    }

    /// <summary>
    /// Draws the hand if needed and formats name, health, accuracy and tier one per line, ending
    /// with a blank line; an out-of-range index gives an empty string.
    /// </summary>
    public string CardDetailsToString(int index)
    {
        string cardString = string.Empty;
        if (_threeCards == null || _threeCards.Count == 0)
        {
            PickThreeCards();
        }

        if (_threeCards.Count <= index)
        {
            Debug.LogError("Index : " + index + " does not exist");
            return cardString;
        }

        PetBattlePetAICardComponent sCard = _threeCards[index];
        PetBattlePetAIXML.PetBattlePet card = sCard.GetPetBattlePet();

        cardString += card.petName + NEXT_LINE_DELIMINATOR;
        cardString += "Health: " + card.health + NEXT_LINE_DELIMINATOR;
        cardString += "Accuracy: " + card.accuracy + NEXT_LINE_DELIMINATOR;
        cardString += "Tier: " + card.tier + NEXT_LINE_DELIMINATOR;

        cardString += NEXT_LINE_DELIMINATOR;
        return cardString;
    }

    /// <summary>
    /// Formats one ability of one card, one field per line. An out-of-range card index logs an
    /// error; an out-of-range ability index returns an empty string without logging.
    /// </summary>
    public string AbilityToString(int cardIndex, int abilityIndex)
    {
        string cardString = string.Empty;

        if (_threeCards == null || _threeCards.Count == 0)
        {
            PickThreeCards();
        }

        if (_threeCards.Count <= cardIndex)
        {
            Debug.LogError("Index : " + cardIndex + " does not exist");
            return cardString;
        }

        PetBattlePetAICardComponent sCard = _threeCards[cardIndex];
        PetBattlePetAIXML.PetBattlePet card = sCard.GetPetBattlePet();

        if (card.abilities.Count <= abilityIndex)
        {
            return cardString;
        }

        PetBattlePetAIXML.PetBattlePetAbility ability = card.abilities[abilityIndex];


        cardString += ability.abilityType + NEXT_LINE_DELIMINATOR;
        cardString += " Damage: " + ability.damageValue + NEXT_LINE_DELIMINATOR;
        cardString += " Heal: " + ability.healthValue + NEXT_LINE_DELIMINATOR;
        cardString += " Cooldown :" + ability.cooldownRounds + " rnds" + NEXT_LINE_DELIMINATOR;
        cardString += " Duration :" + ability.durationRounds + " rnds" + NEXT_LINE_DELIMINATOR;


        return cardString;
    }

    /// <summary>
    /// Arena candidate; its indices are arena positions taken from PetInfoState.PetIndexInArena.
    /// </summary>
    public class ArenaPetAbilityWeight
    {
        public int WeightValue;
        public int PlayerPetIndex;                  // Index of the player's pet the ability is going to be used on
        public int AIPetIndex;                      // Index of the AI pet that will be using the ability
        public int AbilityIndex;
    }

    /// <summary>
    /// Arena counterpart of EvaluateAIStrategy. It collects candidates for each AI pet that is not
    /// knocked out, cooling down or stunned, then returns one chosen uniformly at random.
    /// WeightValue is stored but not used in the choice, and non-positive weights are kept. Returns
    /// null when there are no candidates. Each pet's item id must be a key in the pet data
    /// dictionary.
    /// </summary>
    public ArenaPetAbilityWeight EvaluateAIStrategyInArena(List<PetInfoState> aiPetInfoStates, List<PetInfoState> playerPetInfoStates)
    {
        if(_rankedArenaPetAbilityWeight == null)
        {
            _rankedArenaPetAbilityWeight = new List<ArenaPetAbilityWeight>();
        }
        _rankedArenaPetAbilityWeight.Clear();

        for (int i = 0; i < aiPetInfoStates.Count; i++)
        {
            PetInfoState aiPetInfo = aiPetInfoStates[i];
            if (aiPetInfo.knockedOut)  // dead pet, no need to go over their abilities
            {
                continue;
            }

            if (aiPetInfo.cooldown > 0)
            {
                continue;
            }

            if(aiPetInfo.stunDuration > 0)
            {
                continue;
            }

            int id = aiPetInfo.itemDescription.ItemId;
            PetBattlePetsXML.PetBattlePet aiPetBattlePet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[id];
            RankAbilitiesByWeight(aiPetInfo, aiPetBattlePet, aiPetInfoStates, playerPetInfoStates);
        }


        if(_rankedArenaPetAbilityWeight.Count == 0)
        {
            return null;
        }

        int randomAbilityToChoose = UnityEngine.Random.Range(0, _rankedArenaPetAbilityWeight.Count);
        return _rankedArenaPetAbilityWeight[randomAbilityToChoose];
    }

    /// <summary>
    /// Splits abilities as EvaluateAIStrategy does. Non-offensive abilities other than the two stun
    /// types are weighed against the AI's own pets, the acting pet included, and all others against
    /// the player's pets.
    /// </summary>
    private void RankAbilitiesByWeight(PetInfoState currentAiPetInfoState, PetBattlePetsXML.PetBattlePet currentAiPetBattlePet, List<PetInfoState> aiPetInfoStates, List<PetInfoState> playerPetInfoStates)
    {
        for (int j = 0; j < currentAiPetBattlePet.abilities.Count; j++)
        {
            PetBattlePetsXML.PetBattlePetAbility ability = currentAiPetBattlePet.abilities[j];
            int offensinessValue = PetBattlePetAICardWeight.CalculateAbilityOffensiveness(ability);

            if (offensinessValue <= 0 && ability.abilityTypeId != PetBattlePetAIConstants.STUN && ability.abilityTypeId != PetBattlePetAIConstants.AOE_STUN)
            // AOE Ability or negative abilities (AOE heal, shield, buffs) are weighted for the pets own team
            {
                CalculateWeightForPetInfoStates(currentAiPetBattlePet, aiPetInfoStates, ability, currentAiPetInfoState);
            }
            else
            {
                CalculateWeightForPetInfoStates(currentAiPetBattlePet, playerPetInfoStates, ability, currentAiPetInfoState);
            }
        }
    }

    /// <summary>
    /// Adds a weighted candidate for each target that is not knocked out, looking up the target's
    /// pet data by item id.
    /// </summary>
    private void CalculateWeightForPetInfoStates(PetBattlePetsXML.PetBattlePet petBattlePet, List<PetInfoState> petInfoStates, PetBattlePetsXML.PetBattlePetAbility ability, PetInfoState currentAiPetInfoState)
    {
        for (int i = 0; i < petInfoStates.Count; i++)
        {
            PetInfoState petInfoState = petInfoStates[i];
            if (petInfoState.knockedOut)  // dead pet, no need to go over their abilities
            {
                continue;
            }

            int id = petInfoState.itemDescription.ItemId;
            PetBattlePetsXML.PetBattlePet currentPetBattlePet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[id];
            int weightValue = PetBattlePetAICardWeight.CalculateAbilityWeightForRoundInArena(petBattlePet, currentPetBattlePet, ability, currentAiPetInfoState, petInfoState);
            AddToWeightedList(weightValue, currentAiPetInfoState, petInfoState, ability);
        }
    }

    /// <summary>
    /// Skips the candidate when either the target or the acting pet is hidden. For own-team
    /// abilities the target comes from the AI list, so PlayerPetIndex then holds an AI pet's arena
    /// index.
    /// </summary>
    private void AddToWeightedList(int weightValue, PetInfoState aiPetInfo, PetInfoState abilityAppliedOnPetInfo, PetBattlePetsXML.PetBattlePetAbility ability)
    {
        if (abilityAppliedOnPetInfo.hidden > 0 || aiPetInfo.hidden > 0)
        {
            return;
        }

        ArenaPetAbilityWeight arenaAbility = new ArenaPetAbilityWeight();
        arenaAbility.PlayerPetIndex = abilityAppliedOnPetInfo.PetIndexInArena;
        arenaAbility.AIPetIndex = aiPetInfo.PetIndexInArena;
        arenaAbility.AbilityIndex = ability.index;
        arenaAbility.WeightValue = weightValue;
        _rankedArenaPetAbilityWeight.Add(arenaAbility);
    }

    public class SelectedAbility
    {
        public int CardIndex;
        public int AbilityIndex;
    }

    /// <summary>
    /// A ranked candidate; OpponentPet is null when the ability targets the acting pet.
    /// </summary>
    internal class SimulationPetAbilityToOpponentPet
    {
        public int WeightValue;
        public PetBattlePetAIXML.PetBattlePetAbility AbilityToUse;
        public PetBattlePetAICardComponent FriendlyPet;
        public PetBattlePetAICardComponent OpponentPet;

    }

    /// <summary>
    /// Compares the second argument to the first, so sorting puts the highest WeightValue first.
    /// </summary>
    internal class SortByAbilityRank : IComparer<SimulationPetAbilityToOpponentPet>
    {
        public virtual int Compare(SimulationPetAbilityToOpponentPet petOne, SimulationPetAbilityToOpponentPet petTwo)
        {
            int returnValue = petTwo.WeightValue.CompareTo(petOne.WeightValue);

            return returnValue;
        }
    }
}
