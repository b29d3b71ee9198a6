/*
 * Housing object describing a paint: its texture, paint type, colour and preview.
 */
using UnityEngine;
using A2m.Server;

public class HousingPaint : HousingObject
{
	public Texture2D Texture;
	public HousingPaintDefines.PaintType PaintType;
	public Color Color = Color.red;
	public bool ModulateColor = false;
	public Texture2D Preview;

	private void Awake()
	{
		// Calls the base Awake so renderer materials are still cached.
		base.Awake();
	}

	private void Start()
	{
	}

	private void Update()
	{

	}
}
