using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The type argument matches the ulong session id written by PutSessionId.
/// </summary>
public abstract class AbstractKontagentTracking : AbstractAnalytics<ulong>
{
	private const string SOURCE_DLC = "10";
	private const string SOURCE_WEBPLAYER = "20";

	/// <summary>
	/// Kontagent API key. It must be provided before using this object.
	/// </summary>
	public string baseUrl;
	public string apiKey;

	/// <summary>
	/// Set to false to disable tracking.
	/// </summary>
	public bool enabled;

	private const string URL_APP_ADD = "/apa/";
	private const string URL_PAGE_VIEW = "/pgr/";
	private const string URL_CUSTOM_EVENT = "/evt/";
	private const string URL_USER_INFO = "/cpu/";

	private const string STR1 = "st1";
	private const string STR2 = "st2";
	private const string STR3 = "st3";
	private const string JSON_DATA = "data";

	private const int MAX_NAME_LENGTH = 32;

	// For tracking the interval checks like Flurry
	private uint eventsIninterval = 0;
	//for page tracking like flurry also, but this time the object will diretally sedn one but only once eahc session.
	private bool hasSentEvents = false;
	// For activation of the coroutine
	private bool keepAliveActive = false;

	/// <summary>
	/// Only TrackCustomEvent checks this; when it returns false the event is dropped.
	/// </summary>
	protected abstract bool Setup();

	// Contructor
	protected AbstractKontagentTracking(MonoBehaviour del) : base(del)
	{
	}

	
	/// <summary>
	/// p needs "pageName" and "prop37". A missing "prop37" throws, and its value must convert to
	/// 0..65535. The whole of p, pageName included, is sent as JSON.
	/// </summary>
	public void TrackCustomEventMap(ref Dictionary<string, object> p, string label1)
	{
		if (!p.ContainsKey("pageName"))
		{
			return;
		}

		ushort level = Convert.ToUInt16(p["prop37"]);

		// json encoding
		string jsonData = LitJson.JsonMapper.ToJson(p);

		TrackCustomEvent(ref p, p["pageName"].ToString(), label1, null, null, 0, level, jsonData);
	}

	public void TrackCustomEvent(string pageName,
		                            string label1 = null, string label2 = null, string label3 = null, 
		                            int arbitraryValue = 0, ushort level = 0, string jsonData = null)
	{
		Dictionary<string, object> p = new Dictionary<string, object>();

		TrackCustomEvent(ref p, pageName, label1, label2, label3, arbitraryValue, level, jsonData);
	}

	public void TrackCustomEvent(ref Dictionary<string, object> p, string pageName,
		                            string label1 = null, string label2 = null, string label3 = null, 
		                            int arbitraryValue = 0, ushort level = 0, string jsonData = null)
	{
		if (!Setup())
		{
			return;
		}

		if (pageName == null)
		{
			return;
		}

		// check tracking enabled
		if (!enabled)
		{
			return;
		}

		// prepare json data structure
		Dictionary<string, object> data = new Dictionary<string, object>();

		// string normalize: removing forward/backward slashes, spaces, underscores and dashes
		string name = pageName.Replace("/", string.Empty).Replace("\\", string.Empty).Replace(" ", string.Empty).Replace("_", string.Empty).Replace("-", string.Empty);

		// trimming n[ame] to 32 chars
		if (name.Length > MAX_NAME_LENGTH)
		{
			// Truncation happens after normalizing, so the 32-character limit counts only the
			// characters that remain.
			name = name.Substring(0, MAX_NAME_LENGTH);
		}
	
		PutCommonProp(ref data);
		PutProp(ref data, "n", name);

		// optional properties
		if (arbitraryValue != 0)
		{
			PutProp(ref data, "v", arbitraryValue);
		}
		if (level != 0)
		{
			PutProp(ref data, "l", level);
		}
		if (jsonData != null)
		{
			// Base64 can contain '+', '/' and '=', which PutProp escapes by default before they go
			// into the query string.
			byte[] byteData = Encoding.UTF8.GetBytes(jsonData);
			string base64 = System.Convert.ToBase64String(byteData);
			PutProp(ref data, JSON_DATA, base64);
		}

		// labels trimming
		if (!string.IsNullOrEmpty(label1))
		{
			// trimming label1 to 32 chars
			if (label1.Length > MAX_NAME_LENGTH)
			{
				label1 = label1.Substring(0, MAX_NAME_LENGTH);
			}
			PutProp(ref data, STR1, label1);
		}
		if (!string.IsNullOrEmpty(label2))
		{
			// trimming label2 to 32 chars
			if (label2.Length > MAX_NAME_LENGTH)
			{
				label2 = label2.Substring(0, MAX_NAME_LENGTH);
			}
			PutProp(ref data, STR2, label2);
		}

		if (!string.IsNullOrEmpty(label3))
		{
			// trimming label3 to 32 chars
			if (label3.Length > MAX_NAME_LENGTH)
			{
				label3 = label3.Substring(0, MAX_NAME_LENGTH);
			}
			PutProp(ref data, STR3, label3);
		}

		string url = BuildUrl(URL_CUSTOM_EVENT, ref data);
		SendEvent(url, null);
	}

	// Coroutine, if not called, pageviews will stop sending
	public IEnumerator KeepAlive()
	{
		while (true)
		{
			// Every 30 seconds a heartbeat goes out only if no events were counted, and the
			// counter is then reset for the next window.
			yield return new WaitForSeconds(30.0f);

			if (!HasSentEventsThisInterval())
			{
				Heartbeat();
			}

			ResetIntervalTracking();
		}
	}

