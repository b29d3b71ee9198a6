/*
 * Loads the pet data and builds scene objects for it. LoadXMLAndCreateCardObjects creates the
 * shared static PetBattlePetAIXML on first use and parses it. It then calls CreateCards, which
 * reads that parsed list and so must run after parsing. CreateCards replaces any existing card
 * folder object with a fresh one that carries a battle simulator, and adds one child object per
 * pet, named after that pet. It also raises the static maximum card weight and health in
 * PetBattlePetAICardWeight to the largest values seen.
 */
using System;
using UnityEngine;

public class PetBattlePetAICardCreator
{
    public static PetBattlePetAIXML PET_BATTLE_PETS_AI_XML;
    public static string CARD_FOLDER_NAME = "_PET_BATTLE_CARDS";
    public static string PICKED_CARDS_PLAYER_ONE_FOLDER_NAME = "_PICKED_CARDS_PLAYER_ONE";
    public static string PICKED_CARDS_PLAYER_TWO_FOLDER_NAME = "_PICKED_CARDS_PLAYER_TWO";
    
    public void CreateCards()
    {
        GameObject cardsFolder = GameObject.Find(CARD_FOLDER_NAME);
        if (cardsFolder != null)
        {
            // Destroyed at once rather than at frame end, so the old folder is gone before a new
            // folder of the same name is made.
            UnityEngine.Object.DestroyImmediate(cardsFolder);            
        }

        cardsFolder = new GameObject(CARD_FOLDER_NAME);
        cardsFolder.AddComponent<PetBattlePetAIBattleSimulator>();

        for (int i = 0; i < PET_BATTLE_PETS_AI_XML.PetBattlePetList.Count; i++)
        {            
            PetBattlePetAIXML.PetBattlePet petBattlePet = PET_BATTLE_PETS_AI_XML.PetBattlePetList[i];
            GameObject petBattleCard = new GameObject(petBattlePet.petName);
            petBattleCard.transform.parent = cardsFolder.transform;
            
            float weight = PetBattlePetAICardWeight.CalculateCardWeight(petBattlePet);
            SetMaxCardWeight(weight);
            SetMaxCardHealth(petBattlePet.health);
        }
    }

    //here the weight of the card is based on how much is the total card worth, which is calculated based on the abilities a card has and their abilitytype, how much they target the target pet, etc...
    private void SetMaxCardWeight(float cardWeight)
    {
        // These maxima only ever rise here, so after several loads they hold the largest value
        // from any of them.
        if (cardWeight > PetBattlePetAICardWeight.MAX_CARD_WEIGHT)
        {
            PetBattlePetAICardWeight.MAX_CARD_WEIGHT = cardWeight;
        }
    }

    private void SetMaxCardHealth(float health)
    {
        if (health > PetBattlePetAICardWeight.MAX_CARD_HEALTH)
        {
            PetBattlePetAICardWeight.MAX_CARD_HEALTH = health;
        }
    }

    public void LoadXMLAndCreateCardObjects()
    {
        if (PET_BATTLE_PETS_AI_XML == null)
        {
            PET_BATTLE_PETS_AI_XML = new PetBattlePetAIXML();
        }
        PET_BATTLE_PETS_AI_XML.LoadAndParseXML();
        CreateCards();
    }
}
