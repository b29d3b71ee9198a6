// Stand-in for the game engine (UnityEngine): GUIElement, GUIText, GUITexture and GUILayer, components that hold their values (nothing is drawn)
namespace UnityEngine
{
	public partial class GUIElement : Behaviour { }

	public sealed partial class GUIText : GUIElement
	{
		public string text = "";
		public Vector2 pixelOffset;
		public TextAnchor anchor;
		public Font font;

		// the text's screen rect (y up): the anchor point is the transform's viewport position plus pixelOffset
		public Rect GetScreenRect(Camera camera)
		{
			GUIStyle style = new GUIStyle();
			Vector2 size = style.CalcSize(new GUIContent(text));
			Vector3 p = transform.position;
			float x = p.x * Screen.width + pixelOffset.x, y = p.y * Screen.height + pixelOffset.y;
			int col = (int)anchor % 3, row = (int)anchor / 3;
			return new Rect(x - size.x * col * 0.5f, y - size.y * (2 - row) * 0.5f, size.x, size.y);
		}
	}

	public sealed partial class GUITexture : GUIElement
	{
		public Rect pixelInset;
	}

	public sealed partial class GUILayer : Behaviour { }

	public sealed partial class GameObject
	{
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
	}
}
