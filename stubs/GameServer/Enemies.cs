// Stand-in for the game's server: the enemies' AI. Each enemy of a level (data "levelEnemies": id, x,
// y, range, hp, damage, aggro, speed, or made by a spawner of the level's items) patrols from x to x + range and back, resting between walks;
// a player whose avatar comes within aggro of it is chased, attacked when within reach (its health
// goes down by the enemy's damage, once per cooldown), and when no player is near any more the enemy
// comes back to its patrol. Every change goes to the players in the level as an AIState sync event
// (sync.state from user 0: "states left|states entered", a state as name~settings), which the
// client's AIStateMachine plays; a walk runs at the speed of the client's AIStateMove.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int SpawnEvent = 24, AIStateEvent = 56;   // SyncEvent.EventType
		private const int EnemyStepMs = 250, RestMs = 2000, AttackCooldownMs = 2000;
		private const float AttackReach = 1f;
		private static Timer _enemyTimer;

		/// <summary>An enemy of a level, as the server plays it.</summary>
		private class Enemy
		{
			public string Id, State = "AIStateIdle";
			public float HomeX, Y, Range, Speed, Aggro, FromX, ToX;
			public int Hp, MaxHp, Damage;
			public long MoveStart, RestUntil, NextAttack;
			public bool Chasing, Dead;
			public JsonObject Data;
			public string Spawner;   // the spawner that made it (its id is the spawner's and its count, "34_1")

			/// <summary>Where the enemy is at server time now (ms): on its walk from FromX to ToX at Speed.</summary>
			public float X(long now)
			{
				float d = ToX - FromX, walked = Math.Max(0f, Speed * (now - MoveStart) / 1000f);
				return Math.Abs(d) <= walked ? ToX : FromX + Math.Sign(d) * walked;
			}
		}

		private static readonly ConditionalWeakTable<World, Dictionary<string, List<Enemy>>> _enemies = new ConditionalWeakTable<World, Dictionary<string, List<Enemy>>>();

		/// <summary>The enemies of a level from its data, made when a player first plays it and dropped when the level is empty.</summary>
		private static List<Enemy> EnemiesOf(World w, string level)
		{
			Dictionary<string, List<Enemy>> levels = _enemies.GetOrCreateValue(w);
			if (levels.TryGetValue(level, out List<Enemy> list)) return list;
			list = new List<Enemy>();
			if (w.Data["levelEnemies"]?[level] is JsonArray data)
				foreach (JsonObject e in data.OfType<JsonObject>()) list.Add(NewEnemy((string)e["id"], e, F(e, "x"), F(e, "y")));
			return levels[level] = list;
		}

		private static Enemy NewEnemy(string id, JsonObject e, float x, float y)
		{
			int hp = (int?)e["hp"] ?? 20;
			return new Enemy
			{
				Id = id, HomeX = x, Y = y, Range = F(e, "range"), Speed = F(e, "speed", 2f), Aggro = F(e, "aggro", 4f),
				FromX = x, ToX = x, Hp = hp, MaxHp = hp, Damage = (int?)e["damage"] ?? 10, Data = e
			};
		}

		/// <summary>A spawner of the level (data "levelItems" kind "spawner": radius, enemy) makes its enemy once a player comes within its radius.</summary>
		private static void SpawnNear(World w, Session s, float x, float y)
		{
			List<Enemy> enemies = EnemiesOf(w, s.Level);
			foreach (JsonObject o in LevelItems(w, s.Level).Where(i => (string)i["kind"] == "spawner").ToArray())
			{
				string id = (string)o["id"];
				if (enemies.Any(e => e.Spawner == id) || Math.Abs(x - F(o, "x")) > F(o, "radius", 1f) || Math.Abs(y - F(o, "y")) > 2f) continue;
				Enemy spawned = NewEnemy(id + "_1", o["enemy"] as JsonObject ?? new JsonObject(), F(o, "x"), F(o, "y"));
				spawned.Spawner = id;
				enemies.Add(spawned);
				Console.WriteLine("GameServer: spawner " + id + " makes enemy " + spawned.Id + " for " + s.Name);
				PushEvent(w.InRoom(s.Level), id, SpawnEvent, 1);
				PushEvent(w.InRoom(s.Level), spawned.Id, AiHealthEvent, spawned.Hp, 0, 0, 0, "", false, false);
			}
		}

		/// <summary>A player enters the level: it gets each enemy's health (and the dead ones' death); the AI runs.</summary>
		private static void StartEnemies(World w, Session s)
		{
			foreach (Enemy e in EnemiesOf(w, s.Level))
			{
				if (e.Spawner != null) PushEvent(new[] { s }, e.Spawner, SpawnEvent, 1);
				PushEvent(new[] { s }, e.Id, AiHealthEvent, e.Hp, 0, 0, 0, "", false, false);
				if (e.Dead) PushEvent(new[] { s }, e.Id, AIDieEvent, "", 0, 0, "", false);
			}
			if (_enemyTimer == null) _enemyTimer = new Timer(_ => { lock (w.Lock) StepEnemies(w); }, null, EnemyStepMs, EnemyStepMs);
		}

		private static void StepEnemies(World w)
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			Dictionary<string, List<Enemy>> levels = _enemies.GetOrCreateValue(w);
			foreach (string empty in levels.Keys.Where(l => !w.InRoom(l).Any()).ToList()) levels.Remove(empty);
			foreach (string level in w.Sessions.Where(o => o.Character != null && o.Level != null && o.ClockStart != 0).Select(o => o.Level).Distinct().ToList())
				foreach (Enemy e in EnemiesOf(w, level).Where(e => !e.Dead))
					StepEnemy(w, level, e, now);
		}

		/// <summary>One step of an enemy: chase and attack the nearest living player within aggro, else come back, else patrol.</summary>
		private static void StepEnemy(World w, string level, Enemy e, long now)
		{
			float x = e.X(now);
			Session prey = w.InRoom(level).Where(o => ((int?)o.Character["hp"] ?? 0) > 0 && PlayerOf(o).Known && Math.Abs(PlayerOf(o).Y - e.Y) <= 2f)
				.OrderBy(o => Math.Abs(PlayerOf(o).X - x)).FirstOrDefault(o => Math.Abs(PlayerOf(o).X - x) <= e.Aggro);
			if (prey != null)
			{
				float px = PlayerOf(prey).X;
				e.Chasing = true;
				if (Math.Abs(px - x) <= AttackReach)
				{
					if (now < e.NextAttack) return;
					e.NextAttack = now + AttackCooldownMs;
					bool jumps = (bool?)e.Data["jumpAttack"] ?? false;   // an attack state that jumps to the prey (AIStateHamsterAttack)
					Go(w, level, e, now, x, jumps ? px : x, jumps ? "AIStateHamsterAttack" : "AIStateIdle");
					Console.WriteLine("GameServer: enemy " + e.Id + " attacks " + prey.Name);
					if (!prey.Invincible) EnemyHit(w, prey, e);
					return;
				}
				float to = Math.Max(e.HomeX - e.Aggro, Math.Min(e.HomeX + e.Range + e.Aggro, px - Math.Sign(px - x) * AttackReach * 0.5f));
				if (e.State != "AIStateMove" || Math.Abs(to - e.ToX) > 0.5f) { Go(w, level, e, now, x, to, "AIStateMove"); Console.WriteLine("GameServer: enemy " + e.Id + " chases " + prey.Name); }
				return;
			}
			if (e.Chasing)
			{
				e.Chasing = false;
				Go(w, level, e, now, x, e.HomeX, "AIStateMove");   // comes back to its patrol
				Console.WriteLine("GameServer: enemy " + e.Id + " comes back");
				return;
			}
			if (x != e.ToX || now < e.RestUntil) return;   // walking, or resting
			if (e.State == "AIStateMove") { Go(w, level, e, now, x, x, "AIStateIdle"); e.RestUntil = now + RestMs; return; }
			Go(w, level, e, now, x, Math.Abs(x - e.HomeX) < 0.01f ? e.HomeX + e.Range : e.HomeX, "AIStateMove");
		}

		/// <summary>The enemy leaves its state for another (a walk or jump from x to "to"), told to the level's players.</summary>
		private static void Go(World w, string level, Enemy e, long now, float x, float to, string state)
		{
			if (state == "AIStateMove" && Math.Abs(to - x) < 0.01f) state = "AIStateIdle";   // a walk of no length is none (the client's AI_State_Move would take no time over it: NaN)
			string settings = state == "AIStateIdle" ? "0" : string.Format(CultureInfo.InvariantCulture, "{0}~{1}~0~{2}~{1}~0", to, e.Y, x);
			string states = e.State + "~0|" + state + "~" + settings;
			e.State = state;
			e.FromX = x;
			e.ToX = state == "AIStateMove" ? to : state == "AIStateHamsterAttack" ? to : x;
			e.MoveStart = now;
			if (state == "AIStateHamsterAttack") e.FromX = e.ToX;   // the jump lands on the prey
			PushEvent(w.InRoom(level), e.Id, AIStateEvent, states);
		}
	}
}
