// Stand-in for the game's server: pets and pet battles. A character's pet (its "pet" item and "petEnergy") is told to it as
// it enters a level (pet.profile, pet.energy), and to its room when it changes (pet.equip). A battle against the AI opponent
// (petBattle.requestAi) takes the player to the pet masters' arena (data "petArena"); once the arena is loaded
// (petBattle.start) the battle begins (petBattle.init), both sides choose three pets of the pet data that the client is
// served (www/XML/PetBattlePets.1.xml), and the sides take turns, the client sending the AI's moves as well as the
// player's: each attack's outcome (damage, heal, stun, hide, shield, cooldown, knock-out) is computed here from the
// ability of the pet data, and the battle ends when a side has no pet standing. The player is the challenger (pets 0-2).
// Two players battle each other in the arena the same way when one accepts the other's challenge (petBattle.invite,
// petBattle.inviteResponse) or when two search for an opponent (petBattle.requestPvP): each sends its own moves, and both
// are told each move's outcome; the inviter, or the one who searched first, is the challenger.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int PetsASide = 3;
		private const int BattlePointItem = 5900;   // a battle point (trophy category): pets evolve with them

		public class PetAbility { public int Index, Type, Target, Damage, Heal, Mitigation, Duration, Cooldown; }
		public class PetData { public int ItemId, Health, Accuracy, NextTier, PointsForNextTier; public List<PetAbility> Abilities = new List<PetAbility>(); }

		// A pet in a battle; a counter set during a turn starts counting down after its side's next turn.
		public class BattlePet
		{
			public PetData Data;
			public int Health, Cooldown, Stun, Hidden, Shield, ShieldMitigation, DamageShield, DamageShieldMitigation, DamageShieldDamage, DamageShieldCaster;
			public readonly HashSet<string> Fresh = new HashSet<string>();
			public bool Out { get { return Health <= 0; } }
		}

		public class Battle
		{
			public bool Ai, Started, Over, ChallengerTurn = true;
			public int Difficulty;
			public Session[] Players;   // the challenger, and in a battle between players the challenged
			public readonly Dictionary<Session, string> ReturnLevels = new Dictionary<Session, string>();
			public readonly HashSet<Session> InArena = new HashSet<Session>();
			public readonly List<int>[] Chosen = new List<int>[2];   // the challenger's pets and the challenged's
			public BattlePet[] Pets;
		}

		private static readonly Dictionary<Session, Battle> _battles = new Dictionary<Session, Battle>();
		private static readonly Dictionary<Session, Timer> _searches = new Dictionary<Session, Timer>();   // the players searching for an opponent, each with the end of its wait
		private static Dictionary<int, PetData> _petData;

		/// <summary>The pet data of the served PetBattlePets file, by item id.</summary>
		public static Dictionary<int, PetData> PetDataByItem
		{
			get
			{
				if (_petData != null) return _petData;
				XmlDocument doc = new XmlDocument { XmlResolver = null };
				doc.Load(Path.Combine(AppContext.BaseDirectory, "www", "XML", "PetBattlePets.1.xml"));
				Func<XmlElement, string, int> num = (e, a) => int.TryParse(e.GetAttribute(a), out int v) ? v : 0;
				_petData = doc.GetElementsByTagName("petBattlePet").OfType<XmlElement>().Select(e => new PetData
				{
					ItemId = num(e, "itemId"), Health = num(e, "health"), Accuracy = num(e, "accuracy"), NextTier = num(e, "next_tier_item_id"), PointsForNextTier = num(e, "next_tier_battle_points_needed"),
					Abilities = e.GetElementsByTagName("abilities").OfType<XmlElement>().Select(a => new PetAbility
					{
						Index = num(a, "index"), Type = num(a, "abilityTypeId"), Target = num(a, "abilityTargetId"), Damage = num(a, "damageValue"), Heal = num(a, "healthValue"),
						Mitigation = num(a, "healthMitigation"), Duration = num(a, "durationRounds"), Cooldown = num(a, "cooldownRounds")
					}).ToList()
				}).ToDictionary(p => p.ItemId);
				return _petData;
			}
		}

		private static void AddPets()
		{
			Add("petBattle.requestAi", PetBattleRequestAi);
			Add("petBattle.start", PetBattleStart);
			Add("petBattle.selectPets", PetBattleSelectPets);
			// the echo of a move about to be made; out of a battle there is none (an answer of this name is the echo itself)
			Add("petBattle.preAttack", (w, s, p) => { if (_battles.TryGetValue(s, out Battle b) && b.Pets != null && !b.Over) Push(b.Players, "petBattle.preAttack", new JsonObject { ["pet"] = Int(p, "pet"), ["attack"] = Int(p, "attack"), ["target"] = Int(p, "target"), ["team"] = Bool(p, "team") }); });
			Add("petBattle.attack", PetBattleAttack);
			Add("petBattle.skipTurn", (w, s, p) => { if (InBattle(s, "petBattle.skipTurn") is Battle b && Moves(b, s)) EndTurn(b); });
			// the quitter loses (surrendered), the other player wins
			Add("petBattle.quit", (w, s, p) => { if (InBattle(s, "petBattle.quit") is Battle b) foreach (Session o in b.Players) CompleteBattle(w, o, b, o != s, o == s); });
			Add("petBattle.resultsComplete", PetBattleResultsComplete);
			Add("petBattle.evolve", PetBattleEvolve);
		}

		/// <summary>The character's pet, as it enters a level: its profile and energy (the room sees it with the character's data).</summary>
		internal static void SendPet(World w, Session s)
		{
			int pet = Int(s.Character, "pet", -1);
			if (pet == -1) return;
			int energy = Int(s.Character, "petEnergy", 100);
			s.SendXt("pet.profile", new JsonObject { ["user"] = s.UserId, ["itemId"] = pet, ["energy"] = energy });
			s.SendXt("pet.energy", new JsonObject { ["user"] = s.UserId, ["energy"] = energy });
		}

		private static Battle InBattle(Session s, string cmd)
		{
			Battle b;
			if (_battles.TryGetValue(s, out b) && b.Pets != null && !b.Over) return b;
			s.SendXt(cmd, Error("not in a pet battle"));
			return null;
		}

		/// <summary>{difficulty}: to the arena; the battle begins once it is loaded.</summary>
		private static void PetBattleRequestAi(World w, Session s, JsonObject p)
		{
			string arena = (string)w.Data["petArena"];
			if (arena == null || (_battles.TryGetValue(s, out Battle old) && !old.Over)) { s.SendXt("petBattle.requestAi", Error(arena == null ? "no arena" : "already in a pet battle")); return; }
			_battles[s] = new Battle { Ai = true, Difficulty = Int(p, "difficulty"), Players = new[] { s } };
			_battles[s].ReturnLevels[s] = s.Level;
			StartLevel(w, s, arena);
		}

		/// <summary>{to (the inviter), accept, status}: the answer goes to the inviter; an accepted challenge takes both to the arena.</summary>
		private static void PetBattleInviteResponse(World w, Session s, JsonObject p)
		{
			Session o = w.Online(Str(p, "to"));
			Console.WriteLine("GameServer: " + s.Name + (Bool(p, "accept") ? " accepts " : " declines (" + Int(p, "status") + ") ") + "the pet battle challenge of " + Str(p, "to") + (o == null ? ", who is offline" : ""));
			o?.SendXt("petBattle.inviteResponse", new JsonObject { ["from"] = o.Name, ["to"] = s.Name, ["accept"] = Bool(p, "accept"), ["status"] = Int(p, "status") });
			if (o != null && o != s && Bool(p, "accept")) StartPvP(w, o, s);
		}

		/// <summary>{wait (seconds)}: a player searching for an opponent meets the one who searches already, who challenges; without one the
		/// search stops after the wait (petBattle.cancelPvP).</summary>
		private static void PetBattleRequestPvP(World w, Session s, JsonObject p)
		{
			Session o = _searches.Keys.FirstOrDefault(x => x != s && w.Sessions.Contains(x) && x.Character != null);
			if (o != null) { StartPvP(w, o, s); return; }
			StopSearch(s);
			Timer timer = null;
			timer = new Timer(_ => { lock (w.Lock) if (_searches.TryGetValue(s, out Timer t) && t == timer) PetBattleCancelPvP(w, s, null); }, null, Timeout.Infinite, Timeout.Infinite);
			_searches[s] = timer;
			timer.Change(Math.Max(0, Int(p, "wait", 30)) * 1000, Timeout.Infinite);
			Console.WriteLine("GameServer: " + s.Name + " searches a pet battle opponent for " + Int(p, "wait", 30) + " s");
		}

		/// <summary>{}: the search stops (also when its wait ends): {}.</summary>
		private static void PetBattleCancelPvP(World w, Session s, JsonObject p)
		{
			if (StopSearch(s)) Console.WriteLine("GameServer: " + s.Name + " stops searching a pet battle opponent" + (p == null ? ": none found" : ""));
			s.SendXt("petBattle.cancelPvP", new JsonObject());
		}

		private static bool StopSearch(Session s)
		{
			if (!_searches.TryGetValue(s, out Timer t)) return false;
			t.Dispose();
			_searches.Remove(s);
			return true;
		}

		/// <summary>Two players to the arena, the first challenging the second; one already in a battle stops it (petBattle.cancelPvP to both).</summary>
		private static void StartPvP(World w, Session challenger, Session challenged)
		{
			Session[] players = { challenger, challenged };
			string arena = (string)w.Data["petArena"];
			foreach (Session x in players) StopSearch(x);
			if (arena == null || players.Any(x => _battles.TryGetValue(x, out Battle old) && !old.Over))
			{
				Console.WriteLine("GameServer: no pet battle between " + challenger.Name + " and " + challenged.Name + ": " + (arena == null ? "no arena" : "already in a pet battle"));
				foreach (Session x in players) x.SendXt("petBattle.cancelPvP", new JsonObject());
				return;
			}
			Battle b = new Battle { Players = players };
			Console.WriteLine("GameServer: pet battle between " + challenger.Name + " (challenger) and " + challenged.Name + " in " + arena);
			foreach (Session x in players)
			{
				b.ReturnLevels[x] = x.Level;
				_battles[x] = b;
				StartLevel(w, x, arena);
			}
		}

		// Whether the player may move now: against the AI the player moves both sides, between players the side whose turn it is.
		private static bool Moves(Battle b, Session s) { return b.Ai || (s == b.Players[0]) == b.ChallengerTurn; }

		/// <summary>{name}: the player's arena is loaded; once every player's is, the battle begins (against the AI both names are the player's).</summary>
		private static void PetBattleStart(World w, Session s, JsonObject p)
		{
			if (!_battles.TryGetValue(s, out Battle b) || b.Started || s.Level != (string)w.Data["petArena"] || !b.InArena.Add(s)) { s.SendXt("petBattle.start", Error("no pet battle to start")); return; }
			if (b.InArena.Count < b.Players.Length) return;
			b.Started = true;
			foreach (Session o in b.Players)
				o.SendXt("petBattle.init", new JsonObject { ["challenger"] = o == b.Players[0], ["challengerName"] = b.Players[0].Name, ["challengedName"] = b.Players.Last().Name });
		}

		/// <summary>{name, pets1, pets2}: the player's three pets, and against the AI the AI's three (item ids of the pet data); once both
		/// sides chose, the battle's pets go to its players (the challenger's first, as the battle's slots) and the challenger begins.</summary>
		private static void PetBattleSelectPets(World w, Session s, JsonObject p)
		{
			int side = _battles.TryGetValue(s, out Battle b) ? System.Array.IndexOf(b.Players, s) : -1;
			if (side < 0 || !b.Started || b.Chosen[side] != null) { s.SendXt("petBattle.selectPets", Error("no pet battle to choose pets for")); return; }
			List<int> mine = Pets(Str(p, "pets1")), enemy = Pets(Str(p, "pets2"));
			if (mine.Count != PetsASide || (b.Ai && enemy.Count != PetsASide)) { s.SendXt("petBattle.selectPets", Error("three pets of the pet data a side")); return; }
			b.Chosen[side] = mine;
			if (b.Ai) b.Chosen[1] = enemy;
			if (b.Chosen.Any(c => c == null)) return;   // the other player chooses still
			b.Pets = b.Chosen[0].Concat(b.Chosen[1]).Select(id => new BattlePet { Data = PetDataByItem[id], Health = PetDataByItem[id].Health }).ToArray();
			Push(b.Players, "petBattle.pets", new JsonObject { ["challengerTurn"] = b.ChallengerTurn, ["mine"] = Array(b.Chosen[0]), ["enemy"] = Array(b.Chosen[1]) });
		}

		private static List<int> Pets(string ids)
		{
			return (ids ?? "").Split(',').Select(i => int.TryParse(i, out int id) ? id : 0).Where(id => PetDataByItem.ContainsKey(id)).ToList();
		}

		private static bool Challenger(int pet) { return pet < PetsASide; }

		/// <summary>{name, attack (1, 2), pet, target (-1 for a whole side)}: a pet of the side whose turn it is uses one of its abilities.</summary>
		private static void PetBattleAttack(World w, Session s, JsonObject p)
		{
			Battle b = InBattle(s, "petBattle.attack");
			if (b == null) return;
			int pet = Int(p, "pet", -1), target = Int(p, "target", -1), attack = Int(p, "attack");
			BattlePet actor = pet >= 0 && pet < b.Pets.Length ? b.Pets[pet] : null;
			PetAbility ability = actor?.Data.Abilities.FirstOrDefault(a => a.Index == attack);
			if (actor == null || actor.Out || Challenger(pet) != b.ChallengerTurn || !Moves(b, s) || ability == null) { s.SendXt("petBattle.attack", Error("that pet cannot attack now")); return; }
			bool friendly = ability.Target == 2 || ability.Target == 3, all = ability.Target == 3 || ability.Target == 4;
			IEnumerable<int> side = Enumerable.Range(Challenger(pet) == friendly ? 0 : PetsASide, PetsASide).Where(i => !b.Pets[i].Out);
			List<int> targets = all ? side.ToList() : side.Where(i => i == target).ToList();
			if (targets.Count == 0) { s.SendXt("petBattle.attack", Error("no such target")); return; }
			foreach (int t in targets) Apply(b, pet, ability, t);
			Console.WriteLine("GameServer: " + s.Name + "'s pet " + pet + " uses ability " + attack + " on " + string.Join(",", targets) + ": health " + string.Join(" ", b.Pets.Select(x => x.Health)));
			if (ability.Cooldown > 0) { actor.Cooldown = ability.Cooldown; actor.Fresh.Add("cooldown"); Push(b.Players, "petBattle.cooldown", new JsonObject { ["pet"] = pet, ["target"] = pet, ["rounds"] = ability.Cooldown }); }
			bool challengedOut = Enumerable.Range(PetsASide, PetsASide).All(i => b.Pets[i].Out);
			if (Enumerable.Range(0, PetsASide).All(i => b.Pets[i].Out) || challengedOut) foreach (Session o in b.Players) CompleteBattle(w, o, b, (o == b.Players[0]) == challengedOut, false);
			else EndTurn(b);
		}

		// Ability types of the pet data: 1 attack, 2 heal, 3 damage shield, 4 hide, 5 shield, 7 stun, 8 attack and stun, 9 attack.
		private static void Apply(Battle b, int pet, PetAbility a, int t)
		{
			BattlePet target = b.Pets[t];
			switch (a.Type)
			{
				case 2:
					int healed = Math.Min(a.Heal, target.Data.Health - target.Health);
					target.Health += healed;
					Push(b.Players, "petBattle.healed", new JsonObject { ["pet"] = t, ["healed"] = healed, ["health"] = target.Health, ["outOfSequence"] = false });
					return;
				case 3:
					target.DamageShield = a.Duration; target.DamageShieldMitigation = a.Mitigation; target.DamageShieldDamage = a.Damage; target.DamageShieldCaster = pet; target.Fresh.Add("damageShield");
					Push(b.Players, "petBattle.shielded", new JsonObject { ["pet"] = t, ["duration"] = a.Duration, ["mitigation"] = a.Mitigation, ["damage"] = a.Damage, ["castingPet"] = pet, ["blocked"] = false });
					return;
				case 4:
					target.Hidden = a.Duration; target.Fresh.Add("hidden");
					Push(b.Players, "petBattle.hide", new JsonObject { ["pet"] = t, ["duration"] = a.Duration });
					return;
				case 5:
					target.Shield = a.Duration; target.ShieldMitigation = a.Mitigation; target.Fresh.Add("shield");
					Push(b.Players, "petBattle.shielded", new JsonObject { ["pet"] = t, ["duration"] = a.Duration, ["mitigation"] = a.Mitigation, ["damage"] = 0, ["castingPet"] = pet, ["blocked"] = false });
					return;
			}
			// a hit: a hidden pet, or a roll over the attacker's accuracy, misses; shields take their share; a damage shield hurts the attacker back
			if (target.Hidden > 0 || Random.Shared.Next(100) >= b.Pets[pet].Data.Accuracy) { Push(b.Players, "petBattle.missed", new JsonObject { ["pet"] = pet, ["target"] = t }); return; }
			int damage = a.Damage, stun = a.Type == 7 || a.Type == 8 ? a.Duration : 0;
			if (target.Shield > 0) damage -= damage * target.ShieldMitigation / 100;
			if (target.DamageShield > 0) damage -= damage * target.DamageShieldMitigation / 100;
			Hurt(b, t, damage, stun);
			if (target.DamageShield > 0 && !b.Pets[pet].Out) Hurt(b, pet, target.DamageShieldDamage, 0);
		}

		private static void Hurt(Battle b, int t, int damage, int stun)
		{
			BattlePet target = b.Pets[t];
			target.Health = Math.Max(0, target.Health - damage);
			if (stun > 0) { target.Stun = stun; target.Fresh.Add("stun"); }
			Push(b.Players, "petBattle.damaged", new JsonObject { ["pet"] = t, ["damage"] = damage, ["health"] = target.Health, ["stun"] = stun, ["outOfSequence"] = false });
			if (target.Out) Push(b.Players, "petBattle.knockedOut", new JsonObject { ["pet"] = t, ["outOfSequence"] = false });
		}

		/// <summary>The side whose turn ends counts its pets' rounds down (not those set this turn); then the other side plays.</summary>
		private static void EndTurn(Battle b)
		{
			foreach (BattlePet pet in Enumerable.Range(b.ChallengerTurn ? 0 : PetsASide, PetsASide).Select(i => b.Pets[i]))
			{
				if (!pet.Fresh.Contains("cooldown") && pet.Cooldown > 0) pet.Cooldown--;
				if (!pet.Fresh.Contains("stun") && pet.Stun > 0) pet.Stun--;
				if (!pet.Fresh.Contains("hidden") && pet.Hidden > 0) pet.Hidden--;
				if (!pet.Fresh.Contains("shield") && pet.Shield > 0) pet.Shield--;
				if (!pet.Fresh.Contains("damageShield") && pet.DamageShield > 0) pet.DamageShield--;
				pet.Fresh.Clear();
			}
			b.ChallengerTurn = !b.ChallengerTurn;
			foreach (Session o in b.Players) o.SendXt("petBattle.endTurn", new JsonObject { ["myTurn"] = b.ChallengerTurn == (o == b.Players[0]) });
		}

		/// <summary>The battle's end: the player's wins, losses, bananas, experience, battle points and trophies (the
		/// PetMasters leaderboard's score) change with it, and the achievements of battles count it.</summary>
		private static void CompleteBattle(World w, Session s, Battle b, bool won, bool surrendered)
		{
			JsonObject c = s.Character;
			b.Over = true;
			c[won ? "petWins" : "petLosses"] = Int(c, won ? "petWins" : "petLosses") + 1;
			int bananas = won ? 20 : 5, xp = won ? 10 : 2, points = won ? 1 : 0, trophy = won ? 3 : -Math.Min(1, Int(c, "petTrophies"));
			SetScore(c, "petTrophies", Int(c, "petTrophies") + trophy);
			Console.WriteLine("GameServer: " + s.Name + (won ? " wins" : " loses") + " the pet battle" + (surrendered ? " (surrendered)" : "") + ": " + bananas + " bananas, " + xp + " xp, trophies " + Int(c, "petTrophies"));
			c["cash"] = Int(c, "cash") + bananas;
			s.SendXt("petBattle.complete", new JsonObject
			{
				["winner"] = won, ["wins"] = Int(c, "petWins"), ["losses"] = Int(c, "petLosses"), ["surrendered"] = surrendered, ["egg"] = 0, ["bananas"] = bananas, ["xp"] = xp, ["bp"] = points,
				["trophy"] = trophy, ["totalTrophy"] = Int(c, "petTrophies")
			});
			SendCash(w, s);
			AddXp(w, s, xp);
			if (points > 0) SendInventory(s, new[] { ChangeItem(c, BattlePointItem, points) });
			AchievementAction(w, s, "petBattlePlayed");
			if (won) AchievementAction(w, s, "petBattleWon");
		}

		/// <summary>{name}: the results have been shown; the battle ends and the player goes back to where it came from.</summary>
		private static void PetBattleResultsComplete(World w, Session s, JsonObject p)
		{
			if (!_battles.TryGetValue(s, out Battle b) || !b.Over) { s.SendXt("petBattle.resultsComplete", Error("no pet battle to leave")); return; }
			_battles.Remove(s);
			s.SendXt("petBattle.end", new JsonObject());
			StartLevel(w, s, b.ReturnLevels[s] ?? w.StartLevel);
		}

		/// <summary>{itemId}: an owned pet becomes its next tier once the character holds the battle points it needs.</summary>
		private static void PetBattleEvolve(World w, Session s, JsonObject p)
		{
			PetData pet;
			if (!PetDataByItem.TryGetValue(Int(p, "itemId"), out pet) || pet.NextTier == 0 || Count(s.Character, pet.ItemId) == 0 || Count(s.Character, BattlePointItem) < pet.PointsForNextTier)
			{
				s.SendXt("petBattle.evolve", Error("this pet cannot evolve"));
				return;
			}
			SendInventory(s, new[] { ChangeItem(s.Character, pet.ItemId, -1), ChangeItem(s.Character, pet.NextTier, 1) });
			if (Int(s.Character, "pet") != pet.ItemId) return;
			s.Character["pet"] = pet.NextTier;   // the equipped pet evolves in its owner's room
			Push(Room(w, s), "pet.equip", new JsonObject { ["user"] = s.UserId, ["itemId"] = pet.NextTier, ["equip"] = true });
		}
	}
}
