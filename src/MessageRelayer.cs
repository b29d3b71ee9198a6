/*
 * Counts incoming named messages. Once each configured name has arrived its required number of
 * times, it sends ResultMessage once to the GameObject named ResultMessageReceiver. Awake turns
 * the five name/count pairs into a table of remaining counts, and RelayMessage decrements them.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageRelayer : DataComponentAccessor
{
	[MQ]
	public string ListenToMessage01 = string.Empty;
	
	[MQ]
	public int Message01Needed = 0;
	
	[MQ]
	public string ListenToMessage02 = string.Empty;
	
	[MQ]
	public int Message02Needed = 0;
	
	[MQ]
	public string ListenToMessage03 = string.Empty;
	
	[MQ]
	public int Message03Needed = 0;
	
	[MQ]
	public string ListenToMessage04 = string.Empty;
	
	[MQ]
	public int Message04Needed = 0;
	
	[MQ]
	public string ListenToMessage05 = string.Empty;
	
	[MQ]
	public int Message05Needed = 0;
	
	[MQ]
	public string ResultMessageReceiver = string.Empty;
	
	[MQ]
	public string ResultMessage = string.Empty;
	
	private Dictionary<string, int> _messageReceived = new Dictionary<string, int>();
	
	bool messageSent = false;

	 
	void Awake()
	{
		// A pair is skipped when its name is empty or its count is 0; if two pairs share a name,
		// the earlier count is kept.
		if (ListenToMessage01 != string.Empty && Message01Needed != 0)
		{
			if (!_messageReceived.ContainsKey(ListenToMessage01))
			{
				_messageReceived.Add (ListenToMessage01, Message01Needed);	
			}
		}
		if (ListenToMessage02 != string.Empty && Message02Needed != 0)
		{
			if (!_messageReceived.ContainsKey(ListenToMessage02))
			{
			    _messageReceived.Add (ListenToMessage02, Message02Needed);
			}
		}
		if (ListenToMessage03 != string.Empty && Message03Needed != 0)
		{
			if (!_messageReceived.ContainsKey(ListenToMessage03))
			{
			    _messageReceived.Add (ListenToMessage03, Message03Needed);
			}
		}
		if (ListenToMessage04 != string.Empty && Message04Needed != 0)
		{
			if (!_messageReceived.ContainsKey(ListenToMessage04))
			{
			    _messageReceived.Add (ListenToMessage04, Message04Needed);
			}
		}
		if (ListenToMessage05 != string.Empty && Message05Needed != 0)
		{
			if (!_messageReceived.ContainsKey(ListenToMessage05))
			{
			    _messageReceived.Add (ListenToMessage05, Message05Needed);
			}
		}
	}
	
	public void RelayMessage(string message)
	{
		if (!messageSent)
		{
			if (_messageReceived.ContainsKey(message))
			{
				// Counts stop at 0. Unknown names change nothing but still reach the completion
				// check below, so with an empty table the first message of any name fires the
				// result.
				if (_messageReceived[message] > 0)
				{
					_messageReceived[message]--;
				}	
			}
			
			bool sendMessage = true;
			foreach(int i in _messageReceived.Values)
			{
				if (i > 0)
					sendMessage = false;
			}
			
			if (sendMessage == true)
			{
				GameObject go = GameObject.Find(ResultMessageReceiver);
				// If the receiver isn't found, messageSent stays false and the next incoming
				// message tries again. A receiver with its own RelayMessage method, such as
				// another MessageRelayer, gets ResultMessage as its input.
				if (go != null)
				{
					messageSent = true;
					go.SendMessage("RelayMessage", ResultMessage, SendMessageOptions.DontRequireReceiver);	
				}
			}
		}
	}
}
