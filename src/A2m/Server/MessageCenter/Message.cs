using System;
using System.Collections.Generic;

namespace A2m.Server.MessageCenter.Proto
{
	public class Message
	{
	}
}
