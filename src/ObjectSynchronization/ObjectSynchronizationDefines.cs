using UnityEngine;

namespace ObjectSynchronization {
	/// <summary>
	/// Projectile is 0, the value a generic create packet carries for a default projectile.
	/// </summary>
	public enum CreateObjectType
	{
		//The type of our projectile is specifying that it is a Projectile father class, which will vary between
		//Rockets, Kittapults boulders, etc. (but that is not what we want to create when parsing an APICreateObject packet).
		//When parsing a generic packet, for a Projectile, setting it to 0 means create a projectile using the 
		//default prefab. For modified weapons we can override in the future to specify the weapon prefab
		//to use. 
		Projectile
	}
	
	/// <summary>
	/// Values are positional from SwingingVine at 0 to QuestZone at 9; new kinds go at the end to
	/// keep the existing numbers.
	/// </summary>
	public enum InteractionObjectType
	{
		SwingingVine,
	    MovingPlatform,
	    Collectible,
	    Portal,
	    Target,
	    UnderwaterLayer,
	    AirFlowLayer,
	    NPC,
	    Launcher,
	    QuestZone
	}
}
