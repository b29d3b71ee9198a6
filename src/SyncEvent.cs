/*
 * Defines the base network event: a target ID, an event type, a trigger time and an ordered list
 * of boxed data values whose meaning depends on the type. EncodeData writes these as '&'-separated
 * fields, with the three header values first and each data value after them with a one-letter type
 * prefix. DecodeData refills the data list from the same fields once they are split into an array.
 * Typed subclasses read the list by fixed index, so the order in which values are added must match
 * on both sides.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class SyncEvent
{
    /// <summary>
    /// EncodeData sends each member's number, counting from Animation = 0 (Direction 1, PhysicBasic
    /// 2, Rotation 3). Inserting or reordering members shifts every later number.
    /// </summary>
    public enum EventType
    {
        Animation = 0,
        Direction,
        PhysicBasic,
        Rotation,
        Customization,
        InteractID,
        Interaction,
        Underwater,
        Damage,
        GrapplingHook,
        GrapplingHookPosition,
        ClimbOnPlatform,
        CreateFromPrefab,
        LaunchItem,
        AIInit,
        AirFlow,
        AIDo,
        Portal,
        Hide,
        TailMaze,
        StatusEffect,
        PhysicStatus,
        Platform,
		Trigger,
        Spawn,
		AiHealth,
		TriggerReceiver,
		Health,
        PhaseSync,
		PhysicPrimitive,
        FX,
		AIDie,
        ProjectileHit,
        UseGadget,
        PhysicTeleport,
        NotifyCollision,
        RequestRespawn,
		TriggerUpdate,
		ChargeAttack,
		Bounce,
        Bouncer,
		DownloadPrefab,
		ChargeAttackStart,
		Dailies,
        Melee,
        ChargeAttackStop,
        ActivateLight,
        Charm,
        SelectPosition,
        PetState,
        PetEvent,
        AILaunchItem,
        DamageZone,
        CollapsingPlatform,
        Invincibility,
        Drop,
        AIState,
        ArmorHit,
        TrollStalactite,
        MeleeHit,
		GlobalInteractionEvent,
        PartyChestEvent,
		Morph,
        Emote,
		ObjectScaled
	}

    /// <summary>
    /// Numbered from 1, so no member has the value 0; Animation_SyncEvent relies on this to tell a
    /// numeric ID from a raw name.
    /// </summary>
    public enum AnimType
    {
        launching = 1,
        charging = 2,
        getin = 3,
        stomptoBounceIn = 4,
        stomptoBounce = 5,
        angleBounce = 6,
        verticalBounce = 7,
		ActivateBouncing = 8,
		StandBouncer = 9,
		StandBouncerIn = 10,
		climbDownToStand = 11,
		climbUpToStand = 12,
		climbStand = 13,
		climbDown = 14,
		toClimbDown = 15,
		climbUp = 16,
		climb = 17,
		crouchmove = 18,
		crouchidle = 19,
		dieDeathPlane = 20,
		isDying = 21,
		waitingRevive = 22,
		genericDeath = 23,
		glide = 24,
		underwaterFall = 25,
		fall = 26,
		ghairfiretop = 27,
		ghairfireangle = 28,
		ghgroundfirefront = 29,
		ghgroundfiretop = 30,
		ghgroundfireangle = 31,
		ghsmallswing = 32,
		ghfullswing = 33,
		ghidle = 34,
		HoldingIn = 35,
		Holding = 36,
		stun = 37,
		stomped = 38,
		genericHurt = 39,
		fireHurt = 40,
		idleSleepLoop = 41,
		idleSleep = 42,
		idle03 = 43,
		idle02 = 44,
		idle01 = 45,
		launch = 46,
		EnterLauncher = 47,
		launchjump = 48,
		jump = 49,
		knockBack = 50,
		stompLand = 51,
		land = 52,
		ShimmyIdleOut = 53,
		ShimmyIdle = 54,
		ShimmyIdleIn = 55,
		ShimmyLoop = 56,
		ShimmyIn = 57,
		spawn = 58,
		StompLoop = 59,
		StompIn = 60,
		PreStomp = 61,
		swimIdle = 62,
		swim = 63,
		swimFall = 64,
		swing = 65,
		swinger = 66,
		NotUsed01 = 67,
		run = 68,
		walk = 69,
		ZiplineUpToDown = 70,
		ZiplineDownToUp = 71,
		ZiplineUp = 72,
		ZiplineDown = 73,
		ZiplineIn = 74,
		ZiplineClimb = 75,
		SlingShot01 = 76,
		SlingShotAir01 = 77,
		StaffHeal01 = 78,
		DrinkPotion01 = 79,
		Drop01 = 80,
		UseItem = 81,
		GunShot01 = 82,
		GunShotAir01 = 83,
		HornBlow01 = 84,
		DartShot01 = 85,
		DartShotAir01 = 86,
		SmokeBomb01 = 87,
		ScryingOrb01 = 88,
		DrinkPotion02 = 89,
		Tstand = 90,
		SnakeStaff01 = 91,
		DrinkPotion03 = 92,
		GiftBox01 = 93,
		SurpriseBag = 94,
		OpenScroll = 95,
		Package01 = 96,
		Eat01 = 97,
		Angry = 98,
		Cheer = 99,
		Cry = 100,
		Dance = 101,
		Wave = 102,
		Laugh = 103,
		Mock = 104,
		Salute = 105,
		Sleep = 106,
		Love = 107,
		Victory = 108,
		Channeling = 109,
		Gather = 110,
		OpenChest = 111,
		CraftTailor = 112,
		CraftAlchemy = 113,
		CompIntro = 114,
		CompEnd = 115
    }

    // target to which this SyncEvent applies
    protected string _targetID;
    /// <summary>
    /// Written as the first field of the encoded string.
    /// </summary>
    public string TargetID { get { return _targetID; } }

    // event type
    protected EventType _type;
    public EventType Type { get { return _type; } }

    // Event trigger time
    protected float _triggerTime;
    /// <summary>
    /// Unlike the other header values, the trigger time can be changed after construction.
    /// </summary>
    public float TriggerTime { get { return _triggerTime; } set { _triggerTime = value; } }

    // event specific data
    protected List<object> _eventDataList;
    /// <summary>
    /// Returns the list itself, not a copy, so callers and wrapping subclasses work on the same
    /// object.
    /// </summary>
    public List<object> EventDataList { get { return _eventDataList; } }
	private static Dictionary<String, int> nv;

	/// <summary>
	/// Sets nothing, and the data list stays null until it is assigned.
	/// </summary>
	public SyncEvent()
	{
	}

    /// <summary>
    /// The new event shares the source's data list, so adding to one adds to the other.
    /// </summary>
    public SyncEvent(SyncEvent syncEvent)
    {
        Reconstruct(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime);
        _eventDataList = syncEvent.EventDataList;
    }

    /// <summary>
    /// Starts with an empty list that the typed subclass constructors fill in index order. Their
    /// wrapping constructors then replace it with the source's list.
    /// </summary>
    public SyncEvent(string targetID, EventType type, float triggerTime)
    {
        Reconstruct(targetID, type, triggerTime);
        _eventDataList = new List<object>();
    }

    /// <summary>
    /// Sets only the three header values and leaves the data list unchanged.
    /// </summary>
    protected void Reconstruct(string targetID, EventType type, float triggerTime)
    {
       _targetID = targetID;
       _type = type;
       _triggerTime = triggerTime;
    }

    // Generic create from and serialize into string methods
    //

    // decode data from array of string
    public void DecodeData(string[] fields)
    {
        // Earlier data is dropped first; the header values are not touched.
        _eventDataList.Clear();

        // Fields 0 to 2 are the target, type and time written by EncodeData, so data starts at
        // index 3. With four or fewer fields, the list holds at most one value.
        for (int i = 3; i < fields.Length; i++)
        {
          string dataToDecode = fields[i];
          object data = new object();

          // first char represents the type of the data
          char type = dataToDecode[0];

          // remove tye type char from the string
          dataToDecode = dataToDecode.Remove(0, 1);

          // For example, "f1.5" becomes the float 1.5, "i68" the int 68 and "srun" the string run.
          // The invariant culture makes '.' the decimal point, and a malformed number makes Parse
          // throw FormatException.
          switch (type)
          {
            // A long cannot be unboxed by the subclasses' int casts, and EncodeData never writes
            // this letter.
            case 'l':
              data = long.Parse(dataToDecode, CultureInfo.InvariantCulture);
              break;

            case 'i':
              data = int.Parse(dataToDecode, CultureInfo.InvariantCulture);
              break;

            case 'f':
              data = float.Parse(dataToDecode, CultureInfo.InvariantCulture);
              break;
            case 's':
              data = dataToDecode;
              break;  

           // An unknown letter still adds a plain object, so the values after it keep their
           // indexes.
           default:
              Debug.Log("Unknown event data type: " + type + " " + String.Join(", ", fields));
           break;
          }
          _eventDataList.Add(data);
        }
    }

    // encode data to string
    public string EncodeData()
    {
        StringBuilder fullEvent = new StringBuilder();

        // round python 3.14156 in 3.14 for compatibility with original success converts python floats
        string event_time = string.Format(CultureInfo.InvariantCulture, "{0:F3}", _triggerTime);
        // With target "p1", type Rotation and time 1.25, the header is "p1&3&1.25". The time 1.25
        // formats to "1.250", and parsing it back as a double and printing it drops the trailing
        // zeros.
        fullEvent.Append(string.Format(CultureInfo.InvariantCulture, "{0}&{1}&{2}", _targetID, (int)_type, Double.Parse(event_time, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));

        foreach (object data in _eventDataList)
        {
            // The runtime type name picks the prefix; the subclasses here store booleans as 0/1
            // ints, so they take the Int32 branch.
            string type = data.GetType().ToString();

            // convert in string concatenation as . is replace by , if we use ToString()
            string data_str = string.Empty;

            switch (type)
            {
                case "System.Int32":
                    int _int = (int)data;
                    data_str = 'i' + _int.ToString(CultureInfo.InvariantCulture);
                    break;
                case "System.Single":
                    // round python 3.14156 in 3.14 for compatibility with original success convert python floats
                    string _float_str = string.Format(CultureInfo.InvariantCulture, "{0:F3}", (float)data);
                    // For example, 90 becomes "90.000" and then "f90", and 3.14159 becomes
                    // "f3.142".
                    data_str = 'f' + Double.Parse(_float_str, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    break;
                case "System.String":
                    string _string = (string)data;
                    // For strings ToString returns the same text, so the value is sent unchanged
                    // after the 's'.
                    data_str = 's' + _string.ToString(CultureInfo.InvariantCulture);
                    break;
                // Other types, such as long, log an error and leave data_str empty, so only "&" is
                // appended for that value.
                default:
                    GameFlow.LogError("Unsupported type");
                    break;
            }
            fullEvent.Append("&");
            fullEvent.Append(data_str);
        }
        return fullEvent.ToString();
    }
}
