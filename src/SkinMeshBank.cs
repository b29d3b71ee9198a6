using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SkinMeshInfo 
{
	public string		Name;
	public Object		PrefabObject;
}

public class SkinMeshBank : MonoBehaviour
{
	public string	Name;
	public List<SkinMeshInfo> SkinMeshs = new List<SkinMeshInfo>();

	private Dictionary<string, Object>	_objectMap = new Dictionary<string, Object>();

	private void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
		_objectMap.Clear(); // for correct deinitialization first
		
		foreach ( SkinMeshInfo skinMesh in SkinMeshs )
		{
			// Keys are lowercased so lookups ignore case. Names that differ only in case collapse
			// to the first entry. A null Name throws here.
			string skinName = skinMesh.Name.ToLower();
			
			if ( _objectMap.ContainsKey( skinName ) == false )
			{
				_objectMap.Add( skinName, skinMesh.PrefabObject );
			}
		}

		// We will not be needed this list once 
		// the information is fully loaded into a dictionary
		// so let's clean it up
		SkinMeshs.Clear();
	}

	/// <summary>
	/// prefabName must not be null, because it is lowercased before the lookup.
	/// </summary>
	public Object GetObject(string prefabName)
	{
		string name = prefabName.ToLower();

		return _objectMap.ContainsKey(name) ? _objectMap[name] : null;	
	}

}
