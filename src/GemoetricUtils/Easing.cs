namespace GemoetricUtils {
	public static class Easing {
		/// <summary>
		/// offset + scale * curve(t) for t in 0..1, the curve starting at 0 and ending at 1 with the
		/// speeds the preset names (at the start, then at the end).
		/// </summary>
		public static float Ease(EasingPresets preset, float t, float scale, float offset) {
			t = UnityEngine.Mathf.Clamp01(t);
			float curve;
			switch (preset) {
			case EasingPresets.LinearInFastOut:
				curve = t * t;
				break;
			case EasingPresets.FastInLinearOut:
				curve = 1f - (1f - t) * (1f - t);
				break;
			case EasingPresets.FastInFastOut:
				curve = 4f * (t - 0.5f) * (t - 0.5f) * (t - 0.5f) + 0.5f;
				break;
			default:
				curve = t;
				break;
			}
			return offset + scale * curve;
		}
	}
}
