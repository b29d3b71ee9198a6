/*
 * Describes a room theme with a name, an id, and two prefab lists of default and optional
 * components. InitTheme records an instance number, and ListThemeComponents logs every component
 * name, which requires each list entry to be non-null.
 */
using UnityEngine;


public class HouseRoomTheme : MonoBehaviour {
	public string ThemeName;
	public int ThemeID;
	public GameObject[] DefaultComponents;
	public GameObject[] OptionalComponents;
	private int InstanceID;
	void Start()
	{
	}
	
	public void InitTheme(int instance)
	{
		this.InstanceID = instance;
	}
	
	public void ListThemeComponents()
	{
		for (int i=0;i<DefaultComponents.Length;i++)
		{
			Debug.Log ("Theme " + ThemeName + " Default Component " + DefaultComponents[i].name);
		}
		for (int i=0;i<OptionalComponents.Length;i++)
		{
			Debug.Log ("Theme " + ThemeName + " Optional Component " + OptionalComponents[i].name);
		}
	}
};
