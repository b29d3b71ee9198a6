/*
 * Collects the names passed to OnCollected in RemovedObjects and logs each one; LoadUnitLoading is
 * only stored.
 */
using UnityEngine;
using System.Collections.Generic;
    
public class GameStatusManager : MonoBehaviour {
	
	public bool LoadUnitLoading = false;
    public List<string> RemovedObjects = new List<string>();
	
	void Awake () {
		
	}
	
	// Use this for initialization
	void Start () {
		
	}
			
    void OnCollected(string objectName)    
    {
		RemovedObjects.Add(objectName);		
		GameFlow.Log("Removed object : " + objectName);
    }
}
