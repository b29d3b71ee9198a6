using UnityEngine;

// A piece of the desktop launcher's screen: drawn in OnGUI inside its dimensions, at an opacity
// (the inspector's, until a transition) that fades towards a target over a duration
// (TransitionGameObjectComponents); a fully transparent component is not drawn and so takes no clicks.
public abstract class UiComponent : MonoBehaviour
{
	public UiController uiController;
	public Rect dimensions;
	public int depth = 0;

	public float opacity = 1.0f;
	private float _fromOpacity = 1.0f;
	private float _toOpacity = 1.0f;
	private float _transitionStart;
	private float _transitionDuration;

	public float Opacity { get { return opacity; } }

	private void Awake()
	{
		_fromOpacity = _toOpacity = opacity;
	}

	public abstract void DrawUI();

	public void Transition(float duration, float toOpacity)
	{
		Transition(duration, opacity, toOpacity);
	}

	public void Transition(float duration, float fromOpacity, float toOpacity)
	{
		_fromOpacity = fromOpacity;
		_toOpacity = toOpacity;
		_transitionStart = Time.time;
		_transitionDuration = duration;
		UpdateOpacity();
	}

	private void UpdateOpacity()
	{
		float t = _transitionDuration > 0 ? Mathf.Clamp01((Time.time - _transitionStart) / _transitionDuration) : 1.0f;
		opacity = Mathf.Lerp(_fromOpacity, _toOpacity, t);
	}

	// Fades every launcher component of the object (and its children) to the given opacity.
	public static void TransitionGameObjectComponents(GameObject target, float duration, float toOpacity)
	{
		foreach (UiComponent component in target.GetComponentsInChildren<UiComponent>(true))
			component.Transition(duration, toOpacity);
	}

	public static void TransitionGameObjectComponents(GameObject target, float duration, float fromOpacity, float toOpacity)
	{
		foreach (UiComponent component in target.GetComponentsInChildren<UiComponent>(true))
			component.Transition(duration, fromOpacity, toOpacity);
	}

	public virtual void OnGUI()
	{
		UpdateOpacity();
		if (opacity <= 0.0f)
			return;
		Color color = GUI.color;
		int guiDepth = GUI.depth;
		GUI.color = new Color(color.r, color.g, color.b, opacity);
		GUI.depth = depth;
		DrawUI();
		GUI.color = color;
		GUI.depth = guiDepth;
	}
}
