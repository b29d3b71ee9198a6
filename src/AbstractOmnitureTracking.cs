/*
 * Sends page-view and link analytics hits. Each hit is a dictionary of named values, turned into
 * flat XML and posted over HTTP from a coroutine. Subclasses fill the dictionary with the static
 * Put helpers, then call TrackOmniture or TrackOmnitureLink. Both refuse to send until
 * SetVisitorId has supplied an id. Those methods add the shared fields through PutCommonProperties
 * last, so common keys overwrite anything a caller set under the same name. The send runs on the
 * MonoBehaviour given to the constructor, and the local IPv4 address is looked up once and cached.
 */
using UnityEngine;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

public abstract class AbstractOmnitureTracking
{
    private const string URL = "http://YOUR_REPORT_SUITE_ID.112.2o7.net/b/ss//6";
    private const string REPORT_SUITE = "YOUR_REPORT_SUITE_ID";
    /// <summary>
    /// Standard .NET "u" pattern, the universal sortable form yyyy-MM-dd HH:mm:ss followed by Z;
    /// GetTimestamp converts to UTC first so the Z holds.
    /// </summary>
    private const string TIME_FORMAT = "u";
    private const string XML_VER = "1.0";
    private const string REFERRER = "";
    private const string DEFAULT_IP = "0.0.0.0";
    private const string XML_VER_KEY = "sc_xml_ver";
    private const string REFERRER_KEY = "referrer";
    private const string IP_KEY = "ipAddress";
    private const string REPORT_SUITE_KEY = "reportSuiteID";
    private const string VISITOR_ID_KEY = "visitorID";
    private const string TIMESTAMP_KEY = "timestamp";

    private String url;
    private String reportSuite;
    /// <summary>
    /// Null or empty blocks every tracking call; it is set only through SetVisitorId.
    /// </summary>
    private String visitorId;
    /// <summary>
    /// Cache filled by the first GetIpAddress call; once non-empty it is never looked up again for
    /// this instance.
    /// </summary>
    private String ipAddress;

    /*
     * If true, all logging calls will go to the Unity Console
     */
    public bool debug  = true;

    /// <summary>
    /// MonoBehaviour that runs the HTTP coroutines; when it is null, hits are still built but are
    /// dropped in AsyncHttpRequest.
    /// </summary>
    private MonoBehaviour del;

    /// <summary>
    /// Uses the built-in endpoint and report suite constants.
    /// </summary>
    protected AbstractOmnitureTracking(MonoBehaviour del) :
        this(URL, REPORT_SUITE, del)
    {
    }

    protected AbstractOmnitureTracking(string url, string reportSuite, MonoBehaviour del)
    {
        this.url = url;
        this.reportSuite = reportSuite;
        this.del = del;
    }

    public void SetVisitorId(string visitorId)
    {
        this.visitorId = visitorId;
    }

    /// <summary>
    /// Sends a page view whose events value is the empty string.
    /// </summary>
    protected void TrackOmniture(string pageName)
    {
        Dictionary<string, object> p = new Dictionary<string, object>();
        PutEvents(ref p);
        TrackOmniture(ref p, pageName);
    }

    /// <summary>
    /// Writes event66 under prop66 and eVar66 and sets the events list before taking the shared
    /// send path.
    /// </summary>
    protected void TrackOmnitureSimple(string pageName, string event66, string events)
    {
        Dictionary<string, object> p = new Dictionary<string, object>();
        PutProp(ref p, 66, event66);
        PutEvents(ref p, events);
        TrackOmniture(ref p, pageName);
    }
		
    /// <summary>
    /// Page-view path: visitor check, common fields, XML, then an asynchronous post; p is modified
    /// in place.
    /// </summary>
    protected void TrackOmniture(ref Dictionary<string, object> p, string pageName)
    {
        try
        {
            if(String.IsNullOrEmpty(visitorId))
            {
                if(debug)
                    Debug.Log("Visitor id is not set. No analytics will be sent");
                return;
            }

            // Runs after the caller's values, so reportSuiteID, visitorID, pageName, prop2/eVar2
            // and the other common keys always end up with the common values.
            PutCommonProperties(ref p, pageName);

            String postBody = ToXML(ref p);

            AsyncHttpRequest(url, postBody);
        }
        catch(Exception e)
        {
            // Logged even when debug is false; any failure here ends the hit without reaching the
            // caller, such as a DNS error in GetIpAddress or a null value in ToXML.
            Debug.Log("MQStats: Swallowing exception when tracking " + pageName + ": " + e);
        }
    }

    /// <summary>
    /// Link hit: the link name goes under both linkName and eVar77, and the page name is sent as
    /// the empty string.
    /// </summary>
    protected void TrackOmnitureLink(string linkName, string linkType, string events)
    {
        if(String.IsNullOrEmpty(visitorId))
        {
            if(debug)
                Debug.Log("Visitor id is not set. No analytics will be sent");
            return;
        }

        Dictionary<string, object> p = new Dictionary<string, object>();
        PutEvents(ref p, events);
        p["linkName"] = linkName;
        p["eVar77"] = linkName;
        p["linkType"] = linkType;
        PutCommonProperties(ref p, string.Empty);

        string postBody = ToXML(ref p);
        AsyncHttpRequest(url, postBody); 
    }

