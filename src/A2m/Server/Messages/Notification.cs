using System;
using System.Collections.Generic;

namespace A2m.Server.Messages
{
	public class Notification
	{
	}

	public class LevelUpNotification : Notification
	{
	}
}
