// Stand-in for the game engine (UnityEngine): the namespace UnityEngine.UI. src/ only imports it (using UnityEngine.UI;) and calls none of its members;
// a namespace of a referenced assembly exists only through a type, so its Graphic base class is named here, empty.
namespace UnityEngine.UI
{
	public abstract partial class Graphic : MonoBehaviour { }
}
