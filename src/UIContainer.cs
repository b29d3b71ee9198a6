using System.Collections.Generic;
using UnityEngine;

// Holds the widgets of its child objects and draws them inside its own rectangle (a GUI group),
// so a child's RenderWindow is relative to its container. A container without a container parent
// is a master: it registers with GameFlow and is drawn by GameFlowManager through DrawContainer.
[AddComponentMenu("UI/Components/Containers/Container")]
public class UIContainer : UIBaseComponent
{
	public GUISkin Skin;

	protected List<UIBaseComponent> _uiChilds = new List<UIBaseComponent>();

	public List<UIBaseComponent> UIChilds { get { return _uiChilds; } }

	// Set by whoever opens the container: the data its menu script reads.
	public object Data;

	// The container plays its transition in (UITransitionHandler) when it starts, unless this is off.
	public bool TransitionAtStart = true;

	private bool _hardScale;
	private float _scaleFactor;
	private Vector2 _scalePivot;

	public List<UIBaseComponent> GetChilds()
	{
		return _uiChilds;
	}

	public int GetChildCount()
	{
		return _uiChilds.Count;
	}

	// From now on the container and its widgets are drawn scaled by scaleFactor around pivot.
	public void HardScaleAroundPivot(Vector2 pivot, float scaleFactor)
	{
		_scaleFactor = scaleFactor;
		_scalePivot = pivot;
		_hardScale = true;
	}

	public bool IsMaster
	{
		get { return transform.parent == null || transform.parent.GetComponentInParent<UIContainer>() == null; }
	}

	public override void Start()
	{
		base.Start();
		UpdateChilds();
		if (IsMaster)
			GameFlow.AddUIWindow(this);
		UITransitionHandler transition = GetComponent<UITransitionHandler>();
		if (TransitionAtStart && transition != null)
			transition.SetTransition(true);
	}

	// Gathers the widgets of the direct children, and lets child containers gather theirs.
	public virtual void UpdateChilds()
	{
		UpdateDirectChildren();
		foreach (UIBaseComponent child in _uiChilds)
		{
			UIContainer container = child as UIContainer;
			if (container != null)
				container.UpdateChilds();
		}
	}

	public void UpdateDirectChildren()
	{
		_uiChilds.Clear();
		foreach (Transform t in transform)
		{
			foreach (UIBaseComponent child in t.GetComponents<UIBaseComponent>())
			{
				_uiChilds.Add(child);
				if (Skin != null)
					child.UpdateStyle(Skin);
				child.UpdateUIParents();
				child.CheckComponentUIEnabled();
				child.CheckComponentEnabled();
			}
		}
		SortChilds();
	}

	public void SortChilds()
	{
		_uiChilds.RemoveAll(c => c == null);
		_uiChilds.Sort(new UIDefines.UIBaseComponentSorter());
	}

	public void RemoveChild(UIBaseComponent child)
	{
		_uiChilds.Remove(child);
	}

	public override void UpdateStyle(GUISkin skin)
	{
		if (!CustomStyle && skin != null)
			Style = skin.box;
		foreach (UIBaseComponent child in _uiChilds)
			if (child != null)
				child.UpdateStyle(skin);
	}

	public override void CheckComponentEnabled()
	{
		base.CheckComponentEnabled();
		foreach (UIBaseComponent child in _uiChilds)
			if (child != null)
				child.CheckComponentEnabled();
	}

	public override void CheckComponentUIEnabled()
	{
		base.CheckComponentUIEnabled();
		foreach (UIBaseComponent child in _uiChilds)
			if (child != null)
				child.CheckComponentUIEnabled();
	}

	public override void SetAlpha(float alpha)
	{
		base.SetAlpha(alpha);
		foreach (UIBaseComponent child in _uiChilds)
			if (child != null)
				child.SetAlpha(alpha);
	}

	// Called by GameFlowManager.OnGUI for each master: draws in the 800 by 600 virtual screen.
	public void DrawContainer()
	{
		if (!gameObject.activeInHierarchy)
			return;
		Matrix4x4 matrix = GUI.matrix;
		SetGUIMatrix();
		GUI.depth = Depth;
		Draw();
		GUI.matrix = matrix;
		GUI.color = Color.white;
		GUI.enabled = true;
	}

	public override bool Draw()
	{
		if (!base.Draw())
			return false;

		Matrix4x4 matrix = GUI.matrix;
		if (_hardScale)
			GUIUtility.ScaleAroundPivot(new Vector2(_scaleFactor, _scaleFactor), _scalePivot);
		if (Style.normal.background != null)
			GUI.Box(RenderWindow.WindowParams, GUIContent.none, Style);
		if (Event.current.type == EventType.Repaint)
			UpdateMouseOverState();

		GUI.BeginGroup(RenderWindow.WindowParams);
		DrawChilds();
		GUI.EndGroup();
		GUI.matrix = matrix;
		return true;
	}

	protected virtual void DrawChilds()
	{
		for (int i = 0; i < _uiChilds.Count; i++)
		{
			UIBaseComponent child = _uiChilds[i];
			if (child != null && child.gameObject.activeInHierarchy)
				child.Draw();
		}
	}
}
