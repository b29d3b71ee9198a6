using UnityEngine;

// The spider boss's moves between its positions; CeilingY is the height of the ceiling its rope
// hangs from.
class AIStateSpiderMove : AIStateMove
{
	[MQ] public float CeilingY;
}
