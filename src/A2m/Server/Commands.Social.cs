namespace A2m.Server
{
	// Social part of the protocol (see Commands.cs for the conventions). Channels are CannedChatChannel
	// values; "to" is the whispered character's name (empty for other channels).
	// Friend = {id:i, name:s, level:i, online:b, status:i (InteractionStatus bits)}
	// Group = {leader:s, members:[{name:s, level:i, levelName:s, room:s}]} (members include the leader)
	// MailHeader = {id:i, from:s, to:s, subject:s, category:i (EmailCategory), status:i (0 unread, 1 read)}
	public static partial class Commands
	{
		// ---- chat ----
		// {channel:i, sentence:i, specific:i, item:i (-1 none), to:s} -> push to the channel's listeners and the sender: {channel:i, from:s, sentence:i, specific:i, item:i}, or {error:s} to the sender
		public const string ChatCanned = "chat.canned";
		// {channel:i, slot:i, to:s} -> as ChatCanned, with the sentence and specific saved in the favourite slot
		public const string ChatSendFavorite = "chat.sendFavorite";
		// {channel:i, text:s, to:s} -> push to the channel's listeners and the sender: {channel:i, from:s, text:s, valid:b (passed the chat filter)}
		public const string ChatFree = "chat.free";
		// {icon:i} -> push to the sender's group members: {user:i, icon:i}
		public const string ChatQuick = "chat.quick";
		// push after CharacterData and answer to request: {} -> {favorites:[{slot:i, sentence:i, specific:i}]}
		public const string ChatFavorites = "chat.favorites";
		// {sentence:i, specific:i} -> {slot:i, sentence:i, specific:i} or {error:s, code:i (-2 = too many favourites)}
		public const string ChatSaveFavorite = "chat.saveFavorite";
		// {slot:i} -> {slot:i}
		public const string ChatRemoveFavorite = "chat.removeFavorite";
		// push: {available:b}
		public const string ChatStatus = "chat.status";
		// ---- friends ----
		// push after CharacterData and answer to request: {} -> {friends:[Friend], blocked:[Friend]}
		public const string FriendsList = "friends.list";
		// {name:s} -> push to that character: FriendsInvitation; {error:s} to the sender when it is unknown or offline
		public const string FriendsInvite = "friends.invite";
		// push: {name:s (inviter), level:i}
		public const string FriendsInvitation = "friends.invitation";
		// {name:s (inviter), accept:b, status:i (0 accepted, 2 busy, 3 do not disturb, else declined)} -> accepted: FriendsAdd answer to the sender and FriendsAccepted push to the inviter; else FriendsDeclined push to the inviter
		public const string FriendsRespond = "friends.respond";
		// push: {name:s (who accepted), friend:Friend}
		public const string FriendsAccepted = "friends.accepted";
		// push: {name:s (who declined), status:i}
		public const string FriendsDeclined = "friends.declined";
		// {name:s} -> {friend:Friend} or {name:s, error:s}
		public const string FriendsAdd = "friends.add";
		// {name:s} -> {name:s} or {name:s, error:s}; the removed friend gets the same push with the sender's name
		public const string FriendsDelete = "friends.delete";
		// {name:s} -> {blocked:Friend} or {error:s}
		public const string FriendsBlock = "friends.block";
		// {name:s} -> {name:s}
		public const string FriendsUnblock = "friends.unblock";
		// {name:s (part of a name)} -> {users:[Friend + {friend:b, blocked:b}]}
		public const string FriendsSearch = "friends.search";
		// push to the friends of a character that logs in or out: {name:s, online:b, level:i}
		public const string FriendsOnline = "friends.online";
		// {status:i} -> push to the others in the room, the friends and the group: {name:s, status:i}
		public const string FriendsStatus = "friends.status";
		// ---- group (party) ----
		// {name:s} -> push to that character: GroupInvitation, or GroupError to the sender
		public const string GroupInvite = "group.invite";
		// push: {leader:s}
		public const string GroupInvitation = "group.invitation";
		// {leader:s, accept:b, status:i (as FriendsRespond)} -> accepted: push to every member: {name:s (who joined), group:Group}; else GroupDeclined push to the leader
		public const string GroupJoin = "group.join";
		// push: {name:s (who declined), status:i}
		public const string GroupDeclined = "group.declined";
		// {} -> push to the leaver and the members: {name:s (who left), group:Group (what remains)}; GroupDisband when one member remains
		public const string GroupLeave = "group.leave";
		// {name:s} (leader only) -> push to the kicked and the members: {name:s (who was kicked), group:Group}; GroupDisband when one member remains
		public const string GroupKick = "group.kick";
		// {name:s} (leader only) -> push to every member: {name:s (new leader), group:Group}
		public const string GroupPromote = "group.promote";
		// push to the last member: {}
		public const string GroupDisband = "group.disband";
		// push after CharacterData and when a member changes level or room: {group:Group} ({} when not in a group)
		public const string GroupUpdate = "group.update";
		// push: {code:i (509 kicked, 510 disbanded, 5xx refusals), leader:s, name:s}
		public const string GroupError = "group.error";
		// {game:s, asGroup:b} -> push: GroupQueue while waiting, GroupFound when enough players wait, then GroupJoinGame
		public const string GroupFind = "group.find";
		// push: {game:s, time:i (seconds left), asGroup:b}
		public const string GroupQueue = "group.queue";
		// push: {game:s, time:i, asGroup:b}
		public const string GroupFound = "group.found";
		// push: {game:s}
		public const string GroupJoinGame = "group.joinGame";
		// ---- mail ----
		// {} -> {headers:[MailHeader]}
		public const string MailInbox = "mail.inbox";
		// {id:i} -> {id:i, header:MailHeader, body:s, background:i, package:i (item id, -1 none), item:i (item id, -1 none)} or {id:i, error:s}; marks it read
		public const string MailRead = "mail.read";
		// {to:s, subject:s, body:s, background:i, package:i, item:i} -> {to:s} or {to:s, error:s}; the addressee gets MailNew
		public const string MailSend = "mail.send";
		// {id:i} -> {id:i} or {id:i, error:s}
		public const string MailDelete = "mail.delete";
		// push: {header:MailHeader}
		public const string MailNew = "mail.new";
		// ---- system mail (gifts from the studio) ----
		// {} -> {mails:[{id:i, subject:s, body:s, items:[i]}]}
		public const string SupergiveMails = "supergive.mails";
		// {id:i} -> {id:i} or {id:i, error:s}; the items go to the inventory
		public const string SupergiveAck = "supergive.ack";
		// ---- message center ----
		// {} -> {messages:[{mid:l, expiry:l, type:s ("levelUp", "specialItem"), lu:{level:i, maxHp:i, itemId:i, zenveLin:i}, si:{itemId:i, prefab:s}}]}; also pushed when a message arrives
		public const string MessagesPoll = "messages.poll";
		// {mid:l} -> {mid:l}
		public const string MessagesDelete = "messages.delete";
		// push: {json:s ({type:s, duration:l, ...})}
		public const string MessagesModeration = "messages.moderation";
		// push: {type:s ("trailKey"), months:i, expiry:s}
		public const string MigrationResult = "migration.result";
		// push: {args:[s]}
		public const string AchievementProgress = "achievement.progress";
		// ---- warnings, reports, debug, ping ----
		// push: {msg:s (error code)}
		public const string WarningMessage = "warning.message";
		// {attachments:[{name:s, data:s (base64)}]} -> {ticket:i}
		public const string ReportBug = "report.bug";
		// {attachments:[{name:s, data:s (base64)}]} -> {ticket:i}
		public const string ReportAbuse = "report.abuse";
		// {} -> {values:{<DebugHandler.DebugVariables name>:s}}
		public const string DebugValues = "debug.values";
		// push: {key:s, value:s}
		public const string DebugChange = "debug.change";
		// {clientTime:l} -> {clientTime:l}
		public const string Ping = "ping";
	}
}
