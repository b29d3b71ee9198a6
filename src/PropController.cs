/*
 * Registers this prop in Awake with a SceneController on the same GameObject, logging whether one
 * was found.
 */
using UnityEngine;

public class PropController : MonoBehaviour 
{
	private SceneController _sceneController;
	
	// Use this for initialization
	void Awake () 
	{
		_sceneController = gameObject.GetComponent<SceneController>();
		
		if(_sceneController == null)
		{
			Debug.Log("SCENE CONTROLLER IS NULL");
			return;
		}
		else
		{
			Debug.Log("SCENE CONTROLLER IS NOT NULL");
			_sceneController.RegisterProp(this);
		}
	}
	
	void Start () 
	{
	}
	
	void Init()
	{
	}
	
	void Update()
	{
	}
}
