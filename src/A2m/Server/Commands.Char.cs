namespace A2m.Server
{
	// Character, pet, pet battle, NPC/quest, minigame and travel part of the protocol (see Commands.cs
	// for the conventions). "user" is the SmartFox user id of the character concerned (own id if missing).
	public static partial class Commands
	{
		// ---- character ----
		// push: {subscribed:b} (membership is billing: the stand-in answers false)
		public const string CharacterSubscription = "character.subscription";
		// push: {expire:l (ms since 1970)} when a guest pass runs out (billing: the stand-in grants none)
		public const string CharacterGuestPass = "character.guestPass";
		// {member:b (wants to become a member), ending:b (popup shown for an ending pass)} -> no answer
		public const string CharacterGuestPassAnswer = "character.guestPassAnswer";
		// {recipeId:i, quantity:i} -> {recipeId:i, result:i (0 ok, else error code)}
		public const string CharacterCraft = "character.craft";
		// push: {recipe:{..item side's Recipe}} when the player learns a recipe
		public const string CharacterRecipeAdd = "character.recipeAdd";
		// {events:[i]} (events to add to the completed ones) -> {events:[i] (all completed events)}
		public const string CharacterEvents = "character.events";
		// push: {xp:i, xpLevel:i, xpNext:i}
		public const string CharacterReputation = "character.reputation";
		// push / answer to CharacterDiscoverLeader and CharacterAssignBadges: {tribes:[TribeProgress], badgePoints:i, auto:b}
		public const string CharacterTribes = "character.tribes";
		// {tribe:i} -> CharacterTribes (the tribe unlocked and discovered)
		public const string CharacterDiscoverLeader = "character.discoverLeader";
		// {badges:[{tribe:i, badges:i}]} -> CharacterTribes, or {error:s} when more points than available are assigned
		public const string CharacterAssignBadges = "character.assignBadges";
		// {tribe:i} -> no answer (the discovery is no longer new)
		public const string CharacterAcknowledgeTribe = "character.ackTribe";
		// {stat:i} -> no answer (the stat is added to discoveredStats)
		public const string CharacterDiscoverStat = "character.discoverStat";
		// {on:b} -> {on:b}
		public const string CharacterInvincible = "character.invincible";
		// push: {zenveLin:i} extra reward of a level up
		public const string CharacterLevelReward = "character.levelReward";
		// {effect:s ("freeze", "spiderWeb")} -> no answer (the server drops the effect)
		public const string CharacterRemoveEffect = "character.removeEffect";
		// {key:s, value:b} -> no answer (a saved player setting)
		public const string CharacterSetting = "character.setting";
		// {event:i} -> no answer (the last event whose auto popup was clicked)
		public const string CharacterAutoPopupClick = "character.autoPopupClick";
		// ---- pets ----
		// push: {user:i, itemId:i, energy:i}
		public const string PetProfile = "pet.profile";
		// push: {user:i, energy:i}
		public const string PetEnergy = "pet.energy";
		// push: {user:i, itemId:i, equip:b}
		public const string PetEquip = "pet.equip";
		// push: {user:i}
		public const string PetOutOfEnergy = "pet.outOfEnergy";
		// {} (toggle) -> push to the room: {user:i, auto:b}
		public const string PetMode = "pet.mode";
		// {} -> PetEnergy when the daily boost was due, else nothing
		public const string PetDailyBoost = "pet.dailyBoost";
		// ---- slash commands ----
		// {text:s ("/Command arg ...")} -> {result:s} or {error:s}
		public const string CommandSlash = "command.slash";
		// ---- pet battles ---- (pets are the slots 0-5 of the battle: 0-2 challenger, 3-5 challenged)
		// {to:s} -> push to that character: {from:s}
		public const string PetBattleInvite = "petBattle.invite";
		// {to:s (inviter), accept:b, status:i} -> push to the inviter: {from:s (inviter), to:s (invited), accept:b, status:i}; then PetBattleInit when accepted
		public const string PetBattleInviteResponse = "petBattle.inviteResponse";
		// {wait:i (seconds)} -> PetBattleInit when an opponent is found, else PetBattleCancelPvP after the wait
		public const string PetBattleRequestPvP = "petBattle.requestPvP";
		// {} -> {} (search stopped)
		public const string PetBattleCancelPvP = "petBattle.cancelPvP";
		// {difficulty:i (Difficulty)} -> PetBattleInit
		public const string PetBattleRequestAi = "petBattle.requestAi";
		// push: {challenger:b (the receiver is the challenger), challengerName:s, challengedName:s}
		public const string PetBattleInit = "petBattle.init";
		// {name:s} (the arena is loaded) -> no answer
		public const string PetBattleStart = "petBattle.start";
		// {name:s, pets1:s, pets2:s (comma separated item ids)} -> PetBattlePets when both sides chose
		public const string PetBattleSelectPets = "petBattle.selectPets";
		// push: {challengerTurn:b, mine:[i,i,i], enemy:[i,i,i] (pet item ids)}
		public const string PetBattlePets = "petBattle.pets";
		// {name:s, pet:i, attack:i, target:i, team:b} -> push to both: {pet:i, attack:i, target:i, team:b}
		public const string PetBattlePreAttack = "petBattle.preAttack";
		// {name:s, attack:i, pet:i, target:i} -> the resulting pushes below, then PetBattleEndTurn
		public const string PetBattleAttack = "petBattle.attack";
		// {name:s} -> PetBattleEndTurn
		public const string PetBattleSkipTurn = "petBattle.skipTurn";
		// push: {myTurn:b}
		public const string PetBattleEndTurn = "petBattle.endTurn";
		// push: {pet:i, damage:i, health:i, stun:i, outOfSequence:b}
		public const string PetBattleDamaged = "petBattle.damaged";
		// push: {pet:i, healed:i, health:i, outOfSequence:b}
		public const string PetBattleHealed = "petBattle.healed";
		// push: {pet:i, outOfSequence:b}
		public const string PetBattleKnockedOut = "petBattle.knockedOut";
		// push: {pet:i, target:i, rounds:i}
		public const string PetBattleCooldown = "petBattle.cooldown";
		// push: {pet:i, target:i}
		public const string PetBattleMissed = "petBattle.missed";
		// push: {pet:i, duration:i}
		public const string PetBattleHide = "petBattle.hide";
		// push: {pet:i, duration:i, mitigation:i, damage:i, castingPet:i, blocked:b}
		public const string PetBattleShielded = "petBattle.shielded";
		// push: {winner:b, wins:i, losses:i, surrendered:b, egg:i (item id, 0 none), bananas:i, xp:i, bp:i, trophy:i, totalTrophy:i}
		public const string PetBattleComplete = "petBattle.complete";
		// {name:s} -> PetBattleComplete (as the loser, surrendered) to the quitter, the winner's to the other
		public const string PetBattleQuit = "petBattle.quit";
		// {name:s} (results shown) -> push: {}
		public const string PetBattleResultsComplete = "petBattle.resultsComplete";
		// push: {}
		public const string PetBattleEnd = "petBattle.end";
		// {itemId:i} -> no answer (the item side reports the new pet item)
		public const string PetBattleEvolve = "petBattle.evolve";
		// ---- NPCs and quests ----
		// Conversation = {dialogId:i, type:s, conversationId:i, prefab:s}
		// push: {goId:s, status:i, descriptionId:i}
		public const string NpcStatus = "npc.status";
		// push: {goId:s, name:s, conversation:Conversation}
		public const string NpcConversation = "npc.conversation";
		// push: {goId:s, name:s, quests:[QuestStatus], conversation:Conversation}
		public const string NpcQuests = "npc.quests";
		// push: {vendor:{..item side's Vendor}}
		public const string NpcVendor = "npc.vendor";
		// {goId:s, dialogId:i} -> no answer
		public const string NpcDialogDone = "npc.dialogDone";
		// {vendorId:s, items:[{itemId:i, count:i}], goId:s} -> {error:s}; the item side reports the items and CharacterCash the money
		public const string NpcBuy = "npc.buy";
		// {goId:s, items:[{itemId:i, count:i}]} -> {error:s}; as NpcBuy
		public const string NpcSell = "npc.sell";
		// {vendorId:s, to:s, message:s (index), itemId:i, card:i, wrapping:i} -> {error:s}
		public const string NpcGift = "npc.gift";
		// {questId:i, positionBonus:b} -> {quest:QuestStatus, active:b} or {error:s}
		public const string QuestAccept = "quest.accept";
		// {questId:i} -> no answer
		public const string QuestSetActive = "quest.setActive";
		// {goId:i, questId:i, reward:i, questReward:i} -> QuestComplete
		public const string QuestChooseReward = "quest.chooseReward";
		// push: {questId:i, objectiveId:i, count:i (left)}
		public const string QuestObjectiveUpdate = "quest.objectiveUpdate";
		// push: {questId:i, objectiveId:i}
		public const string QuestObjectiveComplete = "quest.objectiveComplete";
		// push: {questId:i}
		public const string QuestObjectivesDone = "quest.objectivesDone";
		// push: {questId:i}
		public const string QuestComplete = "quest.complete";
		// ---- minigames ----
		// push: {goId:s, time:f, delay:f, characters:[i,i,i,i]}
		public const string MinigameCountdown = "minigame.countdown";
		// {goId:s, waypoint:s} -> push to the racers: {goId:s, waypoint:s, characterId:i}
		public const string MinigameWaypoint = "minigame.waypoint";
		// {goId:s, time:f} -> push to the racers: MinigameTime, then MinigamePodium when all finished
		public const string MinigameFinished = "minigame.finished";
		// push: {goId:s, characterId:i, time:f}
		public const string MinigameTime = "minigame.time";
		// push: {goId:s, time:f} (time limit of the race)
		public const string MinigameLimit = "minigame.limit";
		// push: {goId:s, reward:s}
		public const string MinigamePodium = "minigame.podium";
		// {goId:s} -> no answer
		public const string MinigameCutsceneDone = "minigame.cutsceneDone";
		// push: {level:s}
		public const string MinigameHighScore = "minigame.highScore";
		// {level:s} -> {time:f}
		public const string MinigameBestForLevel = "minigame.bestForLevel";
		// {} -> {results:[{name:s, time:f}]}
		public const string MinigameBestForGroup = "minigame.bestForGroup";
		// {start:b, count:i, group:s} -> no answer
		public const string MinigameHoops = "minigame.hoops";
		// {distance:i} -> no answer (saves it); {} -> {distance:l} (furthest distance)
		public const string MinigameBlastDistance = "minigame.blastDistance";
		// {score:i, boosts:i, bounces:i, perfect:i} -> no answer
		public const string MinigameBlastComplete = "minigame.blastComplete";
		// {first:l, count:l, game:s} -> no answer (fills test leaderboards)
		public const string MinigameLoadTestLeaderboards = "minigame.loadTestLeaderboards";
		// {game:s, source:i (AvailablePlaysSource: 0 get, 1 increment up to max:i, 2 use one)} -> {game:s, tokens:i, resetOn:l (ms since 1970), source:i} or with {error:s}
		public const string MinigameTokens = "minigame.tokens";
		// ---- travel ----
		// {} -> {levels:[s]} or {error:s}
		public const string LevelList = "level.list";
		// {eventId:i (-1: the event running now)} -> {changeLevel:b, snap:b, levelId:i}, then LevelStart when the level changes
		public const string LevelGoToEvent = "level.goToEvent";
		// {goPath:s} | {levelId:i, portalId:i} | {friend:s} | {group:b} | {game:s, levelId:i, gameId:i, autogrouping:b, leader:b}
		//   -> LevelStart, LevelChangeHost or LevelDelayedChange, or LevelTravelError
		public const string LevelTravel = "level.travel";
		// push: {code:i}
		public const string LevelTravelError = "level.travelError";
		// push: {message:s, level:s, time:f (seconds before the change)}; {level:s} -> the change at once
		public const string LevelDelayedChange = "level.delayedChange";
		// {game:s} -> no answer
		public const string LevelLeaveQueue = "level.leaveQueue";
		// {} -> {instances:[{level:s, hostId:i, room:s, population:i, friends:i, group:i}]}
		public const string LevelInstances = "level.instances";
		// {characterId:i, level:s, hostId:i, room:s} -> LevelStart or LevelChangeHost
		public const string LevelSelectInstance = "level.selectInstance";
	}
}
