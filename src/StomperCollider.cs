/*
 * Pushes the player out of a stomper; this trigger sits under a parent carrying a
 * StomperController and a collider. With PushUp set, a player who enters while the stomper rises
 * or waits up is lifted onto the top of the parent's bounds and attached to it as a moving
 * platform. Otherwise, a player under a descending stomper is placed at the bottom of its bounds
 * and driven down at the stomper's speed. A TriggerHandler, ticked in Update, passes trigger
 * messages to the enter and stay callbacks.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Stompers/StomperCollider")]
public class StomperCollider : MonoBehaviour {

	private TriggerHandler _triggerHandler;
	private MovingPlatformClient _movingPlatformClient;
	private StomperController _stomperController;
	public bool PushUp=true;
	
	public MovingPlatformClient MovingPlatformClient {
		get
		{
			// Looked up on the player the first time it is needed, then cached.
			if (_movingPlatformClient == null){
				_movingPlatformClient = GameFlow.Player.GetComponent<MovingPlatformClient>();
			}
			return _movingPlatformClient;
		}
	}
	
	public StomperController StomperController {
		get
		{
			if (_stomperController == null){
				// Taken from the parent and cached; the parent's collider bounds used below are
				// the stomper's.
				_stomperController= this.transform.parent.gameObject.GetComponent<StomperController>();
			}
			return _stomperController;
		}
	}
	
	// Note: CharacterController cannot send collsion messages...you need to call stuff directly.
	// You can use the standard Unity 'OnControllerColliderHit' but it sucks.
	
	
	private void OnTriggerEnter (Collider hit) {
		if(enabled) {
			_triggerHandler.OnTriggerEnter(hit);
		}
		
	}
	private void OnTriggerStay (Collider hit) {

		if(enabled) {
			_triggerHandler.OnTriggerStay(hit);
		}
	}

	private void OnTriggerExit (Collider hit) {
		
		if(enabled) {
			_triggerHandler.OnTriggerExit(hit);
		}
	}
	
	public void Awake () {
		
		_triggerHandler = new TriggerHandler(TriggerEnterCB,
												TriggerStayCB ,
											    null);
		
	}
	public void Update()
	{
		_triggerHandler.Update();
	
	}
	
	protected void TriggerEnterCB(Collider hit) {
		if (PushUp){
			
			if ((this.StomperController.State == Stomper_Movement.StomperState.GoingUp)
			    ||(this.StomperController.State == Stomper_Movement.StomperState.WaitUp)){
				GameFlow.PlayerController.transform.position= new Vector3(GameFlow.PlayerController.transform.position.x,this.transform.parent.collider.bounds.max.y,GameFlow.PlayerController.transform.position.z);
				this.MovingPlatformClient.SetPlatform(this.StomperController,MovingPlatformDefines.PlatformTypes.Basic,Vector3.zero);
			}
			
		}else{
			if (this.StomperController.State == Stomper_Movement.StomperState.GoingDown){
				
				GameFlow.PlayerController.transform.position= new Vector3(GameFlow.PlayerController.transform.position.x,this.transform.parent.collider.bounds.min.y,GameFlow.PlayerController.transform.position.z);
				// Descent speed is distance over time: the defaults 3 and 1 give a downward
				// velocity of 3 per second.
				var speed= this.StomperController.VerticalDistance/this.StomperController.DownMoveTime;
				GameFlow.PlayerController.AvatarPhys.VelocityY = -speed;

			}
		}
	}
	
	protected void TriggerStayCB(Collider hit) {
		if (PushUp){
			

			
		}else{
			if (this.StomperController.State == Stomper_Movement.StomperState.GoingDown){
				
				GameFlow.PlayerController.transform.position= new Vector3(GameFlow.PlayerController.transform.position.x,this.transform.parent.collider.bounds.min.y,GameFlow.PlayerController.transform.position.z);
				var speed= this.StomperController.VerticalDistance/this.StomperController.DownMoveTime;
				// While the player stays, the velocity is cleared first so only the stomper's
				// downward speed remains.
				GameFlow.PlayerController.AvatarPhys.StopVelocity();
				GameFlow.PlayerController.AvatarPhys.VelocityY = -speed;
			}
		}
	}
}
