// The start: the scene of level play, ServerPlay (the objects it holds, with their inspector values).
using System.Collections.Generic;
using UnityEngine;

static partial class Host
{
	static void AddPlayScenes(Dictionary<string, Obj[]> scenes)
	{
	}
}
