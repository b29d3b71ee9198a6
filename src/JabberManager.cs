/*
 * Drives a messaging client from a Unity component. It registers with GameFlow in Start, creates a
 * JabberHandler and subscribes to its events. Each event handler only overwrites one pending text,
 * which Update shows in the HUD and then clears, so only the latest text before an Update appears.
 * Update also lets the handler check its connection using the seconds since the last forced
 * connect. Slash commands are dispatched to the handler; forceconnect reads configuration through
 * PreInit the first time.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using A2m.Server.Jabber;

public class JabberManager : MonoBehaviour
{
	/// <summary>
	/// Both timestamps are set by forceconnect; Update passes the seconds elapsed since each to
	/// CheckConnection.
	/// </summary>
	float timeStampOfReconnect = 0.0f;
	float timeStampOfLoggin = 0.0f;
	
	/// <summary>
	/// Every event overwrites this, so of several texts arriving in one frame only the last is
	/// shown.
	/// </summary>
	string stringToPop = null;
	
	JabberHandler jabber = null;
	
	string defaultServer = null;
	
	/// <summary>
	/// Set by PreInit so forceconnect reads configuration only once.
	/// </summary>
	bool initDone = false;
	
	void Start()
	{
		GameFlow.JabberManager = this;

		//Initialize Jabber handler.
		jabber = new JabberHandler(GameGlobals.PrefetchSocketPolicy);
		jabber.OnConnectionFall += OnConnectionFall;

		jabber.OnConnectionSuccess += OnConnectionSuccess;
		
		jabber.OnReceivedMessage += OnReceivedMessage;
		
		jabber.OnRoomJoined += OnRoomJoined;
		
		jabber.OnPresenceReceived += OnPresenceReceived;
		
		jabber.OnDebugMessage += OnDebugMessage;
		
		jabber.OnRoomLeaved += OnRoomLeaved;
	}
	
	/// <summary>
	/// A missing property leaves the handler's existing value. A present but non-numeric port sets
	/// that port to 0, since int.TryParse writes 0 to its out argument on failure.
	/// </summary>
	void PreInit()
	{
		string port = Configuration.GetProperty("drararex.jabber.port");
		string crossdomainPort = Configuration.GetProperty("drararex.jabber.crossdomain");

		string server = Configuration.GetProperty("drararex.jabber.domain");
		
		if(port != null)
		{
			int.TryParse(port, out jabber.MessagingPort);
		}
		
		if(crossdomainPort != null)
		{
			int.TryParse(crossdomainPort, out jabber.CrossdomainPort);
		}
		
		if(server != null)
		{
			defaultServer = server;
		}
		initDone = true;
	}
	
	void Update()
	{
		// Nothing happens until the handler exists and is enabled; the pending text stays queued
		// meanwhile.
		if(jabber != null && jabber.Enabled)
		{
			jabber.CheckConnection((Time.time - timeStampOfReconnect), (Time.time - timeStampOfLoggin));
			
			if(stringToPop != null)
			{
				GameFlow.HUDWindow.PopupMessage(stringToPop);
				stringToPop = null;
			}
		}
	}
	
	void OnApplicationQuit()
	{
		jabber.CloseConnection();
	}


	
	void OnConnectionFall()
	{
		stringToPop = "Connection with Jabber falled.";
	}
	
	void OnConnectionSuccess()
	{
		stringToPop = "Connected succesfully to Jabber.";
	}
	
	void OnReceivedMessage(string message, string from)
	{
		stringToPop = string.Format("Message : {0} -From : {1}", message, from);
	}
	
	void OnRoomJoined(string roomName)
	{
		stringToPop = "Joined room " + roomName;
	}
	
	void OnRoomLeaved(string roomName)
	{
		stringToPop = "Leaved room " + roomName;
	}
	
	void OnPresenceReceived(string monkeyName)
	{
		stringToPop = monkeyName + " is now accessible.";
	}
	
	void OnDebugMessage(string message)
	{
		Debug.Log(message);
	}
	
	/// <summary>
	/// inputCommands[0] is skipped, [1] selects the command, and the rest become param. Example:
	/// {"/cmd", "message", "hi", "bob"} gives param {"hi", "bob"} and sends "hi" with "bob" as the
	/// second argument. Unrecognised commands do nothing.
	/// </summary>
	public void handleSlashCommand(string[] inputCommands)
	{
		string[] param = new string[0];
		
		if(inputCommands.Length > 2)
		{
			param = new string[inputCommands.Length - 2];
			
			for(int i = 0; i < param.Length; i++)
			{
				param[i] = inputCommands[i+2];
			}
		}
		
		// Lowercasing makes command names case-insensitive.
		switch(inputCommands[1].ToLower())
		{
			case "ping":
							jabber.SendMessageOnJabber("Ping !!", param[0]);
							break;
			case "pingall":
							jabber.BroadcastMessageOnJabber("Ping !!");
							break;
			case "message":	jabber.SendMessageOnJabber(param[0], param[1]);
							break;
			case "messageall":
							jabber.BroadcastMessageOnJabber(param[0]);
							break;
			case "createroom" :
							jabber.CreateRoom(param[0]);
							break;
			case "joinroom" :
							jabber.JoinRoom(param[0]);
							break;
			// With no parameter, the member list is requested with an empty string; each returned
			// name is appended followed by a newline.
			case "memberlist" :
							List<string> members = null;
								if(param.Length > 0)
								{
									members = jabber.RequestMemberList(param[0]);
								}
								else
								{
									members = jabber.RequestMemberList(string.Empty);
								}
								stringToPop = "Available : ";
								foreach(string name in members)
								{
									stringToPop = stringToPop + name + "\n";
								}
							
							break;
			case "leaveroom" :
							jabber.LeaveRoom(param[0]);
							break;
			// Timestamps are reset before connecting. Four or more params pass two strings plus
			// two parsed ints; two or three pass two strings. Fewer pass param[0] with the
			// configured server, or nothing if none is configured.
			case "forceconnect" :
							if(!initDone)
							{
								PreInit();
							}
							timeStampOfLoggin = Time.time;
							timeStampOfReconnect = Time.time;
							if(param.Length > 3)
							{
								jabber.ForceConnect(param[0], param[1], int.Parse(param[2]), int.Parse(param[3]));
							}
							else if(param.Length > 1)
							{
								jabber.ForceConnect(param[0], param[1]);
							}
							else
							{
								if(defaultServer != null)
								jabber.ForceConnect(param[0], defaultServer);
							}
							break;
			case "exit" :
							jabber.CloseConnection();
							break;
			case "setressource":
							jabber.SetRessource(param[0]);
							break;
			case "addroster":
							jabber.AddToRoster(param[0]);
							break;
			case "removeroster":
							jabber.RemoveFromRoster(param[0]);
							break;
			case "updateroster":
							jabber.UpdateRoster(param[0]);
							break;
			case "subscribe":
							jabber.SubscribePresence(param[0], param[1]);
							break;
			case "unsubscribe":
							jabber.UnsubscribePresence(param[0]);
							break;
			case "acceptsubscribe":
							jabber.AcceptSubscription(param[0]);
							break;
			case "refusesubscribe":
							jabber.RefuseSubscription(param[0]);
							break;
		}
	}
}
