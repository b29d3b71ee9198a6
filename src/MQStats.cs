/*
 * Turns game events into analytics hits and sends each one twice: as an XML HTTP POST and to a
 * second event-map tracker. Each public tracking method fills a string-keyed dictionary with its
 * own fields. It then hands the dictionary to TrackOmniture or TrackOmnitureLink, which add the
 * shared fields, serialize the map with ToXML, post it through a coroutine started on a
 * MonoBehaviour, and pass the same map to Kontagent. Callers can also dispatch by name through
 * track, which finds a public method by reflection. Ping, frame rate, balances and level are
 * cached as strings by setters, and the IP address and coroutine host are resolved lazily and
 * kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using A2m.Server;
using UnityEngine;
using static Analytics;

/// <summary>
/// MQ abstraction around Omniture
/// </summary>
public class MQStats 
{
    /// <summary>
    /// Endpoint that every hit is posted to; both TrackOmniture and TrackOmnitureLink pass it to
    /// AsyncHttpRequest.
    /// </summary>
    private const string URL = "http://analytics.example/b/ss//6";
    private const string USER_AGENT = "DraraRexClient";
    private const string TIME_FORMAT = "u";	// universal sortable...no milliseconds
    private const string XML_VER = "1.0";
    private const string REFERRER = "";
    /// <summary>
    /// Sent as the IP in the web player, and cached as the fallback when the DNS lookup finds no
    /// IPv4 address.
    /// </summary>
    private const string DEFAULT_IP = "0.0.0.0";
    private const string REPORT_SUITE = "REPORT_SUITE_ID";

    /// <summary>
    /// These keys become XML element names in ToXML, so each one must be a valid element name.
    /// </summary>
    private const string XML_VER_KEY = "sc_xml_ver";
    private const string REFERRER_KEY = "referrer";
    private const string IP_KEY = "ipAddress";
    private const string REPORT_SUITE_KEY = "reportSuiteID";
    private const string VISITOR_ID_KEY = "visitorID";
    private const string TIMESTAMP_KEY = "timestamp";
	
	// Kontagent analytics uses this as a key to identify data from omniture
	private const string KONTAGENT_LABEL = "Omniture";
    
    //
    // instance variables
    //
    private string ipAddress;
    /// <summary>
    /// Host for the HttpPost coroutine; GetDelegate fills it on first use.
    /// </summary>
    private MonoBehaviour del;
    /// <summary>
    /// These stay as strings so PutCommonProperties can store them directly; each reads "0" until
    /// its setter runs.
    /// </summary>
    private string ping = "0";
    private string fps = "0";
    private string bananas = "0";
    private string nc = "0";
    private string monkeyLevel = "0";
    
    /// <summary>
    /// Nothing is set up here; every cached value has a default, and the IP and coroutine host are
    /// resolved on first send.
    /// </summary>
    public MQStats()
    {
    }
   
    public void setAvgPingTime(object ping)
    {
    }

    public void setFramerate(object fps)
    {
    }

    // HudAchievementScreen
    public void trackAchievement(object achieveId, object milestoneId)
    {
        // Sends only a page name with an empty events field, e.g. achieveId 3 and milestoneId 2
        // give "/Achievement 3/Milestone 2".
        TrackOmniture("/Achievement " + achieveId + "/Milestone " + milestoneId);
    }

	// CastleProvider
	public void trackAchievementComplete(object achieveId)
	{
		TrackOmniture("/Achievement Complete" + achieveId);
	}
	
	// CommandProxy
    public void deleteItem(object userCountry, object userGender, object userAge, object itemID, object region, object area)
	{
        var props = new Dictionary<string, object> { };
        // Example: "US", "m", 10, item 55, region "Jungle", area "A" give hier1 "US/m/10/Deleted
        // 55/Jungle/A".
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/Deleted " + itemID + "/" + region + "/" + area);
        PutEvents(ref props, "event47");
        PutUserStats(ref props);
        TrackOmniture(ref props, "/Deleted " + itemID + "/" + region + "/" + area);
    }

    public void consumeItem(object itemId, object petType)
	{
        var props = new Dictionary<string, object>{};
        // PutItem calls ToString on the id, so a null itemId throws here, before TrackOmniture's
        // try block, and the exception reaches the caller.
        PutItem(ref props, itemId);
        PutPetType(ref props, petType);
		TrackOmniture(ref props, "/ConsumeItem/ " + itemId);
	}
	
	// VendorController : FancyHudWindow
    public void viewProducts(object vendorGoId, object vendorId, object pProducts)
    {
        var props = new Dictionary<string, object>{ };
        PutVendorId(ref props, vendorId);
        PutNcBalance(ref props);
        PutEvents(ref props, "prodView,event65");
        // The products key is always present and empty, so the XML carries an empty products
        // element.
        props["products"] = String.Empty;
        TrackOmniture(ref props, "Vendor Store");
    }

    public void buyProducts(object vendorGoId, object vendorId, object pProducts, object isGift)
	{
        var props = new Dictionary<string, object>{};
        PutVendorId(ref props, vendorId);
        TrackOmniture(ref props, "/BuyProducts/");
    }

    // UCAQuest, UCAFarm3 Prefab
    public void trackLoadUnit(
         object levelId
        ,object loadUnitId
        ,object userCountry
        ,object userGender
        ,object userDob
        ,object userAccountAge
        ,object host
        ,object additionalArgs
    )
    {
        // Example: levelId 4 and loadUnitId 7 give key "4.7" and page name "/loadUnit.4.7".
        var loadUnitKey = levelId + "." + loadUnitId;
        var props = new Dictionary<string, object>{};
        // Setting channel here stops PutCommonProperties from filling it with the region.
        props["channel"] = "loadUnits";
        PutHier(ref props, userCountry + "/" + userGender + "/" + userDob + "/" + userAccountAge + "/" + loadUnitKey); 
        // PutUserStats is not called in this method, so the account age stays in prop22 instead of
        // being reset to "0".
        PutProp(ref props, 22, userAccountAge);
        PutProp(ref props, 37, levelId);
        TrackOmniture(ref props, "/loadUnit." + loadUnitKey);
    }

    // VendorController : FancyHudWindow, Popup_Vendor : IPopupBase
    public void addProduct(object pProduct)
    {
    }

    // VendorController : FancyHudWindow
    public void removeProduct(object pProduct)
    {
    }

    // vendorprodpage.prefab
    public void trackGetNC()
    {
        // A link hit carries no page name; PutCommonProperties writes an empty pageName, prop2 and
        // eVar2.
        TrackOmnitureLink("NC Mall Get NC Button", "o", "event60");
    }

    // VendorController : FancyHudWindow
    public void buyTrailKey(object pProduct)
    {
    }
    
    // ReferAFriendDialog.cs
    public void trackReferInvite()
        {
    }
    
    // ReferAFriend+AcceptPopup.cs
    public void trackReferAccept()
    { 
    }

    // defeatdlg.prefab Popup_DefeatDialog
    public void monkeyDeath()
    {
        TrackOmnitureLink("Monkey Death", "o", "event5");
    }

    // TribeModel.cs

    public void tribeMemberUpdate(object tribeId)
    {
        var props = new Dictionary<string, object>{};
        // The tribe id goes into prop63 and eVar63, and the events field is sent empty.
        PutProp(ref props, 63, tribeId);
        PutEvents(ref props);
        TrackOmniture(ref props, "TribeMemberUpdate");
    }
	
	// UCABehaviour
	public void emoteSelectionStarted(object emoteList)
	{
        var props = new Dictionary<string, object>{};
        // ToXML calls ToString on every value, so a null list makes TrackOmniture catch the
        // exception and drop the hit with a log line.
        props["list2"] = emoteList;
        PutEvents(ref props, "event59");
        TrackOmniture(ref props, "Popup/Emotes");
    }

    public void emoteSelected(object emoteName)
     {
        var props = new Dictionary<string, object>{};
        props["list2"] = emoteName;
        PutEvents(ref props, "event59");
        TrackOmniture(ref props, "Popup/EmoteSelected");
    }

     // HudChooseItem
    public void trackMembershipPopup()
     {
        // Members produce no hit at all; only non-members are counted for this popup.
        if (IsMember()) return;
        var props = new Dictionary<string,object>{};
        PutProp(ref props, 66, "Hud membership");
        PutEvents(ref props, "event59");
        TrackOmniture(ref props, "Popup Hud membership"); 
    }

    public void linkMembership()
    {
        TrackOmnitureLink("In game - Hud Become a member", "o", "event60");
    }

    // FancyHudWinows: MapHud
    public void trackMapPopup()
    {
        var props = new Dictionary<string,object>{};
        PutProp(ref props, 66, "Popup Map");
        PutEvents(ref props, "event59");
        TrackOmniture(ref props, "Popup Map");
    }

    public void linkMapMembership()
    {
        // Same member filter as trackMembershipPopup; the four-argument link overload also records
        // "Popup Map" in prop66 and eVar66.
        if (IsMember()) return;
        TrackOmnitureLink("Map Become a member", "o", "event60", "Popup Map");
    }

    // FancyHudWindows: VendorController
    public void trackNCPopup()
    {
        var props = new Dictionary<string,object>{};
        PutProp(ref props, 66, "NC Mall Not enough NC");
        PutEvents(ref props, "event35");
        TrackOmniture(ref props, "Popup NC Mall Not enough NC"); 
    }

    // Popup_LevelUp.cs
    public void trackLevelUp()
    {
        // Arguments are page name, then the prop66 value, then events, which is the order
        // TrackOmnitureSimple expects.
        TrackOmnitureSimple("Popup Level up", "Level up", "event59");
    }

    public void linkLevelUpPickItem()
    {
        TrackOmnitureLink("In game - Level up Pick Item", "o", "event60", "Level up");
    }

    // PetsBar.cs
    public void trackPetsPopup()
    {
        TrackOmnitureSimple("Popup Access to Pets", "Access to Pets", "event59");
    }

    public void linkPets()
    {
        if (IsMember()) return;
        TrackOmnitureLink("In game - Access to Pets", "o", "event60", "Access to Pets");
    }

    public void applicationStarted(object host)
    {
        var props = new Dictionary<string, object>{};
        // The fixed channel "Application" keeps the region out of the channel field for start and
        // close hits.
        props["channel"] = "Application";
        PutHier(ref props, "applicationStart");
        PutProp(ref props, 27, "DLC");
        PutProp(ref props, 28, host);
        TrackOmniture(ref props, "/applicationStart");
	}

    public void applicationClosed()
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Application";
        PutHier(ref props, "applicationClose");
        PutProp(ref props, 27, "DLC");
        TrackOmniture(ref props, "/applicationClose");
    }
    
    public void avatarSelectStart(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object host
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Adoption";
        // Every avatar step shares this layout; only the last hier1 segment and the page name
        // differ, and PutEvents with no list sends events empty.
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/monkeyAvatarSelectStart");
        PutProp(ref props, 33, "Adoption Screen");
        PutUserStats(ref props);
        PutEvents(ref props);
        TrackOmniture(ref props, "/monkeyAvatarSelectStart");
    }
    
    public void avatarSelected(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object host
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Adoption";
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/monkeyAvatarSelected");
        PutProp(ref props, 33, "Adoption Screen");
        PutUserStats(ref props);
        PutEvents(ref props);
        TrackOmniture(ref props, "/monkeyAvatarSelected");
    }
    
    public void avatarCreationStart(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object host
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Adoption";
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/monkeyCreationStart");
        PutProp(ref props, 33, "Adoption Screen");
        PutUserStats(ref props);
        PutEvents(ref props);
        TrackOmniture(ref props, "/monkeyCreationStart");
    }
    
    public void avatarCreated(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object host
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Adoption";
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/monkeyAvatarCreated");
        PutProp(ref props, 33, "Adoption Screen");
        PutUserStats(ref props);
        PutEvents(ref props);
        TrackOmniture(ref props, "/monkeyAvatarCreated");
    }
    
    public void avatarNamed(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object host
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Adoption";
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/monkeyAvatarNamed");
        PutProp(ref props, 33, "Adoption Screen");
        PutUserStats(ref props);
        PutEvents(ref props);
        TrackOmniture(ref props, "/monkeyAvatarNamed");
    }
    
    public void brandedLoader(object advertiserName)
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Application";
        // A null advertiser gives an empty hier1, and string concatenation treats null as empty,
        // so the page name becomes "Branded Loader - ".
        PutHier(ref props, advertiserName == null ? string.Empty : advertiserName.ToString());
        TrackOmniture(ref props, "Branded Loader - " + advertiserName);
    } 
    
    public void enterLocation(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object region
        ,object area
    )
    {
        var props = new Dictionary<string, object>{};
        // Because the key now exists, PutCommonProperties keeps this value even if region is null;
        // a null then makes ToXML throw, and the hit is dropped.
        props["channel"] = region;
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Entering " + region + " " + area);
        PutUserStats(ref props);
        TrackOmniture(ref props, "/Entering " + region + " " + area);
    }
    
    public void exitLocation(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object region
        ,object area
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = region;
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Exit " + region + " " + area);
        PutUserStats(ref props);
        TrackOmniture(ref props, "/Exit " + region + " " + area);
    }

    public void enterArena(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object region
        ,object area
        ,object arena
        ,object numberInGroup
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = region;
        // Example: arena "Pit", region "Jungle", area "A" give the path ending "/Entering Arena
        // Pit/Jungle/A".
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Entering Arena " + arena + "/" + region + "/" + area);
        PutUserStats(ref props);
        TrackOmniture(ref props, "/Entering Arena " + arena + "/" + region + "/" + area);
    }
    
    public void exitArena(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object region
        ,object area
        ,object arena
        ,object numberInGroup
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = region;
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Exiting Arena " + arena + "/" + region + "/" + area);
        PutUserStats(ref props);
        TrackOmniture(ref props, "/Exiting Arena " + arena + "/" + region + "/" + area);
    }
    
    public void startQuest(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object questName
        ,object questID
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Quest";
        // The quest name goes in prop13 and eVar13 and the id in prop14 and eVar14, alongside the
        // page name.
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Started Quest " + questName);
        PutUserStats(ref props);
        PutProp(ref props, 13, questName);
        PutProp(ref props, 14, questID);
        PutEvents(ref props, "event8");
        TrackOmniture(ref props, "/Started Quest " + questName);
    }

    public void trackedObjectReached(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object identifier
        ,object questID
        )
        {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Quest";
        // Same layout as startQuest, with the tracked object's identifier in place of the quest
        // name.
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Tracked Object Reached " + identifier);
        PutUserStats(ref props);
        PutProp(ref props, 13, identifier);
        PutProp(ref props, 14, questID);
        PutEvents(ref props, "event8");
        TrackOmniture(ref props, "/Tracked Object Reached " + identifier);
    }

    public void startQuest2(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object questName
        ,object questID
        ,object region
    )
    {
        var props = new Dictionary<string, object>{};
        // Differs from startQuest only in using the caller's region as channel instead of "Quest".
        props["channel"] = region;
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Started Quest " + questName);
        PutUserStats(ref props);
        PutProp(ref props, 13, questName);
        PutProp(ref props, 14, questID);
        PutEvents(ref props, "event8");
        TrackOmniture(ref props, "/Started Quest " + questName);
    }
    
    public void questStep(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object questName
        ,object questStep
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = "Quest";
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Quest Step " + questStep);
        PutUserStats(ref props);
        // This variant sends no quest name or id fields; questStep2 adds them and takes the
        // channel from region.
        PutEvents(ref props, "event9");
        TrackOmniture(ref props, "/Quest Step " + questStep);
    }
    
    public void questStep2(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object questName
        ,object questStep
        ,object questID
        ,object region
    )
    {
        var props = new Dictionary<string, object>{};
        props["channel"] = region;
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Quest Step " + questStep);
        PutUserStats(ref props);
        PutProp(ref props, 13, questName);
        PutProp(ref props, 14, questID);
        PutEvents(ref props, "event9");
        TrackOmniture(ref props, "/Quest Step " + questStep);
    }
    
    public void completeQuest(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object questName
    )
    {
        var events = "event10";
        // The as cast turns a non-string name into null, so the match fails quietly; an exact,
        // case-sensitive match gives events "event10,event75".
        if ((questName as string) == "THEMONKEYKINGARTIFACT")
        {
            events += ",event75";
        }
        var props = new Dictionary<string, object>{};
        props["channel"] = "Quest";
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Quest " + questName + " Completed");
        PutUserStats(ref props);
        PutEvents(ref props, events);
        TrackOmniture(ref props, "/Quest " + questName + " Completed");
    }
    
    public void completeQuest2(
         object userCountry
        ,object userGender
        ,object userAge
        ,object userAccountAge
        ,object questName
        ,object questID
        ,object region
    )
    {
        string events = "event10";
        // A direct cast: a non-string questName throws InvalidCastException before anything is
        // sent, and since this is outside any try block the caller receives it.
        if ((string)questName == "THEMONKEYKINGARTIFACT")
        {
            events += ",event75";
        }
        var props = new Dictionary<string, object>{};
        props["channel"] = region;
        PutHier(ref props, userCountry + "/" + userGender + "/" + userAge + "/" + userAccountAge + "/Quest " + questName + " Completed");
        PutUserStats(ref props);
        PutProp(ref props, 13, questName);
        PutProp(ref props, 14, questID);
        PutEvents(ref props, events);
        TrackOmniture(ref props, "/Quest " + questName + " Completed");
    }

    // Invokes the tracking method named in the form MQStats.methodName
    public void track(string methodName) {
        // With a null parameter array the count check below is skipped.
        object[] parameters = null;
        track(methodName, ref parameters);
    }
    
    public void track(string methodName, ref object[] parameters) {
        try {
            Type myType = typeof(MQStats);
            string cleanMethodName = CleanMethodName(methodName);
            // GetMethod looks only at public members, so private helpers cannot be reached by
            // name; an unknown name returns silently without a log.
            MethodInfo method = myType.GetMethod(cleanMethodName);
            if (method == null)
            {
                return;
            }
            ParameterInfo[] expectedParameters = method.GetParameters();

            // A mismatch is logged and dropped; a null array for a method that needs arguments
            // reaches Invoke, which throws TargetParameterCountException, caught below.
            if (parameters != null && parameters.Length != expectedParameters.Length)
            {
                Debug.Log("The supplied number of paramters '" + parameters.Length + "' is not equal to the expected '" + expectedParameters.Length + "'");
                return;
            }
            
            if (expectedParameters == null || expectedParameters.Length < 1)
            {
                Debug.Log("MQStats: Calling MQStats." + cleanMethodName + "()");
                method.Invoke(this, null);
            }
            else
            {
                Debug.Log("MQStats: Calling MQStats." + cleanMethodName + "(...)");
                // Every tracking method takes object parameters, so Invoke accepts any argument
                // types; exceptions thrown inside the method arrive wrapped in
                // TargetInvocationException.
                method.Invoke(this, parameters);
            }
        }
        catch (Exception e)
        {
            // Every failure, including an ambiguous name such as the overloaded track, ends here,
            // so analytics never throws into the caller.
            Debug.Log("MQStats: Swallowing analytics exception for event " + methodName + ": " + e);
        }
    }
    
    /// <summary>
    /// Keeps the last dot-separated segment of a name that starts with "MQStats", e.g.
    /// "MQStats.startQuest" becomes "startQuest", while "Other.startQuest" and null become empty.
    /// </summary>
    private static string CleanMethodName(string methodName)
    {
        if (string.IsNullOrEmpty(methodName))
        {
            return string.Empty;
        }

        if (!methodName.StartsWith("MQStats"))
        {
            return string.Empty;
        }
        var fragments = methodName.Split(new char[]{'.'});
        return fragments[fragments.Length - 1];
    }

    //
    // XML handling
    //

    // inserts 'prop' AND 'eVar' properties...
    private static void PutProp(ref Dictionary<string, object> p, int num, object val)
        {
        // Example: num 38 writes both prop38 and eVar38 with the same value, replacing any earlier
        // entries.
        p["prop" + num] = val;
        p["eVar" + num] = val;
    }

    // Tracking - prop46
    private void PutNcBalance(ref Dictionary<string, object> p)
    {
        // Sends the nc balance last stored by SetBalanaces, "0" before the first call.
        PutProp(ref p, 46, GetNcBalance());
    }

    // Tracking - prop38
    private static void PutVendorId(ref Dictionary<string, object> p, object vendorId)
    {
        PutProp(ref p, 38, vendorId);
    }

    // Tracking - prop75
    private static void PutPetType(ref Dictionary<string, object> p, object petType)
    {
        PutProp(ref p, 75, petType);
    }

    // Tracking - hier1
    private static void PutHier(ref Dictionary<string, object> p, string hier)
    {
        // There is a single hier1 key, so a later call replaces the earlier path.
        p["hier1"] = hier;
    }
    
    // Tracking - events
    private static void PutEvents(ref Dictionary<string, object> p)
    {
        // An empty string still produces an empty events element in the XML.
        PutEvents(ref p, string.Empty);
    }

    // Tracking - events
    private static void PutEvents(ref Dictionary<string, object> p, string events)
    {
        p["events"] = events;
    }

    // insert item id into box
    private static void PutItem(ref Dictionary<string, object> p, object itemId)
    {
        // The id is stored as a string; a null id throws NullReferenceException here.
        var itemIdStr = itemId.ToString();
        PutProp(ref p, 65, itemIdStr);
    }

    // player activity level 19-22
    private void PutUserStats(ref Dictionary<string, object> p)
    {
        // These four slots always carry the same fixed values; only prop71 and eVar71 vary, with
        // "member" or "non member".
        PutProp(ref p, 19, "unknown");
        PutProp(ref p, 20, "u");
        PutProp(ref p, 21, "0");
        PutProp(ref p, 22, "0");
        PutProp(ref p, 71, GetMembership());
    }

    /// <summary>
    /// Unlike TrackOmniture, this method has no try block, so a failure in the IP lookup or ToXML
    /// reaches the caller, and nothing is posted or sent to the second tracker.
    /// </summary>
    private void TrackOmnitureLink(string linkName, string linkType, string events)
    {
        var props = new Dictionary<string, object>{};
        PutEvents(ref props, events);
        props["linkName"] = linkName;
        props["eVar77"] = linkName;
        props["linkType"] = linkType;
        
		// Runs after the link fields are set, and its keys replace any of the caller's keys with
		// the same name.
		PutCommonProperties(ref props, string.Empty);
        
		string postBody = ToXML(ref props);
        AsyncHttpRequest(URL, postBody);
        
		// Runs even when AsyncHttpRequest skipped the post, so the second tracker still gets the
		// hit in the web player.
		Kontagent.TrackCustomEventMap(ref props, KONTAGENT_LABEL);
    }

    /// <summary>
    /// Same as the three-argument overload, plus prop66 and eVar66 set from the last argument.
    /// </summary>
    private void TrackOmnitureLink(string linkName, string linkType, string events, string event66)
    {
        var props = new Dictionary<string, object>{};
        PutEvents(ref props, events);
        props["linkName"] = linkName;
        props["eVar77"] = linkName;
        props["linkType"] = linkType;
        PutProp(ref props, 66, event66);
		
		PutCommonProperties(ref props, string.Empty);
        
		string postBody = ToXML(ref props);
        AsyncHttpRequest(URL, postBody);
    
		Kontagent.TrackCustomEventMap(ref props, KONTAGENT_LABEL);
    }
    
    private void AsyncHttpRequest(string URL, string postBody)
    {
        // Resolved before the web-player check; without a host no post is made, and the caller
        // goes on to the second tracker anyway.
        var del = GetDelegate();
        if (Application.isWebPlayer) return;
        if (del == null) return;
        // The coroutine belongs to del, so destroying or disabling that object stops a post that
        // is still in flight.
        del.StartCoroutine(HttpPost(URL, postBody));
    }
    
    /// <summary>
    /// Page hits with no fields of their own still send an empty events element.
    /// </summary>
    private void TrackOmniture(string pageName)
    {
        var props = new Dictionary<string, object>{};
        PutEvents(ref props);
        TrackOmniture(ref props, pageName);
    }

    private void TrackOmnitureSimple(string pageName, string event66, string events)
    {
        var props = new Dictionary<string, object>{};
        PutProp(ref props, 66, event66);
        PutEvents(ref props, events);
        TrackOmniture(ref props, pageName);
    }

    /// <summary>
    /// Common fields, XML serialization, the post and the second tracker run in that order inside
    /// one try block, so an earlier failure skips every later step.
    /// </summary>
    private void TrackOmniture(ref Dictionary<string, object> p, string pageName)
    {
        try
        {
            PutCommonProperties(ref p, pageName);

            string postBody = ToXML(ref p);
            AsyncHttpRequest(URL, postBody);
            
			Kontagent.TrackCustomEventMap(ref p, KONTAGENT_LABEL);
        }
        catch (Exception e)
        {
            Debug.Log("MQStats: Swallowing exception when tracking " + pageName + ": " + e);
        }
    }
    
    /// <summary>
    /// Every key written here replaces the caller's value under the same name, except channel,
    /// which is only filled in when it is missing.
    /// </summary>
    private void PutCommonProperties(ref Dictionary<string, object> p, string pageName)
    {
        string visitorId = GetVisitorId();
        
        p[XML_VER_KEY] = XML_VER;
        p[REFERRER_KEY] = string.Empty;
        p[IP_KEY] = GetIpAddress();
        p[REPORT_SUITE_KEY] = REPORT_SUITE;
        p[VISITOR_ID_KEY] = visitorId;
        p[TIMESTAMP_KEY] = GetTimestamp();
        p["pageName"] = pageName;
        p["prop2"] = pageName;
        p["eVar2"] = pageName;

        // Example: applicationStarted sets channel "Application" and keeps it; trackAchievement
        // sets none, so the current level name is used.
        if (!p.ContainsKey("channel"))
        {
            p["channel"] = GetRegion(); // section        
        }
        
        p["prop7"] = GetRegion();
        p["eVar7"] = GetRegion();
        p["prop25"] = GetPing();
        p["prop26"] = GetFPS();
        p["prop33"] = "game";
        p["prop37"] = GetMonkeyLevel();
        p["prop40"] = visitorId;
        p["prop43"] = "dlc";
        p["eVar33"] = "game";
        p["eVar37"] = GetMonkeyLevel();
        p["eVar40"] = visitorId;
        p["eVar43"] = "dlc";
    }

    private string GetNcBalance()
    {
        return nc;
    }

    /// <summary>
    /// Both values are stored as strings; PutNcBalance reads nc into prop46.
    /// </summary>
    public void SetBalanaces(int bananas, int nc)
    {
        this.nc = nc.ToString();
        this.bananas = bananas.ToString();
    }

    private bool IsMember()
    {
        // Read on every call and never cached, so a change in subscription state shows up in the
        // next hit.
        return GameFlow.Subscribe;
    }

    private string GetMembership()
    {
        return IsMember() ? "member" : "non member";
    }

    private string GetRegion() { return GameFlow.LevelName; }
    private string GetPing() { return ping; }

    public void SetPing(double ping)
    {
        // double.ToString uses the current culture, so 12.5 may be sent as "12,5" on some systems.
        this.ping = ping.ToString();
    }

    private string GetFPS() { return fps; }

    public void SetFPS(double fps)
    {
        this.fps = fps.ToString();
    }


    private string GetMonkeyLevel() { return monkeyLevel; }

    public void SetMonkeyLevel(int level)
    {
        monkeyLevel = level.ToString();
    }
    
    /// <summary>
    /// Returns the cached value after the first lookup; the web player always gets the default IP.
    /// </summary>
    private string GetIpAddress()
    {
        if (Application.isWebPlayer)
        {
            return DEFAULT_IP;
        }

        if (!string.IsNullOrEmpty(ipAddress))
        {
            return ipAddress;
        }

        ipAddress = DEFAULT_IP;
        IPHostEntry iphostInfo = Dns.GetHostEntry(Dns.GetHostName());
        foreach (IPAddress ip in iphostInfo.AddressList)
        {
            // Only IPv4 addresses count; when there are several, the loop keeps the last one in
            // AddressList.
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                ipAddress = ip.ToString();
            }
        }
        return ipAddress;
    }

    /// <summary>
    /// Passing a byte body to WWW makes the request a POST; the coroutine logs the request and the
    /// response because debug is always true.
    /// </summary>
    private static IEnumerator HttpPost(string url, string postData)
    {
        bool debug = true;
        if (debug)
        {
            Debug.Log("MQStats: Analytics call: " + url + "\n" + postData);
        }

        byte[] postBytes = Encoding.UTF8.GetBytes(postData);
        WWW request = new WWW(url, postBytes);
        // The coroutine waits here until the request has finished; the second yield runs only if
        // it has not.
        yield return request;
        if (!request.isDone) yield return request;

        if (debug)
        {
            // Any empty error is logged as "200"; otherwise the error text takes the place of the
            // code.
            string code = string.IsNullOrEmpty(request.error) ? "200" : request.error;
            Debug.Log("MQStats: Analytics response: " + url + " " + code + " - " + request.text);
        }

        request.Dispose();
        request = null;
    }
    
    private static string ToXML(ref Dictionary<string, object> p)
    {
        // Example: a map holding only hier1 "a/b" gives
        // "<request>\n\t<hier1>a/b</hier1>\n</request>"; elements follow the dictionary's
        // enumeration order.
        var buf = new StringBuilder("<request>\n");

        foreach (var pair in p)
        {
            // Values go through ToString as given, so a null value throws NullReferenceException.
            buf.Append("\t<").Append(pair.Key).Append(">").Append(pair.Value.ToString()).Append("</").Append(pair.Key).Append(">\n");
        }

        buf.Append("</request>");
        return buf.ToString();
    }

    private static string GetTimestamp()
    {
        // Taken when the hit is built, not when the post completes, in UTC to second precision.
        var now = DateTimeOffset.UtcNow;
        return now.ToString(TIME_FORMAT);
    }

    private string GetVisitorId()
    {
        // Without a GUID entry the visitor id, prop40 and eVar40 are all sent empty.
        if ( GameGlobals.SSOInfo.ContainsKey(CharacterInfoHandler.ExternalProperties.GUID)) {
            return GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.GUID];
        }

        return string.Empty;
    }

    private MonoBehaviour GetDelegate()
    {
        // If GameFlow.Manager is null, del stays null, the post is skipped, and the lookup is
        // tried again on the next call.
        if (del == null)
        {
            del = GameFlow.Manager;
        }
        return del;
    }
}
