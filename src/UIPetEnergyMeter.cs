/*
 * Drives the pet energy bar on the party HUD. Each frame, the height of the "off" label is moved
 * toward the reference height times current energy over maximum energy. Energy jumps of more than
 * one trigger overhead stats on the pet, and the container flashes while energy is below the
 * ability cost. DisplayMeter shows or hides the meter, sets the portrait from an item id and
 * stores the pet object used for overhead stats. Hiding the meter resets the last energy, so the
 * next update snaps to the new height instead of easing.
 */
using UnityEngine;
using A2m.Server;

public class UIPetEnergyMeter : MonoBehaviour
{
    // in seconds
    private const float OUT_OF_ENERGY_TIME = 0.3f;
    
    // Components
    UILabel _energyMeterOff;
    UILabel _petPortrait;
    UIContainer _mainContainer;
    UIPartyMember _parentUIPartyMember;

    GameObject _petGO;

    float _referenceHeight;
    int _lastCurrentEnergy = 0;

    void Awake()
    {
        _mainContainer = gameObject.GetComponent<UIContainer>();
        _energyMeterOff = transform.FindChild("EnergyMeterOff").gameObject.GetComponent<UILabel>();
        _petPortrait = transform.FindChild("PetPortrait").gameObject.GetComponent<UILabel>();
        _parentUIPartyMember = transform.parent.transform.GetComponent<UIPartyMember>();
        // The height at creation is kept as the full-energy height that every later ratio scales.
        _referenceHeight = _energyMeterOff.RenderWindow.WindowParams.height;
    }

	void Update()
    {
        if (GameGlobals.CharacterInfos != null 
            && GameGlobals.CharacterInfos.PetProfile != null 
            && GameFlow.Pet != null)
        {
            if (_energyMeterOff.RenderWindow.WindowParams.width != 4)
            {
                _energyMeterOff.RenderWindow.WindowParams.width = 4;
            }

            int maxEnergy = GameGlobals.CharacterInfos.PetMaximumEnergy;
            int abilityCost = GameGlobals.CharacterInfos.PetAbilityCost;
            // With a maximum of zero, no ratio can be formed, so the bar and flashing are left
            // untouched.
            if (maxEnergy != 0)
            {
                int currentEnergy = GameGlobals.CharacterInfos.PetProfile.getEnergy();
                float ratio = currentEnergy / (float)(maxEnergy);

                float newHeight = (_referenceHeight * ratio);
                float oldHeight = _energyMeterOff.RenderWindow.WindowParams.height;

                float distance = (oldHeight - newHeight);
                // Right after a reset (last energy 0) the bar jumps the whole distance. Otherwise
                // each frame moves at most OUT_OF_ENERGY_TIME units; for example, a gap of 5
                // closes by 0.3 per frame.
                float distanceWithFrameRate = (_lastCurrentEnergy == 0) ? Mathf.Abs(distance) : Mathf.Min(Mathf.Abs(distance), OUT_OF_ENERGY_TIME);
                _energyMeterOff.RenderWindow.WindowParams.height -= distanceWithFrameRate * Mathf.Sign(distance);

                int diff = currentEnergy - _lastCurrentEnergy;
                // Changes of one point, and the first reading after a reset, raise no overhead
                // stats.
                if (_lastCurrentEnergy != 0  &&  _petGO != null  &&  Mathf.Abs(diff) > 1)
                {
                    GameFlow.HUDWindow.UseOverheadStats(_petGO.transform, OverheadStatsDefines.OverheadStatsTypes.OverheadStats_Pet, diff);
                }
                _lastCurrentEnergy = currentEnergy;
                if (currentEnergy < abilityCost)
                {
                    // Uses int.MaxValue as the flash count, so flashing lasts until StopFlashing;
                    // it relies on the parent UIPartyMember found in Awake.
                    _mainContainer.StartFlashing(int.MaxValue, _parentUIPartyMember.DamageColor, Color.white, OUT_OF_ENERGY_TIME, true, true);
                }
                else
                {
                    _mainContainer.StopFlashing();
                }
            }
        }
    }

    /// <summary>
    /// Show or Hide the meter
    /// </summary>
    /// <param name="display"></param>
    public void DisplayMeter(bool display, GameObject petGO, int itemID)
    {
        _mainContainer.SetDisplay(display);
        _mainContainer.StopFlashing();
        ItemDescription petSlot = GameGlobals.ItemHandler.GetItemFromId(itemID);
        if (petSlot != null)
        {
            _petPortrait.ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(petSlot.PrefabName));
        }
        if (petGO != null)
        {
            MeshRenderer renderer = petGO.GetComponentInChildren<MeshRenderer>();
            if (renderer != null)
            {
                // Overhead stats follow the first child with a MeshRenderer when there is one.
                petGO = renderer.gameObject;
            }
        }
        _petGO = petGO;
        if (!display)
        {
            _lastCurrentEnergy = 0;
        }
    }
}
