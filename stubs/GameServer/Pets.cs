// Stand-in for the game's server: pets and pet battles. A character's pet (its "pet" item and "petEnergy") is told to it as
// it enters a level (pet.profile, pet.energy), and to its room when it changes (pet.equip). A battle against the AI opponent
// (petBattle.requestAi) takes the player to the pet masters' arena (data "petArena"); once the arena is loaded
// (petBattle.start) the battle begins (petBattle.init), both sides choose three pets of the pet data that the client is
// served (www/XML/PetBattlePets.1.xml), and the sides take turns, the client sending the AI's moves as well as the
// player's: each attack's outcome (damage, heal, stun, hide, shield, cooldown, knock-out) is computed here from the
// ability of the pet data, and the battle ends when a side has no pet standing. The player is the challenger (pets 0-2).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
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
			public string ReturnLevel;
			public BattlePet[] Pets;
		}

		private static readonly Dictionary<Session, Battle> _battles = new Dictionary<Session, Battle>();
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
			Add("petBattle.preAttack", (w, s, p) => { if (_battles.TryGetValue(s, out Battle b) && b.Pets != null && !b.Over) s.SendXt("petBattle.preAttack", new JsonObject { ["pet"] = Int(p, "pet"), ["attack"] = Int(p, "attack"), ["target"] = Int(p, "target"), ["team"] = Bool(p, "team") }); });
			Add("petBattle.attack", PetBattleAttack);
			Add("petBattle.skipTurn", (w, s, p) => { if (InBattle(s, "petBattle.skipTurn") is Battle b) EndTurn(s, b); });
			Add("petBattle.quit", (w, s, p) => { if (InBattle(s, "petBattle.quit") is Battle b) CompleteBattle(w, s, b, false, true); });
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
			_battles[s] = new Battle { Ai = true, Difficulty = Int(p, "difficulty"), ReturnLevel = s.Level };
			StartLevel(w, s, arena);
		}

		/// <summary>{name}: the arena is loaded; against the AI both names are the player's.</summary>
		private static void PetBattleStart(World w, Session s, JsonObject p)
		{
			if (!_battles.TryGetValue(s, out Battle b) || b.Started || s.Level != (string)w.Data["petArena"]) { s.SendXt("petBattle.start", Error("no pet battle to start")); return; }
			b.Started = true;
			s.SendXt("petBattle.init", new JsonObject { ["challenger"] = true, ["challengerName"] = s.Name, ["challengedName"] = s.Name });
		}

		/// <summary>{name, pets1, pets2}: the player's three pets and the AI's three (item ids of the pet data); the challenger begins.</summary>
		private static void PetBattleSelectPets(World w, Session s, JsonObject p)
		{
			if (!_battles.TryGetValue(s, out Battle b) || !b.Started || b.Pets != null) { s.SendXt("petBattle.selectPets", Error("no pet battle to choose pets for")); return; }
			List<int> mine = Pets(Str(p, "pets1")), enemy = Pets(Str(p, "pets2"));
			if (mine.Count != PetsASide || enemy.Count != PetsASide) { s.SendXt("petBattle.selectPets", Error("three pets of the pet data a side")); return; }
			b.Pets = mine.Concat(enemy).Select(id => new BattlePet { Data = PetDataByItem[id], Health = PetDataByItem[id].Health }).ToArray();
			s.SendXt("petBattle.pets", new JsonObject { ["challengerTurn"] = b.ChallengerTurn, ["mine"] = Array(mine), ["enemy"] = Array(enemy) });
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
			if (actor == null || actor.Out || Challenger(pet) != b.ChallengerTurn || ability == null) { s.SendXt("petBattle.attack", Error("that pet cannot attack now")); return; }
			bool friendly = ability.Target == 2 || ability.Target == 3, all = ability.Target == 3 || ability.Target == 4;
			IEnumerable<int> side = Enumerable.Range(Challenger(pet) == friendly ? 0 : PetsASide, PetsASide).Where(i => !b.Pets[i].Out);
			List<int> targets = all ? side.ToList() : side.Where(i => i == target).ToList();
			if (targets.Count == 0) { s.SendXt("petBattle.attack", Error("no such target")); return; }
			foreach (int t in targets) Apply(s, b, pet, ability, t);
			if (ability.Cooldown > 0) { actor.Cooldown = ability.Cooldown; actor.Fresh.Add("cooldown"); s.SendXt("petBattle.cooldown", new JsonObject { ["pet"] = pet, ["target"] = pet, ["rounds"] = ability.Cooldown }); }
			if (Enumerable.Range(0, PetsASide).All(i => b.Pets[i].Out) || Enumerable.Range(PetsASide, PetsASide).All(i => b.Pets[i].Out)) CompleteBattle(w, s, b, Enumerable.Range(PetsASide, PetsASide).All(i => b.Pets[i].Out), false);
			else EndTurn(s, b);
		}

		// Ability types of the pet data: 1 attack, 2 heal, 3 damage shield, 4 hide, 5 shield, 7 stun, 8 attack and stun, 9 attack.
		private static void Apply(Session s, Battle b, int pet, PetAbility a, int t)
		{
			BattlePet target = b.Pets[t];
			switch (a.Type)
			{
				case 2:
					int healed = Math.Min(a.Heal, target.Data.Health - target.Health);
					target.Health += healed;
					s.SendXt("petBattle.healed", new JsonObject { ["pet"] = t, ["healed"] = healed, ["health"] = target.Health, ["outOfSequence"] = false });
					return;
				case 3:
					target.DamageShield = a.Duration; target.DamageShieldMitigation = a.Mitigation; target.DamageShieldDamage = a.Damage; target.DamageShieldCaster = pet; target.Fresh.Add("damageShield");
					s.SendXt("petBattle.shielded", new JsonObject { ["pet"] = t, ["duration"] = a.Duration, ["mitigation"] = a.Mitigation, ["damage"] = a.Damage, ["castingPet"] = pet, ["blocked"] = false });
					return;
				case 4:
					target.Hidden = a.Duration; target.Fresh.Add("hidden");
					s.SendXt("petBattle.hide", new JsonObject { ["pet"] = t, ["duration"] = a.Duration });
					return;
				case 5:
					target.Shield = a.Duration; target.ShieldMitigation = a.Mitigation; target.Fresh.Add("shield");
					s.SendXt("petBattle.shielded", new JsonObject { ["pet"] = t, ["duration"] = a.Duration, ["mitigation"] = a.Mitigation, ["damage"] = 0, ["castingPet"] = pet, ["blocked"] = false });
					return;
			}
			// a hit: a hidden pet, or a roll over the attacker's accuracy, misses; shields take their share; a damage shield hurts the attacker back
			if (target.Hidden > 0 || Random.Shared.Next(100) >= b.Pets[pet].Data.Accuracy) { s.SendXt("petBattle.missed", new JsonObject { ["pet"] = pet, ["target"] = t }); return; }
			int damage = a.Damage, stun = a.Type == 7 || a.Type == 8 ? a.Duration : 0;
			if (target.Shield > 0) damage -= damage * target.ShieldMitigation / 100;
			if (target.DamageShield > 0) damage -= damage * target.DamageShieldMitigation / 100;
			Hurt(s, b, t, damage, stun);
			if (target.DamageShield > 0 && !b.Pets[pet].Out) Hurt(s, b, pet, target.DamageShieldDamage, 0);
		}

		private static void Hurt(Session s, Battle b, int t, int damage, int stun)
		{
			BattlePet target = b.Pets[t];
			target.Health = Math.Max(0, target.Health - damage);
			if (stun > 0) { target.Stun = stun; target.Fresh.Add("stun"); }
			s.SendXt("petBattle.damaged", new JsonObject { ["pet"] = t, ["damage"] = damage, ["health"] = target.Health, ["stun"] = stun, ["outOfSequence"] = false });
			if (target.Out) s.SendXt("petBattle.knockedOut", new JsonObject { ["pet"] = t, ["outOfSequence"] = false });
		}

		/// <summary>The side whose turn ends counts its pets' rounds down (not those set this turn); then the other side plays.</summary>
		private static void EndTurn(Session s, Battle b)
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
			s.SendXt("petBattle.endTurn", new JsonObject { ["myTurn"] = b.ChallengerTurn });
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
			c["cash"] = Int(c, "cash") + bananas;
			s.SendXt("petBattle.complete", new JsonObject
			{
				["winner"] = won, ["wins"] = Int(c, "petWins"), ["losses"] = Int(c, "petLosses"), ["surrendered"] = surrendered, ["egg"] = -1, ["bananas"] = bananas, ["xp"] = xp, ["bp"] = points,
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
			StartLevel(w, s, b.ReturnLevel ?? w.StartLevel);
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
