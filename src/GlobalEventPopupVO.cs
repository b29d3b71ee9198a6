/*
 * Serializable pair of popup objects assigned in the inspector on GlobalInteractionController.
 */
using UnityEngine;

[System.Serializable]
public class GlobalEventPopupVO
{
    public GameObject EventActivePopup;

    public GameObject PartyModePopup;
}
