/*
 * First-in, first-out queue of SyncEvent with no members beyond those of Queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SyncQueue : Queue<SyncEvent>
{
	public SyncQueue()
	{
	}
}
