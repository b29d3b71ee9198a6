/*
 * In Awake, registers itself with a StageController on the same GameObject, and it keeps a list of
 * props that register with it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneController : MonoBehaviour 
{
	
	public string SceneName;
	
	public PropController[] props;
	
	private List<PropController> _registeredPropsList = new List<PropController>();
	
	private StageController _stageController;
	
	// Use this for initialization
	void Awake () 
	{
		_stageController = gameObject.GetComponent<StageController>();
		
		if(_stageController == null)
		{
			Debug.Log("STAGE CONTROLLER IS NULL");
			return;
		}
		else
		{
			Debug.Log("STAGE CONTROLLER IS NOT NULL");
			_stageController.RegisterScene(this);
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
	
	public void RegisterProp(PropController aProp)
	{
		if(aProp == null) return;
		
		//if already registered, get outta here
		if(_PropExists(aProp) == true) return;
		
		//otherwise, add
		_registeredPropsList.Add(aProp);
	}
	
	
	/// <summary>
	/// Props count as duplicates by GameObject name, so a second prop whose name is already
	/// registered is not added.
	/// </summary>
	private bool _PropExists(PropController aProp)
	{
		foreach(PropController a in _registeredPropsList)
		{
			if(a.name == aProp.name)
				return true;
		}
		
		return false;
	}
	
}
