// Stand-in for the game's server: combat. A weapon used from the hotbar (an item of the catalog with
// "damage", "range" and maybe "effect": an ItemEffectType with its "effectValue" and "effectTime")
// hits the nearest living enemy of the level within its range of the position the client sends (else
// the nearest unbroken breakable, data "levelItems" kind "breakable" with its hp); the
// enemy's new health goes to the level as an AiHealth sync event, its death as AIDie, and its loot
// (data "levelEnemies": loot item, xp) to the player who killed it. An enemy that carries an effect
// puts it on the players it hits (Enemies.cs).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int StatusEffectEvent = 20, AiHealthEvent = 25, AIDieEvent = 31;   // SyncEvent.EventType

		/// <summary>hotbar.use of a weapon: {slot, target (user id, for the items used on a player), x, y, z: where the avatar used it}.</summary>
		private static void Attack(World w, Session s, JsonObject weapon, JsonObject p)
		{
			if (s.Level == null) return;
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			float x = (float?)p["x"] ?? 0f, y = (float?)p["y"] ?? 0f, range = F(weapon, "range", 2f);
			Enemy e = EnemiesOf(w, s.Level).Where(o => !o.Dead && Math.Abs(o.X(now) - x) <= range && Math.Abs(o.Y - y) <= 2f).OrderBy(o => Math.Abs(o.X(now) - x)).FirstOrDefault();
			if (e == null) { HitBreakable(w, s, weapon, x, y, range); return; }
			int damage = (int?)weapon["damage"] ?? 0;
			e.Hp = Math.Max(0, e.Hp - damage);
			Console.WriteLine("GameServer: " + s.Name + " hits enemy " + e.Id + " with " + weapon["name"] + " for " + damage + ", health " + e.Hp + "/" + e.MaxHp);
			PushEvent(w.InRoom(s.Level), e.Id, AiHealthEvent, e.Hp, damage, 0, 0, s.Name, false, true);
			if (weapon["effect"] != null && e.Hp > 0) PushEvent(w.InRoom(s.Level), e.Id, StatusEffectEvent, 0, (int)weapon["effect"], (int?)weapon["effectValue"] ?? 0, (int?)weapon["effectTime"] ?? 3, 0, true, (string)weapon["name"], false);
			if (e.Hp > 0) return;
			e.Dead = true;
			int loot = (int?)e.Data["loot"] ?? 0;
			PushEvent(w.InRoom(s.Level), e.Id, AIDieEvent, "", 0, loot != 0 ? 1 : 0, s.Name, false);
			Console.WriteLine("GameServer: enemy " + e.Id + " killed by " + s.Name + (loot != 0 ? ", loot " + loot : ""));
			if (loot != 0 && w.FindItem(loot) != null) SendInventory(s, new[] { ChangeItem(s.Character, loot, 1) });
			if ((int?)e.Data["xp"] is int xp && xp > 0) AddXp(w, s, xp);
			QuestProgress(w, s, "defeat", e.Id);   // a quest's defeat objective (Quests.cs)
			AchievementAction(w, s, "enemyDefeated");   // the achievements that count defeated enemies (Achievements.cs)
		}

		/// <summary>With no enemy in range, the weapon hits the nearest unbroken breakable of the level within it.</summary>
		private static void HitBreakable(World w, Session s, JsonObject weapon, float x, float y, float range)
		{
			LevelObjectsState st = LevelStateOf(w, s.Level);
			JsonObject o = LevelItems(w, s.Level).Where(i => (string)i["kind"] == "breakable" && BreakableHealth(st, i) > 0 && Math.Abs(F(i, "x") - x) <= range && Math.Abs(F(i, "y") - y) <= 2f)
				.OrderBy(i => Math.Abs(F(i, "x") - x)).FirstOrDefault();
			if (o == null) { Console.WriteLine("GameServer: " + s.Name + " uses " + weapon["name"] + " at " + x + "," + y + ": nothing within " + range); return; }
			int damage = (int?)weapon["damage"] ?? 0, hp = Math.Max(0, BreakableHealth(st, o) - damage);
			st.Health[(string)o["id"]] = hp;
			Console.WriteLine("GameServer: " + s.Name + " hits " + o["id"] + " with " + weapon["name"] + " for " + damage + ", health " + hp);
			PushEvent(w.InRoom(s.Level), (string)o["id"], AiHealthEvent, hp, damage, 0, 0, s.Name, false, true);
		}

		/// <summary>An enemy's hit on a player: the damage, then the enemy's effect if it carries one.</summary>
		private static void EnemyHit(World w, Session prey, Enemy e)
		{
			Hurt(w, prey, e.Damage, "Enemy");
			if (e.Data["effect"] != null && ((int?)prey.Character["hp"] ?? 0) > 0)
				PushEvent(Room(w, prey), prey.Name, StatusEffectEvent, 0, (int)e.Data["effect"], (int?)e.Data["effectValue"] ?? 0, (int?)e.Data["effectTime"] ?? 3, 0, true, e.Id, false);
		}
	}
}
