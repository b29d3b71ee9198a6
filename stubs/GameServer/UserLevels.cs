// Stand-in for the game's server: a user level (level editor) sent to be played (level.playUser with the
// level's serialized data, the level editor's XML): its spawn point and its enemies (with the MaxHealth the editor saved)
// become the level's state, as data.json holds them for the stock levels ("levelSpawns", "levelEnemies").
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Linq;

namespace GameServer
{
	public static partial class Handlers
	{
		private const float EnemyWalkRange = 4;   // how far a user level's enemy walks (Enemies.cs)

		/// <summary>The spawn point (the lowest SpawnPoint Index) and the enemies (ENM_ prefabs or EnemyController) of the level data; false if it is no level data.</summary>
		public static bool BuildUserLevelState(World w, string level, string data)
		{
			XDocument doc;
			try { doc = XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data ?? ""))); }
			catch (Exception e) when (e is FormatException || e is XmlException) { return false; }
			var objects = doc.Descendants("GameObject").SelectMany(g => g.Elements("item").Select(item => new { Prefab = (string)g.Attribute("name") ?? "", Item = item })).ToArray();
			var spawn = objects.Where(o => o.Prefab == "Spawn point" || HasComponent(o.Item, "SpawnPoint")).OrderBy(o => SpawnIndex(o.Item)).FirstOrDefault();
			var enemies = new JsonArray();
			foreach (var o in objects.Where(o => o.Prefab.StartsWith("ENM_", StringComparison.Ordinal) || HasComponent(o.Item, "EnemyController")))
				enemies.Add(new JsonObject { ["id"] = (string)o.Item.Attribute("id"), ["x"] = Coordinate(o.Item, "x"), ["y"] = Coordinate(o.Item, "y"), ["range"] = EnemyWalkRange, ["hp"] = Setting(o.Item, "InterObjStatus", "MaxHealth") });
			Table(w, "levelSpawns")[level] = spawn == null ? null : new JsonObject { ["x"] = Coordinate(spawn.Item, "x"), ["y"] = Coordinate(spawn.Item, "y") };
			Table(w, "levelEnemies")[level] = enemies;
			Console.WriteLine("GameServer: user level " + level + ": spawn " + (spawn == null ? "none" : "(" + Coordinate(spawn.Item, "x") + ", " + Coordinate(spawn.Item, "y") + ")")
				+ ", enemies " + string.Join(", ", enemies.Select(e => (string)e["id"] + " (" + e["x"] + ", " + e["y"] + ", health " + (e["hp"]?.ToString() ?? "default") + ")")));
			return true;
		}

		private static JsonObject Table(World w, string name)
		{
			if (!(w.Data[name] is JsonObject table)) w.Data[name] = table = new JsonObject();
			return table;
		}

		private static bool HasComponent(XElement item, string component)
		{
			return item.Elements("component").Any(c => (string)c.Attribute("name") == component);
		}

		private static int SpawnIndex(XElement item)
		{
			return Setting(item, "SpawnPoint", "Index") ?? int.MaxValue;
		}

		/// <summary>An integer setting that the editor saved for a component of the object, or null.</summary>
		private static int? Setting(XElement item, string component, string name)
		{
			XElement setting = item.Elements("component").Where(c => (string)c.Attribute("name") == component).Elements("item").FirstOrDefault(i => (string)i.Attribute("name") == name);
			int value;
			return setting != null && int.TryParse(setting.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (int?)null;
		}

		private static float Coordinate(XElement item, string axis)
		{
			float value;
			return float.TryParse((string)item.Attribute(axis), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
		}
	}
}
