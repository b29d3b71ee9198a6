/*
 * Decides whether the player may use a tribe ability, looked up either by enum value or by the
 * ability item's prefab name. Both public entry points lead to one private check per tribe. Each
 * check reads global game state: the inventory, the subscription flag and the player's tribe.
 * Access comes either from a starter item plus a trail pass or subscription, or from a
 * non-subscriber holding the tribe's item while belonging to that tribe. All members are static,
 * so calls need no instance and share no state kept here.
 */
using UnityEngine;

public class PlayerAbilityAccessTracker : MonoBehaviour
{
// ability item
    private static string ABIL_Glider01 = "ABIL_Glider01";
    private static string ABIL_GrapplingHook01 = "ABIL_GrapplingHook01";
    private static string ABIL_MysticCharm01 = "ABIL_MysticCharm01";
    private static string ABIL_SnowBoard02 = "ABIL_SnowBoard02";
    
// ability item for non-subscribers of the matching tribe
    private static string ABIL_Glider02 = "ABIL_Glider02";
    private static string ABIL_GrapplingHook02 = "ABIL_GrapplingHook02";
    private static string ABIL_SnowBoard01 = "ABIL_SnowBoard01";
    
// ability trail pass
    private static string COL_BON_TrailPass_Tribe01 = "COL_BON_TrailPass_Tribe01";
    private static string COL_SHD_TrailPass_Tribe01 = "COL_SHD_TrailPass_Tribe01";
    private static string COL_OUT_TrailPass_Tribe01 = "COL_OUT_TrailPass_Tribe01";
    private static string COL_WLD_TrailPass_Tribe01 = "COL_WLD_TrailPass_Tribe01";


	/// <summary>
	/// NONE and MEKTEK_ABILITY have no case in DoesPlayHaveAbilityAccess, so they always yield
	/// false.
	/// </summary>
	public enum Abilities
	{
		NONE,
	    SEADRAGON_ABILITY,
	    ICERAIDERS_ABILITY,
	    OOTU_ABILITY,
		CHIMFOO_ABILITY,
		MEKTEK_ABILITY,
	};
	
	/// <summary>
	/// Maps each enum value to its tribe check; a value with no case breaks out of the switch and
	/// returns false.
	/// </summary>
	public static  bool DoesPlayHaveAbilityAccess( Abilities ability )
	{
        switch( ability )
        {
            case Abilities.SEADRAGON_ABILITY:
                if( SeadragonAbilityCheck() )
                {
                    return true;
                }
                break;
            case Abilities.CHIMFOO_ABILITY:
                if( ChimFooAbilityCheck() )
                {
                    return true;
                }
                break;
            case Abilities.ICERAIDERS_ABILITY:
                if( IceRaidersAbilityCheck() )
                {
                    return true;
                }
                break;
            case Abilities.OOTU_ABILITY:
                if( OotuAbilityCheck() )
                {
                    return true;
                }
                break;
        }
		
		return false;
	}
	
	
	/// <summary>
	/// Picks the tribe check from the prefab name, so the starter and alternate variants of an item
	/// reach the same check. Any other prefab name returns false. Equals is called on PrefabName,
	/// so it must not be null.
	/// </summary>
	public static  bool DoesPlayHaveAbilityAccess( A2m.Server.ItemDescription abilityItemDescription )
	{
		if( abilityItemDescription.PrefabName.Equals( ABIL_Glider01 ) || abilityItemDescription.PrefabName.Equals( ABIL_Glider02 ) )
		{// Glider
	        if( SeadragonAbilityCheck() == true )
			{
				return true;
			}
		}
		else if( abilityItemDescription.PrefabName.Equals( ABIL_GrapplingHook01 ) || abilityItemDescription.PrefabName.Equals( ABIL_GrapplingHook02 ) )
		{// Grappling hook
            if( ChimFooAbilityCheck() == true )
			{
				return true;
			}
		}
		else if( abilityItemDescription.PrefabName.Equals( ABIL_MysticCharm01 ) )
		{// Mystic Charm
            if( OotuAbilityCheck() == true )
			{
				return true;
			}
		}		
		else if( abilityItemDescription.PrefabName.Equals( ABIL_SnowBoard02 ) || abilityItemDescription.PrefabName.Equals( ABIL_SnowBoard01 ) )
		{// Snowboard
            if( IceRaidersAbilityCheck() == true )
			{
				return true;
			}
		}				
		
		return false;
	}
    
