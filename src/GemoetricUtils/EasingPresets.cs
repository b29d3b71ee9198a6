/*
 * Names four easing presets, from Linear at 0 to FastInFastOut at 3.
 */
namespace GemoetricUtils {
	public enum EasingPresets {
		Linear,
		LinearInFastOut,
		FastInLinearOut,
		FastInFastOut
	};

}
