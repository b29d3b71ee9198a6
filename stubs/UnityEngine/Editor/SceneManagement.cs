// Stand-in for the game engine (UnityEngine): the namespace UnityEngine.SceneManagement. src/ only imports it (using UnityEngine.SceneManagement;) and calls none of its members;
// a namespace of a referenced assembly exists only through a type, so SceneManager is named here, empty.
namespace UnityEngine.SceneManagement
{
	public static partial class SceneManager { }
}
