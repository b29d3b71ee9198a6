using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// A quest of the player's log: its state and what is left of each objective.
	// Data: {id:i, status:i (QuestState), objectives:[{id:i, left:i, done:b}]}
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
			public int CountLeft;
			public bool Completed;

			public Objective(int countLeft)
			{
				CountLeft = countLeft;
			}
		}

		public int Id;
		public QuestState Status;
		public readonly Dictionary<int, Objective> Objectives = new Dictionary<int, Objective>();

		internal QuestStatus(IDictionary d)
		{
			Id = Fields.Int(d, "id");
			Status = Fields.Enum<QuestState>(d, "status");
			foreach (IDictionary o in Fields.Objs(d, "objectives"))
			{
				Objective objective = new Objective(Fields.Int(o, "left"));
				objective.Completed = Fields.Bool(o, "done");
				Objectives[Fields.Int(o, "id")] = objective;
			}
		}

		public bool Completed
		{
			get { return Status == QuestState.COMPLETE || Status == QuestState.Completed; }
		}
	}
}
