// Stand-in for the game's server: the web side on loopback. It serves the files of www/ and
// answers the launcher's login (/api/json/dlc/login) and shard (/api/json/dlc/shard) calls, the
// client's log posts (crash_log, fatalErrorLog, systemSpecs), and the achievement and leaderboard
// reads from the server's state (Achievements.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public class WebSite : IDisposable
	{
		private readonly string _root;
		private readonly HttpListener _listener = new HttpListener();
		private readonly World _world;
		private readonly int _gamePort;

		public WebSite(string root, int port, World world, int gamePort)
		{
			_root = Path.GetFullPath(root);
			_world = world;
			_gamePort = gamePort;
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			_listener.Start();
			Thread t = new Thread(Serve) { IsBackground = true, Name = "GameServer web" };
			t.Start();
		}

		private void Serve()
		{
			try
			{
				while (_listener.IsListening)
				{
					HttpListenerContext c = _listener.GetContext();
					ThreadPool.QueueUserWorkItem(_ => Answer(c));
				}
			}
			catch (HttpListenerException) { }
			catch (ObjectDisposedException) { }
		}

		private void Answer(HttpListenerContext c)
		{
			string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath).Trim();
			int status = 200;
			byte[] body;
			try
			{
				JsonObject json = c.Request.HttpMethod == "POST" ? Api(path.TrimEnd('/'), Form(c.Request), out status) : Read(path.TrimEnd('/'));
				if (json != null) { body = Encoding.UTF8.GetBytes(json.ToJsonString()); c.Response.ContentType = "application/json"; }
				else if (status != 200) body = new byte[0];
				else
				{
					string file = Path.GetFullPath(Path.Combine(_root, path.TrimStart('/')));
					if (file.StartsWith(_root + Path.DirectorySeparatorChar) && File.Exists(file)) body = File.ReadAllBytes(file);
					else { status = 404; body = new byte[0]; }
				}
			}
			catch (Exception e) { Console.WriteLine("GameServer web: " + e); status = 500; body = new byte[0]; }
			c.Response.StatusCode = status;
			c.Response.ContentLength64 = body.Length;
			c.Response.OutputStream.Write(body, 0, body.Length);
			c.Response.Close();
		}

		private static Dictionary<string, string> Form(HttpListenerRequest r)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			string text = new StreamReader(r.InputStream, Encoding.UTF8).ReadToEnd();
			if (!string.IsNullOrEmpty(r.Url.Query)) text = r.Url.Query.Substring(1) + "&" + text;
			foreach (string pair in text.Split('&'))
			{
				int i = pair.IndexOf('=');
				if (i > 0) form[WebUtility.UrlDecode(pair.Substring(0, i))] = WebUtility.UrlDecode(pair.Substring(i + 1));
			}
			return form;
		}

		private static string Get(Dictionary<string, string> form, string key) { string v; return form.TryGetValue(key, out v) ? v : null; }

		/// <summary>The answer of a POST to the site's API, or null for a plain file.</summary>
		private JsonObject Api(string path, Dictionary<string, string> form, out int status)
		{
			status = 200;
			switch (path)
			{
				case "/api/json/dlc/login":
					lock (_world.Lock)
					{
						JsonObject a = _world.CheckWebLogin(Get(form, "username"), Get(form, "password"));
						if (a == null) { status = 401; return null; }
						bool member = _world.Paid(a).Member;
						return new JsonObject
						{
							["status"] = true,
							["user"] = new JsonObject
							{
								["local"] = new JsonObject { ["uuid"] = a["id"].ToString(), ["username"] = (string)a["name"], ["createdTime"] = 0 },
								["sso"] = new JsonObject { ["authToken"] = _world.AuthToken(a), ["gender"] = "", ["dob"] = "" },
								["premium"] = new JsonObject { ["membership"] = member }
							},
							["analytics"] = new JsonObject { ["enabled"] = false, ["firstLoginToday"] = false, ["baseUrl"] = "", ["apiKey"] = "", ["id"] = 0, ["trackingShortId"] = null, ["firstTimeLogin"] = false },
							["additional"] = new JsonObject { ["signupExperience"] = "", ["region"] = "local" }
						};
					}
				case "/api/json/dlc/shard":
					lock (_world.Lock)
					{
						JsonObject a = _world.CheckWebLogin(Get(form, "username"), Get(form, "authToken"));
						if (a == null) { status = 401; return null; }
						return new JsonObject
						{
							["status"] = true,
							["sharder"] = new JsonObject { ["unity.login.sid"] = _world.IssueSid(a), ["unity.login.host"] = "127.0.0.1:" + _gamePort }
						};
					}
				case "/api/json/logging/crash_log":
				case "/api/json/dlc/fatalErrorLog":
				case "/api/json/dlc/systemSpecs":
					Console.WriteLine("GameServer web: " + path + " " + string.Join(", ", form.Keys));
					return new JsonObject { ["status"] = true };
				default:
					return null;
			}
		}

		/// <summary>The answer of a GET that reads the server's state, or null for a plain file.</summary>
		private JsonObject Read(string path)
		{
			string[] p = path.Trim('/').Split('/');
			int id;
			lock (_world.Lock)
			{
				if (path == "/achievements/api/static") return Handlers.AchievementStatic(_world);
				if (p.Length == 5 && path.StartsWith("/achievements/api/character/") && int.TryParse(p[4], out id)) return Handlers.AchievementCharacter(_world, p[3], id);
				if (path == "/leaderboards/api/games") return Handlers.LeaderboardGameList(_world);
				if (p.Length == 5 && path.StartsWith("/leaderboards/api/top/scores/") && int.TryParse(p[4], out id)) return Handlers.TopScores(_world, id);
				if (p.Length == 6 && path.StartsWith("/leaderboards/api/character/") && p[5] == "scores" && int.TryParse(p[4], out id)) return Handlers.CharacterScores(_world, p[3], id);
			}
			return null;
		}

		public void Dispose() { _listener.Close(); }
	}
}
