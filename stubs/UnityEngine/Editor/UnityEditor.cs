// Stand-in for the game engine (UnityEngine): the editor namespace UnityEditor. src/ only imports it (using UnityEditor;) and calls none of its members;
// a namespace of a referenced assembly exists only through a type, so the editor's EditorApplication is named here, empty.
namespace UnityEditor
{
	public static partial class EditorApplication { }
}
