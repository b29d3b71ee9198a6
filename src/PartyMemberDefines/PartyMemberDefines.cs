/*
 * Declares party member status, with SnapShot as the zero default, and a two-state background
 * highlight.
 */
using UnityEngine;

namespace PartyMemberDefines {
	public enum PartyMemberStatus
	{
		SnapShot,
		Dead,
		Disconnected,
		Normal
	}
	
	public enum BackgroundStatus
	{
		Normal,
		Selected
	}
}
