using System.Collections.Generic;
using System.IO;

namespace NGGManager.Debug
{
	// The studio's debug library: filtered developer logs written to one file per filter, and
	// small text files saved and read back for debugging tools.
	public class NGGDebugManager
	{
		private Dictionary<string, int> _filters = new Dictionary<string, int>();

		public void SetFilter(string filter, int setting)
		{
			_filters[filter] = setting;
		}

		// A filter set below 0 is off; an unknown filter is logged.
		public void Log(string filter, string line)
		{
			int setting;
			if (_filters.TryGetValue(filter, out setting) && setting < 0)
			{
				return;
			}
			string folder = Path.Combine(UnityEngine.Application.persistentDataPath, "DebugLogs");
			Directory.CreateDirectory(folder);
			File.AppendAllText(Path.Combine(folder, filter + ".log"), line + "\n");
		}

		// Empty when the file does not exist.
		public string LoadData(string folder, string fileName)
		{
			string path = FilePath(folder, fileName);
			return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
		}

		public void SaveData(string folder, string fileName, string data)
		{
			Directory.CreateDirectory(Folder(folder));
			File.WriteAllText(FilePath(folder, fileName), data);
		}

		public void SaveItem(string folder, string fileName, string item)
		{
			Directory.CreateDirectory(Folder(folder));
			File.AppendAllText(FilePath(folder, fileName), item);
		}

		// Callers write folders with Windows separators.
		private static string Folder(string folder)
		{
			return folder.Replace('\\', Path.DirectorySeparatorChar);
		}

		private static string FilePath(string folder, string fileName)
		{
			return Path.Combine(Folder(folder), fileName);
		}
	}
}