    /// <summary>
    /// Uses ==, so a null PrefabName simply returns false.
    /// </summary>
    public static bool IsTribeAbility( A2m.Server.ItemDescription abilityItemDescription )
    {
        if( abilityItemDescription.PrefabName == ABIL_Glider01 || abilityItemDescription.PrefabName == ABIL_GrapplingHook01 || abilityItemDescription.PrefabName == ABIL_MysticCharm01 || abilityItemDescription.PrefabName == ABIL_SnowBoard02 )
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Example: a subscriber holding ABIL_Glider01 passes the first branch. A non-subscriber in the
    /// Outback tribe holding only ABIL_Glider02 passes the second. A subscriber holding only
    /// ABIL_Glider02 fails both.
    /// </summary>
    private static bool SeadragonAbilityCheck()
    {
        bool returnValue = false;
       
        if( GameFlow.InventoryManager.IsItemInInventory( ABIL_Glider01 ) )
    	{// user has the starter ability check trailpass or subscription
            if( GameFlow.InventoryManager.IsItemInInventory( COL_OUT_TrailPass_Tribe01 ) || 				
                GameFlow.Subscribe == true )
            {
                returnValue = true;
            }
        }

        // Runs only when the first branch failed. Because Subscribe must be false here, a
        // subscriber can gain access only through the starter item.
        if( returnValue == false &&
                 GameFlow.Subscribe == false && 
                 GameFlow.InventoryManager.IsItemInInventory( ABIL_Glider02 ) && 
                 GameFlow.InfoLevel.Tribe == A2m.Server.TribeType.Outback )
        {// a non-subscriber with the tribe's ability item checking the tribe they belong to
            returnValue = true;
        }
        
        return returnValue;
    }


    /// <summary>
    /// Same two-branch pattern as the glider check, using the grappling hook items, the SHD trail
    /// pass and the Shadow tribe.
    /// </summary>
    private static bool ChimFooAbilityCheck()
    {
        bool returnValue = false;
       
        if( GameFlow.InventoryManager.IsItemInInventory( ABIL_GrapplingHook01 ) )
    	{// user has the starter ability check trailpass or subscription
            if( GameFlow.InventoryManager.IsItemInInventory( COL_SHD_TrailPass_Tribe01 ) || 				
                GameFlow.Subscribe == true )
            {
                returnValue = true;
            }
        }
        if( returnValue == false &&
                 GameFlow.Subscribe == false && 
                 GameFlow.InventoryManager.IsItemInInventory( ABIL_GrapplingHook02 ) && 
                 GameFlow.InfoLevel.Tribe == A2m.Server.TribeType.Shadow )
        {// a non-subscriber with the tribe's ability item checking the tribe they belong to
            returnValue = true;
        }

        return returnValue;
    }
				

    /// <summary>
    /// Same pattern with the mystic charm, the BON trail pass and the Bone tribe. Both branches
    /// look for ABIL_MysticCharm01, so a non-subscriber in the Bone tribe holding it gets access
    /// without a trail pass.
    /// </summary>
    private static bool OotuAbilityCheck()
    {
        bool returnValue = false;
       
        if( GameFlow.InventoryManager.IsItemInInventory( ABIL_MysticCharm01 ) )
    	{// user has the starter ability check trailpass or subscription
            if( GameFlow.InventoryManager.IsItemInInventory( COL_BON_TrailPass_Tribe01 ) || 				
                GameFlow.Subscribe == true )
            {
                returnValue = true;
            }
        }
        if( returnValue == false &&
                 GameFlow.Subscribe == false && 
                 GameFlow.InventoryManager.IsItemInInventory( ABIL_MysticCharm01 ) && 
                 GameFlow.InfoLevel.Tribe == A2m.Server.TribeType.Bone )
        {// a non-subscriber with the tribe's ability item checking the tribe they belong to
            returnValue = true;
        }
        
        return returnValue;
    }


    /// <summary>
    /// Same pattern with the WLD trail pass and the Wild tribe; here ABIL_SnowBoard02 is the
    /// starter item and ABIL_SnowBoard01 the tribe item.
    /// </summary>
    private static bool IceRaidersAbilityCheck()
    {
        bool returnValue = false;
       
        if( GameFlow.InventoryManager.IsItemInInventory( ABIL_SnowBoard02 ) )
    	{// user has the starter ability check trailpass or subscription
            if( GameFlow.InventoryManager.IsItemInInventory( COL_WLD_TrailPass_Tribe01 ) || 				
                GameFlow.Subscribe == true )
            {
                returnValue = true;
            }
        }
        if( returnValue == false &&
                 GameFlow.Subscribe == false && 
                 GameFlow.InventoryManager.IsItemInInventory( ABIL_SnowBoard01 ) && 
                 GameFlow.InfoLevel.Tribe == A2m.Server.TribeType.Wild )
        {// a non-subscriber with the tribe's ability item checking the tribe they belong to
            returnValue = true;
        }
        
        return returnValue;
    }

    
}
