using UnityEngine;

public class StageManager : MonoBehaviour 
{
	void Awake( )
	{
		GameFlow.StageManager= this;
	}
	
	void OnDestroy( )
	{
		GameFlow.StageManager = null;
	}
	// Update is called once per frame
	void Update () 
	{
		
	}
}