    /// <summary>
    /// Same as the three-argument overload, with event66 also written to prop66 and eVar66.
    /// </summary>
    protected void TrackOmnitureLink(string linkName, string linkType, string events, string event66)
    {
        if(String.IsNullOrEmpty(visitorId))
        {
            if(debug)
                Debug.Log("Visitor id is not set. No analytics will be sent");
            return;
        }

        Dictionary<string, object> p = new Dictionary<string, object>();
        PutEvents(ref p, events);
        p["linkName"] = linkName;
        p["eVar77"] = linkName;
        p["linkType"] = linkType;
        PutProp(ref p, 66, event66);
        PutCommonProperties(ref p, string.Empty);

        string postBody = ToXML(ref p);
        AsyncHttpRequest(url, postBody); 
    }


    /// <summary>
    /// The channel is mirrored into eVar49; setting it before the send stops PutCommonProperties
    /// from blanking both.
    /// </summary>
    protected static void PutChannel(ref Dictionary<string, object> p, string channel)
    {
        p["channel"] = channel;
        p["eVar49"] = channel;
    }

    protected static void PutHier(ref Dictionary<string, object> p, string hier)
    {
        p["hier1"] = hier;
    }

    protected static void PutEvents(ref Dictionary<string, object> p)
    {
        PutEvents(ref p, string.Empty);
    }

    protected static void PutEvents(ref Dictionary<string, object> p, string events)
    {
        p["events"] = events;
    }

    /// <summary>
    /// Writes one value under two keys built from num, e.g. num 12 gives prop12 and eVar12; an
    /// existing value under either key is replaced.
    /// </summary>
    protected static void PutProp(ref Dictionary<string, object> p, int num, System.Object val)
    {
        p["prop" + num] = val;
        p["eVar" + num] = val;
    }

    /*
     * Asynchronous request setup
     */
    private void AsyncHttpRequest(string URL, string postBody)
    {
        if(del == null)
        {
            Debug.Log("Delegate is null! Cannot send analytics event");
            return;
        }

        // debug is read at this moment, so changing it later does not affect a request already
        // started.
        del.StartCoroutine(HttpPost(URL, postBody, debug));
    }

    /// <summary>
    /// Coroutine that sends the body, waits for completion, optionally logs the reply, then
    /// disposes the request.
    /// </summary>
    private static IEnumerator HttpPost(string url, string postData, bool debug)
    {
        if(debug)
            Debug.Log("Analytics call: " + url + "\n"+ postData);

        WWW request;
        // A null or empty body sends a plain GET; otherwise the UTF-8 bytes make WWW issue a POST.
        if (!string.IsNullOrEmpty(postData))
        {
            byte[] postBytes = System.Text.Encoding.UTF8.GetBytes(postData);

            request = new WWW(url, postBytes);
        }
        else
        {
            request = new WWW(url);
        }

        // Yielding the WWW suspends the coroutine until the request finishes.
        yield return request;

        if(!request.isDone)
            yield return request;
        
        // The printed 200 is a fixed label shown whenever error is empty, not a status read from
        // the response.
        if(debug)
            Debug.Log("Analytics response: " + url + " " +
                        (String.IsNullOrEmpty(request.error)?"200":request.error) + " - " +
                        request.text);

        request.Dispose();
        request = null;
    }

    private void PutUserStats(ref Dictionary<string, object> p)
    {
        PutProp(ref p, 19, "unknown");
        PutProp(ref p, 20, "u");
        PutProp(ref p, 21, "0");
    }

    /*
     * Creates the common properties for the request
     */
    private void PutCommonProperties(ref Dictionary<string, object> p, string pageName)
    {
        // Adds the fields every hit carries, replacing any earlier values under these keys; the
        // timestamp is taken per hit in UTC.
        string v = visitorId;

        p[XML_VER_KEY] = XML_VER;
        p[REFERRER_KEY] = string.Empty;
        p[IP_KEY] = GetIpAddress();
        p[REPORT_SUITE_KEY] = this.reportSuite;
        p[VISITOR_ID_KEY] = v;
        p[TIMESTAMP_KEY] = GetTimestamp();
        p["pageName"] = pageName;

        PutProp(ref p, 2, pageName);

        // Fills channel and eVar49 only when PutChannel was not called, so a caller's channel
        // survives.
        if(!p.ContainsKey("channel"))
        {
            p["channel"] = string.Empty;
            p["eVar49"] = string.Empty;
        }

        PutProp(ref p, 33, "game");
        // The visitor id is also sent as prop40 and eVar40.
        PutProp(ref p, 40, v);

        PutProp(ref p, 43, "dlc");
    }

    private string GetIpAddress()
    {
        if(!string.IsNullOrEmpty(ipAddress))
            return ipAddress;

        ipAddress = DEFAULT_IP;

        IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());

        // The loop never breaks, so with several IPv4 addresses the last one listed wins.
        foreach (IPAddress addr in host.AddressList)
        {  
            if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                ipAddress = addr.ToString();
            }
        }

        return ipAddress;
    }

    /*
     * Formats the properties in om XML format for submission
     */
    private static string ToXML(ref Dictionary<string, object> p)
    {
        // Each entry becomes one tab-indented element named by its key, in dictionary enumeration
        // order, e.g. events with value event16 gives <events>event16</events>; keys and values
        // are appended as-is, and a null value throws on ToString.
        StringBuilder sb = new StringBuilder("<request>\n");
        foreach(KeyValuePair<string, object> kvp in p)
        {
            sb.Append("\t<").Append(kvp.Key).Append(">").Append(kvp.Value.ToString()).Append("</").Append(kvp.Key).Append(">\n");
        }
        sb.Append("</request>");
        return sb.ToString();
    }

    private static String GetTimestamp()
    {
        return DateTime.Now.ToUniversalTime().ToString(TIME_FORMAT);
    }
}
