using System;
using System.Collections.Generic;

namespace A2m.Server.Jabber
{
	public class JabberHandler
	{
	}
}
