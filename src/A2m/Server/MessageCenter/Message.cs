using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server.MessageCenter.Proto
{
	// A message-center message: its id and when it expires (milliseconds since 1970, 0 = never).
	public class Message
	{
		public long Mid;
		public long Expiry;

		public Message(long mid, long expiry)
		{
			Mid = mid;
			Expiry = expiry;
		}
	}
}
