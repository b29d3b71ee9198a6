// Stand-in for the third-party multiplayer client API: its data classes (Hashtable, User, Room).
namespace SmartFoxClientAPI.Data
{
	/// <summary>Case-sensitive string->object map; JSON objects from the server arrive as this.</summary>
	public class Hashtable : System.Collections.Hashtable
	{
		public Hashtable() { }
	}

	public class User
	{
		private readonly int _id;
		private readonly string _name;
		public User(int id, string name) { _id = id; _name = name; }
		public int GetId() { return _id; }
		public string GetName() { return _name; }
	}

	public class Room
	{
		private readonly string _name;
		public Room(string name) { _name = name; }
		public string GetName() { return _name; }
	}
}