	/// <summary>
	/// Called whenever user info is know (after collecting userID)
	/// </summary>
	/// <param name="birthday"></param>
	/// <param name="gender"></param>
	protected virtual void TrackUserInfo(DateTime birthday, char gender)
	{
		if (!enabled)
		{
			return;
		}

		Dictionary<string, object> p = new Dictionary<string, object>();

		PutCommonProp(ref p);
		// year
		PutProp(ref p, "b", birthday.ToString("yyyy"));
		// gender
		PutProp(ref p, "g", gender);
		PutSource(ref p);

		string url = BuildUrl(URL_USER_INFO, ref p);
		SendEvent(url, null);
	}

	/// <summary>
	/// Main Kontagent tracking API (AppAdded)
	/// </summary>
	/// <param name="trackingShortId">"su" argument in the tracking URL</param>
	protected virtual void TrackApplicationAdd(string trackingShortId = null)
	{
		if (!enabled)
		{
			return;
		}

		Dictionary<string, object> p = new Dictionary<string, object>();

		PutCommonProp(ref p);

		if (trackingShortId != null)
		{
			PutProp(ref p, "su", trackingShortId);
		}


		string url = BuildUrl(URL_APP_ADD, ref p);
		SendEvent(url, null);
	}


	protected void Heartbeat()
	{
		if (!enabled)
		{
			return;
		}

		Dictionary<string, object> p = new Dictionary<string, object>();

		PutCommonProp(ref p);
		PutPageName(ref p, "keepAlive");

		string url = BuildUrl(URL_PAGE_VIEW, ref p);
		SendEvent(url, null);
	}

	private void SendEvent(string url, string postBody)
	{
		AsyncHttpRequest(url, postBody);
	}

	protected string BuildUrl(string api, ref Dictionary<string, object> p)
	{
		// The URL is built from baseUrl, apiKey, the API path and the query string, in that order,
		// with no separators added.
		return baseUrl + apiKey + api + BuildQueryString(ref p);
	}

	/// <summary>
	/// Helper function to put all commonly used Kontagent tracking properties
	/// </summary>
	protected void PutCommonProp(ref Dictionary<string, object> p)
	{
		// Every request carries the session id and a timestamp.
		PutSessionId(ref p, sessionId);
		Debug.Log("Putting session id " + sessionId);
		PutTimestamp(ref p);
	}

	/// <summary>
	/// JSON serialization and BASE64 encoding of a dictionary
	/// </summary>
	protected static void PutDataProp(ref Dictionary<string, object> p, ref Dictionary<string, object> data)
	{
		if (data == null || data.Count == 0)
		{
			return;
		}

		// data JSON serialization
		string dataJson = LitJson.JsonMapper.ToJson(data);

		// base64 encoding
		PutProp(ref p, JSON_DATA, System.Convert.ToBase64String(Encoding.UTF8.GetBytes(dataJson)), false);
	}

	protected static void PutPageName(ref Dictionary<string, object> p, string pageName)
	{
		PutProp(ref p, "u", pageName);
	}

	// f (source) = 10 for DLC, 20 for webplayer
	protected static void PutSource(ref Dictionary<string, object> p)
	{
		// Always sends the DLC code; SOURCE_WEBPLAYER is never written here.
		PutProp(ref p, "f", SOURCE_DLC, false);
	}

	protected static void PutTimestamp(ref Dictionary<string, object> p)
	{
		// current UTC time
		DateTime currentTime = DateTime.UtcNow;

		// ts (timestamp) = UTC unix timestamp (number of seconds since 1970-01-01T00:00:00Z)
		long unixTimestamp = (long)Variables.DateTimeToUnixTimestamp(currentTime);
        
		// Unescaped, so the long is written through its ToString, as whole seconds.
		PutProp(ref p, "ts", unixTimestamp, false);
	}

	protected static void PutSessionId(ref Dictionary<string, object> p, ulong id)
	{
		// s (custom session id) (do not escape)
		PutProp(ref p, "s", id, false);
	}

	protected static void PutProp(ref Dictionary<string, object> p, string key, object val, bool escape = true)
	{
		// A null value leaves the key absent rather than empty.
		if (val == null)
		{
			Debug.Log("Will not write a null value to the dictionary: key=" + key);
			return;
		}

		// Escaped values are stored as strings. Unescaped ones keep their object and are formatted
		// only when the query string is built.
		p[key] = (escape ? WWW.EscapeURL(val.ToString()) : val);
	}


	// To clear the event treshold.
	protected void ResetIntervalTracking()
	{
		eventsIninterval = 0;
	}
	// True if events have been sent during the said interval.
	protected bool HasSentEventsThisInterval()
	{
		return eventsIninterval != 0;
	}

	/// <summary>
	/// Transform the prop dictionary into a get formatted query string
	/// </summary>
	private static string BuildQueryString(ref Dictionary<string, object> p)
	{
		StringBuilder sb = new StringBuilder();

		bool first = true;
		sb.Append('?');
		// Parameter order follows dictionary enumeration. Keys and values are appended as stored,
		// so any escaping must already be done in PutProp. An empty dictionary yields just "?".
		foreach (KeyValuePair<string, object> kv in p)
		{
			if (!first)
			{
				sb.Append('&');
			}
			else
			{
				first = false;
			}
			sb.Append(kv.Key).Append('=').Append(kv.Value);
		}

		return sb.ToString();
	}

}
