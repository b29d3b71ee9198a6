/*
 * Shows a pet's evolution family as a row of detailed tier cards, one per entry in _tierCards. The
 * card for the currently owned pet is drawn with the big layout and raised above the others.
 */
using UnityEngine;
using System.Collections.Generic;



public class UIPetBattlePetEvolutionFamily : MonoBehaviour
{
    [SerializeField]
    private List<UIPetBattlePetBigCardWithDetails> _tierCards;

    /// <summary>
    /// Expects the family list to hold at least as many pets as there are cards, in the same order,
    /// since it is indexed by card position. The matching card uses the big layout and the others
    /// use the small one; all are shown as evolution-book cards with 0 battle points.
    /// </summary>
    public void DisplayPetEvolutionFamily(int currentPetItemId, List<PetBattlePetsXML.PetBattlePet> petEvolutionFamily)
    {
        int highlightedIndex = -1;

        for (int index = 0; index < _tierCards.Count; index++)
        {
            PetBattlePetsXML.PetBattlePet petBattlePet = petEvolutionFamily[index];

            if (petBattlePet.itemId != currentPetItemId)
            {
                _tierCards[index].DisplayCardDetails(petBattlePet.itemId, 0, true, true, false);
            }
            else
            {
                highlightedIndex = index;
                _tierCards[index].DisplayCardDetails(petBattlePet.itemId, 0, true, false, false);
            }
        }

        PositionCardsBasedOnHighlightedCard(highlightedIndex);

    }

    /// <summary>
    /// The highlighted card sits at y 96 and the other cards at y 150, with x spacing chosen to fit
    /// the wider card. An index of -1, when no pet matched, leaves every card where it was.
    /// </summary>
    private void PositionCardsBasedOnHighlightedCard(int highlightedIndex)
    {
        if (highlightedIndex == 0)
        {
            _tierCards[0].GetComponent<UIContainer>().SetPosition(10f, 96f);
            _tierCards[1].GetComponent<UIContainer>().SetPosition(302f, 150f);
            _tierCards[2].GetComponent<UIContainer>().SetPosition(538f, 150f);
        }
        else if (highlightedIndex == 1)
        {
            _tierCards[0].GetComponent<UIContainer>().SetPosition(10f, 150f);
            _tierCards[1].GetComponent<UIContainer>().SetPosition(243f, 96f);
            _tierCards[2].GetComponent<UIContainer>().SetPosition(546f, 150f);
        }
        else if (highlightedIndex == 2)
        {
            _tierCards[0].GetComponent<UIContainer>().SetPosition(10f, 150f);
            _tierCards[1].GetComponent<UIContainer>().SetPosition(245f, 150f);
            _tierCards[2].GetComponent<UIContainer>().SetPosition(487f, 96f);
        }
    }
}
