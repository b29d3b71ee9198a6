/*
 * Keeps a list of text assets under the permanent manager folder and returns the first whose name
 * matches exactly, or null.
 */
using System.Collections.Generic;
using UnityEngine;

public class XmlFilesProxy : MonoBehaviour {
	public List<TextAsset> XMLFiles;

	public void Start()
	{
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
	}

	public TextAsset GetTextAssetByName(string fname)
	{
		foreach (TextAsset xmlVar in XMLFiles)
		{
			if (xmlVar.name == fname)
				return xmlVar;
		}
		return null;
	}
}
