namespace A2m.Server
{
	// The kind of a mail: player mail, a gift pack, or a guest pass given by a friend.
	public enum EmailCategory
	{
		Inbox = 0,
		GiftPack = 1,
		GuestPass = 2
	}
}
