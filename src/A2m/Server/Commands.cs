namespace A2m.Server
{
	// The protocol contract between the client library and the server. Every request goes through
	// GameClient.Send(cmd, params) as SendXtMessage("game", cmd, params, "json"); every answer or push
	// arrives in onExtensionResponse as a Hashtable whose "_cmd" is one of these names. Field types:
	// s=string, i=int, l=long, b=bool, f=float, [..]=ArrayList, {..}=Hashtable.
	// Common answer fields: "error" (s, empty/missing on success).
	public static partial class Commands
	{
		// ---- login / characters ----
		// push after onLogin and answer to request: {} -> {characters:[CharacterLight], proto:s}
		// CharacterLight = {id:i, name:s, uuid:s, goId:s, level:i, tribe:i, sex:i, avatar:s, hp:i, maxHp:i, pet:i, status:i (InteractionStatus bits), forceTribe:b, registered:b,
		//   custom:{props:{<CustomDataProperties number>:i}, colors:{<number>:[f,f,f]}}} (+ the item side's fields: Commands.Items)
		public const string CharacterList = "character.list";
		// {name:s, avatar:s, tribe:i, sex:i, custom:{..as in CharacterLight}} -> {characters:[CharacterLight], proto:s} or {error:s}
		public const string CharacterCreate = "character.create";
		// {name:s, tribe:i} -> CharacterData push for the own user, then LevelChangeHost or LevelStart
		public const string CharacterSelect = "character.select";
		// {name:s} -> {name:s} or {error:s}
		public const string CharacterDelete = "character.delete";
		// {name:s, sex:i} -> {name:s} or {error:s, suggestions:[[s]]}
		public const string CharacterReserveName = "character.reserveName";
		// {sex:i} -> {name:s, parts:[s] (the name's syllables)}
		public const string CharacterRandomName = "character.randomName";
		// push: {user:i, level:s, character:CharacterFull}; CharacterFull = CharacterLight + {xp:i, cash:i, nc:i, chatLevel:i, registered:b, petAuto:b, activeQuest:i, x:f, y:f, backPlane:b, discoveredStats:[i],
		//   xpLevel:i, xpNext:i (reputation where the level starts / the next starts), abilityPower:i, resist:i, guestPassExpire:b,
		//   badgePoints:i (unassigned), tribes:[TribeProgress], idols:[{level:i, count:i}], quests:[QuestStatus], completedQuests:[i]}
		// TribeProgress = {tribe:i, badges:i, unlocked:b, discovered:b, fresh:b (discovery not acknowledged)}
		// QuestStatus = {id:i, status:i (QuestState), objectives:[{id:i, left:i, done:b}]}
		public const string CharacterData = "character.data";
		// push to all in the room: {user:i, level:i, maxHp:i, itemId:i, zenveLin:i}
		public const string CharacterLevelUp = "character.levelUp";
		// {tribe:i} -> push to all in the room: {user:i, tribe:i}
		public const string CharacterAllegiance = "character.allegiance";
		// {} -> {cash:i, nc:i}; also pushed when either changes
		public const string CharacterCash = "character.cash";
		// push after login: {params:{<ExternalProperties name>:s}} (Admin = UserAccessRight as number)
		public const string CharacterExternalParams = "character.externalParams";
		// push: {registered:b}
		public const string CharacterRegistration = "character.registration";
		// ---- world / levels ----
		// {level:s (empty = last level)} -> LevelStart, or LevelChangeHost when the level is on another host
		public const string LevelStartPlay = "level.startPlay";
		// push: {level:s, error:s, surrounding:[s]}; the client then downloads the level and sends LevelPlay
		public const string LevelStart = "level.start";
		// push: {host:s ("ip:port"), sid:s}; the client logs out and logs in there with name "." and the sid
		public const string LevelChangeHost = "level.changeHost";
		// {} -> {error:s, roomId:i, room:s}; the server also sends the SmartFox joinRoom
		public const string LevelPlay = "level.play";
		// {level:s, data:s (the serialized level data, base64)} -> {error:s}
		public const string LevelPlayUser = "level.playUser";
		// {} -> {objects:[{id:s, components:{<component>:[s] (its settings)}}]}
		public const string LevelState = "level.state";
		// push: {roomId:i, plane:i, prefab:s, id:s, x:f, y:f, z:f}
		public const string RoomCreateObject = "room.createObject";
		// ---- synchronization ----
		// {clientTime:l} -> {clientTime:l, serverTime:l, roomStart:l (the server time that the room clock counts from)}
		public const string SyncClock = "sync.clock";
		// {events:s} -> push to others: {user:i, name:s, events:s}
		public const string SyncState = "sync.state";
		// push: {user:i, name:s}
		public const string SyncPlayerLeave = "sync.playerLeave";
	}
}
