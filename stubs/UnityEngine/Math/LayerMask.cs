// Stand-in for the game engine (UnityEngine): LayerMask, a bit mask of the 32 layers and the layer name table.
namespace UnityEngine
{
	public partial struct LayerMask
	{
		int m_Mask;

		// the engine's built-in layers; the project's own names come from its settings (SetLayerName)
		static readonly string[] s_Names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
		};

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
			return -1;
		}

		// project settings (the tag manager's user layers 8..31): the host names the project's layers
		public static void SetLayerName(int layer, string layerName)
		{
			if (layer >= 8 && layer < 32) s_Names[layer] = layerName ?? "";
		}
	}
}
