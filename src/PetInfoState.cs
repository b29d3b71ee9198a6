using A2m.Server;
using A2m.Server.Markets;

/// <summary>
/// Information about pet (when fighting) and his properties
/// </summary>
public class PetInfoState
{
    #region Properties

    /// <summary>
    /// Item description for pet
    /// </summary>
    public ItemDescription itemDescription;
    /// <summary>
    /// Health value
    /// </summary>
    public int health;
    /// <summary>
    /// Is knocked out?
    /// </summary>
    public bool knockedOut;
    /// <summary>
    /// Cooldown value
    /// </summary>
    public int cooldown;
    /// <summary>
    /// The bool fields below are kept next to their counters and start false in the constructor.
    /// </summary>
    public bool cooldownInitiated;
    public bool cooldownShowIcon;
    /// <summary>
    /// Stun duration
    /// </summary>
    public int stunDuration;
    public bool stunDurationInitiated;
    /// <summary>
    /// Hidden value duration
    /// </summary>
    public int hidden; //duration
    public bool hiddenInitiated;
    /// <summary>
    /// Shield value duration
    /// </summary>
    public int shielded; //duration
    public bool shieldedInitiated;

    /// <summary>
    /// If pet not fighting currently
    /// </summary>
    public bool inactive;

    private int _petIndexInArena;
    public int PetIndexInArena
    {
        get { return _petIndexInArena; }
    }

    #endregion

    /// <summary>
    /// Every status counter starts at zero and every flag false; h is the starting health.
    /// </summary>
    public PetInfoState(ItemDescription itemDesc, int h, int petIndexInArena)
    {
        itemDescription = itemDesc;
        health = h;
        knockedOut = false;
        cooldown = 0;
        stunDuration = 0;
        hidden = 0;
        shielded = 0;
        cooldownInitiated = false;
        cooldownShowIcon = false;
        stunDurationInitiated = false;
        hiddenInitiated = false;
        shieldedInitiated = false;
        shieldedMitigation = 0;
        shieldedDamage = 0;
        inactive = false;
        _petIndexInArena = petIndexInArena;
    }

    /// <summary>
    /// Clears every timed status, but leaves health, the bool flags and the shield numbers as they
    /// are.
    /// </summary>
    public void SetKnockedOut()
    {
        knockedOut = true;
        cooldown = 0;
        stunDuration = 0;
        hidden = 0;
        shielded = 0;
    }

    public int shieldedMitigation;
    public int shieldedDamage;
}
