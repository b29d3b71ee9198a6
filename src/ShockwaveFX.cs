/*
 * After LaunchFX, draws a half-second flash in OnPostRender with Unity's immediate-mode GL: a
 * yellow square frame whose ring fades from its outer edge inward, solid quads filling out to 100
 * units beyond it, and twelve slowly turning white rays. Update advances the shared rotation and
 * _alphaTarget fade and ends the effect, and OnPostRender draws from that state, so drawing
 * happens only on a component attached to a camera. The shape sits distanceZ units from this
 * object toward the player's visual.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShockwaveFX : MonoBehaviour
{
	private bool _initialized;

	/// <summary>
	/// Rotation added to every ray angle, in degrees; grows by 0.1 each frame while active.
	/// </summary>
	private float _thetaOffset;

	private float _activationTime;

	private bool _activated;

	/// <summary>
	/// Length of one activation in Clock.time units; the fade-out starts halfway through.
	/// </summary>
	private float _activationDuration = 0.5f;

	private float _alphaTarget;

	public float insideRadius = 0.5f;

	public float outsideRadius = 2f;

	public float distanceZ = 3f;

	private List<RayFX> whiteRay = new List<RayFX>();

	private static Material _lineMaterial;

	/// <summary>
	/// The material is built once and kept in the static field for all instances; SetPass runs on
	/// every call because the GL calls that follow draw with whichever pass was set last.
	/// </summary>
	private static void CreateLineMaterial()
	{
		if (!_lineMaterial)
		{
			_lineMaterial = new Material("Shader \"Lines/Colored Blended\" {SubShader { Pass {  Blend SrcAlpha OneMinusSrcAlpha  ZWrite Off Cull Off Fog { Mode Off }  BindChannels { Bind \"vertex\", vertex Bind \"color\", color }} } }");
			_lineMaterial.hideFlags = HideFlags.DontSave;
			_lineMaterial.shader.hideFlags = HideFlags.DontSave;
		}
		_lineMaterial.SetPass(0);
	}

	private void Start()
	{
		for (int i = 0; i < 12; i++)
		{
			RayFX rayFX = new RayFX();
			rayFX.innerRadius = 0f;
			rayFX.outerRadius = 2f;
			// Rays sit every 30 degrees (i = 0 gives 30, i = 11 gives 360); theta2 and theta3 lie
			// one degree either side, giving each ray a 2-degree wide outer end.
			rayFX.theta1 = 0f + (i + 1) * 30f;
			rayFX.theta2 = -1f + (i + 1) * 30f;
			rayFX.theta3 = 1f + (i + 1) * 30f;
			whiteRay.Add(rayFX);
		}
		// innerRadius is where each ray's tip sits, set per ray so the tips are staggered.
		whiteRay[0].innerRadius = 1f;
		whiteRay[1].innerRadius = 1.4f;
		whiteRay[2].innerRadius = 0.8f;
		whiteRay[3].innerRadius = 1.6f;
		whiteRay[4].innerRadius = 0.8f;
		whiteRay[5].innerRadius = 1.3f;
		whiteRay[6].innerRadius = 0.9f;
		whiteRay[7].innerRadius = 1f;
		whiteRay[8].innerRadius = 0.8f;
		whiteRay[9].innerRadius = 1.3f;
		whiteRay[10].innerRadius = 0.8f;
		whiteRay[11].innerRadius = 1.5f;
		_initialized = true;
	}

	private void Update()
	{
		if (_activated)
		{
			_thetaOffset += 0.1f;
			if (Clock.time < _activationTime + _activationDuration * 0.25f)
			{
				_alphaTarget = Mathf.Lerp(0f, 1f, (Clock.time - _activationTime + _activationDuration * 0.25f) / (_activationDuration * 0.25f));
			}
			else if (Clock.time > _activationTime + (_activationDuration - _activationDuration * 0.5f))
			{
				// Fade-out: with a 0.5 duration it begins after 0.25 elapsed; at 0.375 elapsed t =
				// 0.125 / 0.25 = 0.5, so alpha is 0.5, reaching 0 at 0.5.
				_alphaTarget = Mathf.Lerp(1f, 0f, (Clock.time - (_activationTime + (_activationDuration - _activationDuration * 0.5f))) / (_activationDuration * 0.5f));
			}
			// Ending here stops both the updates and the drawing; LaunchFX can then start a new
			// run.
			if (Clock.time > _activationTime + _activationDuration)
			{
				_activated = false;
			}
		}
	}

	private void OnPostRender()
	{
		if (!_activated)
		{
			return;
		}
		CreateLineMaterial();
		if (GameFlow.Player == null || GameFlow.PlayerController == null)
		{
			return;
		}
		Vector3 toPlayer = GameFlow.PlayerController.GetVisual().transform.position - base.transform.position;
		// The effect centre is distanceZ units from this object along the direction to the player
		// visual.
		Vector3 center = toPlayer.normalized * distanceZ + base.transform.position;
		// Four trapezoids form the frame between insideRadius and outsideRadius, full alpha at the
		// outer corners and alpha 0 at the inner ones, all in the plane z = center.z.
		GL.Begin(GL.QUADS);
		Color color = new Color(1f, 1f, 0f, _alphaTarget);
		Color clearColor = new Color(1f, 1f, 0f, 0f);
		GL.Color(color);
		GL.Vertex3(center.x - outsideRadius, center.y - outsideRadius, center.z);
		GL.Vertex3(center.x + outsideRadius, center.y - outsideRadius, center.z);
		GL.Color(clearColor);
		GL.Vertex3(center.x + insideRadius, center.y - insideRadius, center.z);
		GL.Vertex3(center.x - insideRadius, center.y - insideRadius, center.z);
		GL.Color(color);
		GL.Vertex3(center.x - outsideRadius, center.y + outsideRadius, center.z);
		GL.Vertex3(center.x - outsideRadius, center.y - outsideRadius, center.z);
		GL.Color(clearColor);
		GL.Vertex3(center.x - insideRadius, center.y - insideRadius, center.z);
		GL.Vertex3(center.x - insideRadius, center.y + insideRadius, center.z);
		GL.Color(color);
		GL.Vertex3(center.x - outsideRadius, center.y + outsideRadius, center.z);
		GL.Color(clearColor);
		GL.Vertex3(center.x - insideRadius, center.y + insideRadius, center.z);
		GL.Vertex3(center.x + insideRadius, center.y + insideRadius, center.z);
		GL.Color(color);
		GL.Vertex3(center.x + outsideRadius, center.y + outsideRadius, center.z);
		GL.Color(clearColor);
		GL.Vertex3(center.x + insideRadius, center.y + insideRadius, center.z);
		GL.Vertex3(center.x + insideRadius, center.y - insideRadius, center.z);
		GL.Color(color);
		GL.Vertex3(center.x + outsideRadius, center.y - outsideRadius, center.z);
		GL.Vertex3(center.x + outsideRadius, center.y + outsideRadius, center.z);
		// These four quads cover from the frame's outer edge to 100 units out above, below, left
		// and right, so everything outside the frame is tinted.
		GL.Color(color);
		GL.Vertex3(center.x - 100f, center.y + outsideRadius, center.z);
		GL.Vertex3(center.x + 100f, center.y + outsideRadius, center.z);
		GL.Vertex3(center.x + 100f, center.y + 100f, center.z);
		GL.Vertex3(center.x - 100f, center.y + 100f, center.z);
		GL.Color(color);
		GL.Vertex3(center.x - 100f, center.y - outsideRadius, center.z);
		GL.Vertex3(center.x + 100f, center.y - outsideRadius, center.z);
		GL.Vertex3(center.x + 100f, center.y - 100f, center.z);
		GL.Vertex3(center.x - 100f, center.y - 100f, center.z);
		GL.Color(color);
		GL.Vertex3(center.x - outsideRadius, center.y - outsideRadius, center.z);
		GL.Vertex3(center.x - outsideRadius, center.y + outsideRadius, center.z);
		GL.Vertex3(center.x - 100f, center.y + outsideRadius, center.z);
		GL.Vertex3(center.x - 100f, center.y - outsideRadius, center.z);
		GL.Color(color);
		GL.Vertex3(center.x + outsideRadius, center.y - outsideRadius, center.z);
		GL.Vertex3(center.x + outsideRadius, center.y + outsideRadius, center.z);
		GL.Vertex3(center.x + 100f, center.y + outsideRadius, center.z);
		GL.Vertex3(center.x + 100f, center.y - outsideRadius, center.z);
		GL.End();
		// The frame is still drawn before Start has built the rays.
		if (!_initialized)
		{
			return;
		}
		Color rayColor = new Color(1f, 1f, 1f, _alphaTarget);
		// Each ray's tip gets a fifth of the alpha, so the triangle brightens toward its outer
		// end.
		Color rayBaseColor = new Color(1f, 1f, 1f, _alphaTarget * 0.2f);
		foreach (RayFX ray in whiteRay)
		{
			Vector3[] points = new Vector3[5];
			// Angles are kept in degrees and converted to radians here; each point is an offset
			// from the centre in the same constant-z plane.
			points[0].x = ray.innerRadius * Mathf.Cos((ray.theta1 + _thetaOffset) * ((float)Math.PI / 180f));
			points[0].y = ray.innerRadius * Mathf.Sin((ray.theta1 + _thetaOffset) * ((float)Math.PI / 180f));
			points[0].z = 0f;
			points[1].x = ray.outerRadius * Mathf.Cos((ray.theta2 + _thetaOffset) * ((float)Math.PI / 180f));
			points[1].y = ray.outerRadius * Mathf.Sin((ray.theta2 + _thetaOffset) * ((float)Math.PI / 180f));
			points[1].z = 0f;
			points[2].x = ray.outerRadius * Mathf.Cos((ray.theta3 + _thetaOffset) * ((float)Math.PI / 180f));
			points[2].y = ray.outerRadius * Mathf.Sin((ray.theta3 + _thetaOffset) * ((float)Math.PI / 180f));
			points[2].z = 0f;
			points[3].x = 100f * Mathf.Cos((ray.theta2 + _thetaOffset) * ((float)Math.PI / 180f));
			points[3].y = 100f * Mathf.Sin((ray.theta2 + _thetaOffset) * ((float)Math.PI / 180f));
			points[3].z = 0f;
			points[4].x = 100f * Mathf.Cos((ray.theta3 + _thetaOffset) * ((float)Math.PI / 180f));
			points[4].y = 100f * Mathf.Sin((ray.theta3 + _thetaOffset) * ((float)Math.PI / 180f));
			points[4].z = 0f;
			GL.Begin(GL.TRIANGLES);
			GL.Color(rayBaseColor);
			GL.Vertex3(center.x + points[0].x, center.y + points[0].y, center.z + points[0].z);
			GL.Color(rayColor);
			GL.Vertex3(center.x + points[1].x, center.y + points[1].y, center.z + points[1].z);
			GL.Vertex3(center.x + points[2].x, center.y + points[2].y, center.z + points[2].z);
			GL.End();
			// Extends the ray's outer edge straight out to radius 100 along the same two angles.
			GL.Begin(GL.QUADS);
			GL.Color(rayColor);
			GL.Vertex3(center.x + points[1].x, center.y + points[1].y, center.z + points[1].z);
			GL.Vertex3(center.x + points[2].x, center.y + points[2].y, center.z + points[2].z);
			GL.Vertex3(center.x + points[4].x, center.y + points[4].y, center.z + points[4].z);
			GL.Vertex3(center.x + points[3].x, center.y + points[3].y, center.z + points[3].z);
			GL.End();
		}
	}

	public bool isActivated()
	{
		return _activated;
	}

	public void LaunchFX()
	{
		// A launch while active is ignored, so a running flash is not restarted.
		if (!_activated)
		{
			_activated = true;
			_thetaOffset = 0f;
			_alphaTarget = 0f;
			_activationTime = Clock.time;
		}
	}
}
