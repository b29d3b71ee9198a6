using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class QuestStatus
	{
		public enum QuestState
		{
			ACCEPTED = 0,
			ASK_TO_CLOSE = 1,
			AVAILABLE = 2,
			COMPLETE = 3,
			Completed = 4
		}

		public class Objective
		{
		}
	}
}
