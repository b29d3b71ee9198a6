/*
 * Five parallel per-layer arrays: entry i of each offset and amplification array belongs to
 * LayerNames[i], so resizing one array without the others breaks that pairing.
 */
using UnityEngine;

[AddComponentMenu("PrefabInfos/ParalaxInfo")]
public class PrefabParalaxInfo : MonoBehaviour
{
	public string[] LayerNames = new string[] {"Layer1","Layer2","Layer3","Clouds","LayerBG"};
	public float[] FromFarClipOffset = new float[] { 89f, 88f, 87f, 84f, 80f };
	public float[] OffsetY = new float[] { 15f, 15f, 10f, 10f, 10f };
	public float[] OffsetX = new float[] { -18f, -12f, 1.5f, 8f, 10f };
	public Vector2[] Amplification = new Vector2[] { new Vector2(2f,2f), new Vector2(1f,1f), new Vector2(1.5f, 1.5f), new Vector2(2f, 2f), new Vector2(0f,0f) };
}
