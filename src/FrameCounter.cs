using UnityEngine;

/// <summary>
/// Add this script to a GameObject in the scene to profile how many
/// times (frames) per second unity calls Update and LateUpdate
/// </summary>
[AddComponentMenu("UI/HUD/Windows/SubWindow/Chat/UIChatLog")]
public class FrameCounter : MonoBehaviour 
{
	// Local Variables
	public int UpdateIterations;		/// <counter for the times unity calls Update()
	public int LateUpdateIterations;	/// <counter for the times unity calls LateUpdate()
	public bool PrintEnabled;			/// <flag to turn this script on and off without modification
	
	/// <summary>
	/// Event handler to allow turning this script on and off without modification
	/// </summary>
	public void OnEnablePrint()
	{
		// Printing can be switched on by this handler but nothing here turns it back off.
		PrintEnabled = true;
	}
	
	/// <summary>
	/// Initialization of the script
	/// </summary>
	public void Start() 
	{
		// Reparents under the permanent UI folder so the counter sits with the other lasting UI
		// objects.
		gameObject.transform.parent	= RoomManager.GetPermanentUIFolder().transform;
		UpdateIterations = 0;		
		LateUpdateIterations = 0;
	}
	
	/// <summary>
	/// Each game frame, this will be called by unity
	/// </summary>
	public void Update() 
	{
		// Counting and logging happen only while printing is enabled, so disabled frames are not
		// counted.
		if( PrintEnabled ) 
		{
			//increment the update counter for each update
			UpdateIterations++;
			
			// output the updated counter with console identification
			Debug.Log("FrameCounter Update # " + UpdateIterations.ToString());
		}
	}
	
	/// <summary>
	/// Each game frame, this will be called by unity
	/// </summary>
	public void LateUpdate() 
	{
		// Counted separately from Update so the two call rates can be compared.
		if( PrintEnabled ) 
		{
			//increment the late update counter for each update
			LateUpdateIterations++;
			
			// output the updated counter with console identification
			Debug.Log("FrameCounter LateUpdate # " + LateUpdateIterations.ToString());
		}
	}
}
