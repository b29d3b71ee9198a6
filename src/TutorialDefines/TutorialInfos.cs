/*
 * Describes one tutorial as a value struct: numeric id, category, name and navigator visibility.
 * Both strings are null in a default instance.
 */
using UnityEngine;

namespace TutorialDefines {
	public struct TutorialInfos
	{
		public int Id;
		public string CategoryName;
		public string Name;
		public bool AvailableInNavigator;
	}
}
