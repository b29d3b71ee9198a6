/*
 * Declares music priority, play mode and channel enums. MusicChannelType.Count equals 3, the
 * number of channels.
 */
using UnityEngine;

namespace MusicDefines {
	public enum PlayingPriority {
		Lowest,
 		Low,
 		Medium,
 		High,
 		Highest
	}
	
	public enum MusicPlayMode {
		Once,
		ClampForever,
		Loop
	}
	
	public enum MusicChannelType {
		Background,
		Contextual,
		Event,
		Count
	}
}
