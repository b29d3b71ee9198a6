/*
 * Names paintable surfaces Ceiling, Floor and Wall, valued 1 to 3, with None as 0.
 */
using UnityEngine;

namespace HousingPaintDefines {
	public enum PaintType {
		None,
 		Ceiling,
 		Floor,
 		Wall
	};
}
