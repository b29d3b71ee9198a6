/*
 * Passes trigger callbacks from its collider to a TriggerHandler while the component is enabled,
 * and acts only on entry. If the parent's LinearPlatform is moving toward either end on entry, the
 * player is snapped to the top of the parent collider's bounds. The player is then attached to
 * that platform as a basic platform client.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Platforms/PlatformCollider")]
public class PlatformCollider : MonoBehaviour {
	
	private TriggerHandler _triggerHandler;
	
	void OnTriggerEnter(Collider hit)
	{
		if(enabled)
			_triggerHandler.OnTriggerEnter(hit);
	}
	
	void OnTriggerStay(Collider hit)
	{
		if(enabled)
			_triggerHandler.OnTriggerStay(hit);
	}
	
	void OnTriggerExit(Collider hit)
	{
		if(enabled)
			_triggerHandler.OnTriggerExit(hit);
	}	
	
	public void Awake()
	{
		// Only the enter callback is given; stay and exit are null.
		_triggerHandler = new TriggerHandler(TriggerEnterCB, null, null);
	}
	
	public void Update()
	{
		_triggerHandler.Update();
	}	
	
	protected void TriggerEnterCB(Collider hit)
	{
		MovingPlatformClient platformClient = GameFlow.Player.GetComponent<MovingPlatformClient>();
			
		// Reads the parent's State, which the platform updates from its movement's state changes.
		LinearPlatform platform = transform.parent.gameObject.GetComponent<LinearPlatform>();
		if(platform.State == Platform_Linear_Movement.LinearPlatformState.GoingToEndPoint || platform.State == Platform_Linear_Movement.LinearPlatformState.GoingToStartPoint)
		{
			GameFlow.PlayerController.transform.position = new Vector3(
					GameFlow.PlayerController.transform.position.x, 
					transform.parent.collider.bounds.max.y, 
					GameFlow.PlayerController.transform.position.z);
				
			platformClient.SetPlatform(platform, MovingPlatformDefines.PlatformTypes.Basic, Vector3.zero);	
		}
	}
}
