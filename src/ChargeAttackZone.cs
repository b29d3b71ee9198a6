/*
 * Registers itself with the player's charge-attack state while something is inside its trigger,
 * and unregisters when it leaves. Start copies the override values into ChargeAttackData and reads
 * the numeric object id. The three Unity trigger messages reach the TriggerHandler only while the
 * component is enabled. The handler then calls TriggerEnterCB or TriggerExitCB; stay has no
 * callback.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/MonkeyGadgets/ChargeAttackZone")]
public class ChargeAttackZone : DataComponentAccessor
{
	[MQ] public float OverrideChargeTimeDelay = 0.0f;
	[MQ] public Vector2 OverrideChargingSpeed = Vector2.zero;
	[MQ] public Vector2 OverrideChargingMaxDistance = Vector2.zero;
	
	public ChargeAttackItemData ChargeAttackData = null;
	private TriggerHandler _triggerHandler;
	private int _objectId = -1;
	
	public int ObjectId
	{
		get
		{
			return _objectId;	
		}
	}
	
	void OnTriggerEnter( Collider hit )      
	{
		if(base.enabled) 
		{
			_triggerHandler.OnTriggerEnter(hit);
		}
	}
	
	void OnTriggerStay( Collider hit )
	{
		if(base.enabled) 
		{
			_triggerHandler.OnTriggerStay(hit);
		}
	}
	
	void OnTriggerExit( Collider hit )
	{
		if(base.enabled) 
		{
			_triggerHandler.OnTriggerExit(hit);
		}
	}
	
	void Start()
	{
		GameFlow.PlayerInstantiated += PlayerInstantiated;
		// int.Parse throws if the ObjectUniqueId string is not a number, leaving the rest of Start
		// undone.
		_objectId = int.Parse(GetComponent<ObjectUniqueId>().ObjectId);
        ChargeAttackData.ChargeTimeDelay = OverrideChargeTimeDelay;
		ChargeAttackData.ChargingSpeed = OverrideChargingSpeed;
		ChargeAttackData.ChargingMaxDistance = OverrideChargingMaxDistance;
		_triggerHandler = new TriggerHandler( TriggerEnterCB, null, TriggerExitCB );
	}
	
	public void PlayerInstantiated(bool isIntantiated)
	{
		// Only a true notification unsubscribes, so the handler is rebuilt once per player
		// instantiation.
		if(isIntantiated)
		{
			GameFlow.PlayerInstantiated -= PlayerInstantiated;
			_triggerHandler = new TriggerHandler( TriggerEnterCB, null, TriggerExitCB );
		}
	}
	
	protected void TriggerEnterCB( Collider hit )
	{
		GameFlow.PlayerController.StateChargeAttack.AddChargeAttackZone(this);
	}
	
	protected void TriggerExitCB( Collider hit )
	{
		GameFlow.PlayerController.StateChargeAttack.RemoveChargeAttackZone(this);
	}

	void OnDisable()
	{
		GameFlow.PlayerInstantiated -= PlayerInstantiated;
	}
}
