/*
 * Keeps an on/off flag for seven tribe filter buttons, all starting on. OnSpecialTools receives a
 * tribe name and flips that tribe's flag. It then swaps the button icon between the on and off
 * textures and reports the new state upwards through SendFilterMessage.
 */
using UnityEngine;

public class TribeFilters : MonoBehaviour
{
	public GameObject CRSFilter;
	public GameObject BONFilter;
	public GameObject OUTFilter;
	public GameObject SHDFilter;
	public GameObject GRSFilter;
	public GameObject WILFilter;
	public GameObject GENFilter;
	
	public Texture2D CRS_icon_on;
	public Texture2D BON_icon_on;
	public Texture2D OUT_icon_on;
	public Texture2D SHD_icon_on;
	public Texture2D GRS_icon_on;
	public Texture2D WIL_icon_on;
	public Texture2D GEN_icon_on;
    	
	public Texture2D CRS_icon_off;
	public Texture2D BON_icon_off;
	public Texture2D OUT_icon_off;
	public Texture2D SHD_icon_off;
	public Texture2D GRS_icon_off;
	public Texture2D WIL_icon_off;
	public Texture2D GEN_icon_off;
	
	public enum TribeType
	{
	    All = 0,
	    Crossroads = 1,
	    Bone = 2,
        Shadow = 3,
        Wild = 4,
        Outlaw = 5,
        Grease = 6,
        Unknown = 7,
        General = 8

	} 
	
	/// <summary>
	/// true selects the tribe's _icon_on texture, and each flag changes only through
	/// OnSpecialTools.
	/// </summary>
	private bool _CRSFilterOn = true;
	private bool _BONFilterOn = true;
	private bool _OUTFilterOn = true;
	private bool _SHDFilterOn = true;
	private bool _GRSFilterOn = true;
	private bool _WILFilterOn = true;
	private bool _GENFilterOn = true;
	
	public void OnSpecialTools(string text) {
	
	    // text is compared with the enum member names, such as Crossroads. All and Unknown have no
	    // branch, and any other text changes nothing.
	    if(text == TribeType.Crossroads.ToString()) {
		_CRSFilterOn = !_CRSFilterOn;
		CRSFilter.GetComponent<UIButton>().Content = new GUIContent(_CRSFilterOn ? CRS_icon_on : CRS_icon_off);
		SendFilterMessage(text, _CRSFilterOn);
	    }
	    else if(text == TribeType.Bone.ToString()) {
		// On the first call with Bone, the flag goes from true to false, the button shows
		// BON_icon_off, and the message carries Bone and false.
		_BONFilterOn = !_BONFilterOn;
		BONFilter.GetComponent<UIButton>().Content = new GUIContent(_BONFilterOn ? BON_icon_on : BON_icon_off);
		SendFilterMessage(text, _BONFilterOn);
	    }
	    else if(text == TribeType.Outlaw.ToString()) {
		_OUTFilterOn = !_OUTFilterOn;
		OUTFilter.GetComponent<UIButton>().Content = new GUIContent(_OUTFilterOn ? OUT_icon_on : OUT_icon_off);
		SendFilterMessage(text, _OUTFilterOn);
	    }
	    else if(text == TribeType.Shadow.ToString()) {
		_SHDFilterOn = !_SHDFilterOn;
		SHDFilter.GetComponent<UIButton>().Content = new GUIContent(_SHDFilterOn ? SHD_icon_on : SHD_icon_off);
		SendFilterMessage(text, _SHDFilterOn);
	    }
	    else if(text == TribeType.Grease.ToString()) {
		_GRSFilterOn = !_GRSFilterOn;
		GRSFilter.GetComponent<UIButton>().Content = new GUIContent(_GRSFilterOn ? GRS_icon_on : GRS_icon_off);
		SendFilterMessage(text, _GRSFilterOn);
	    }
	    else if(text == TribeType.Wild.ToString()) {
		_WILFilterOn = !_WILFilterOn;
		WILFilter.GetComponent<UIButton>().Content = new GUIContent(_WILFilterOn ? WIL_icon_on : WIL_icon_off);
		SendFilterMessage(text, _WILFilterOn);
	    }
        else if (text == TribeType.General.ToString())
        {
            _GENFilterOn = !_GENFilterOn;
            GENFilter.GetComponent<UIButton>().Content = new GUIContent(_GENFilterOn ? GEN_icon_on : GEN_icon_off);
            SendFilterMessage(text, _GENFilterOn);
        }
	}
	public void SendFilterMessage(string text, bool value) {
		// The receiver gets a single object[] argument, with the tribe name at 0 and the new flag
		// value as a bool at 1.
		object[] msg = new object[2];
		msg[0] = text;
		msg[1] = value;
		// Without SendMessageOptions this uses RequireReceiver, so Unity logs an error when no
		// object up the hierarchy has OnTribeFilters.
		this.gameObject.SendMessageUpwards("OnTribeFilters", msg);
	}
}
