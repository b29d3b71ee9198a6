/*
 * Draws each active chat bubble's pointer triangle over the finished frame with immediate-mode GL,
 * from the avatar's head to the bubble's bottom edge. Points are computed in the 800x600 layout
 * space with y flipped for GL's bottom-up pixel matrix, then scaled to the real screen size. Each
 * triangle takes its bubble's current alpha.
 */
using UnityEngine;

public class BubbleTriangle : MonoBehaviour {

	Material		_mat;
	
	/// <summary>
	/// Builds the vertex-colored, alpha-blended material once and hides it from the hierarchy and
	/// from saving. SetPass runs on every call because GL drawing uses whichever pass is active.
	/// </summary>
	private void CreateLineMaterial() {
		if(_mat == null) {
			_mat = new Material(
				"Shader \"Lines/Colored Blended\" {" +
				"SubShader { Pass { " +
				"    Blend SrcAlpha OneMinusSrcAlpha " +
				"    ZWrite Off Cull Off Fog { Mode Off } " +
				"    BindChannels {" +
				"      Bind \"vertex\", vertex Bind \"color\", color }" +
				"} } }"
				);
			_mat.hideFlags = HideFlags.HideAndDontSave;
			_mat.shader.hideFlags = HideFlags.HideAndDontSave;
		}
		_mat.SetPass(0);
	}
	
	/// <summary>
	/// Runs after the camera renders, so the triangles land on top of the scene.
	/// </summary>
	void OnPostRender(){
		if(GameFlow.ChatManager != null){
			CreateLineMaterial();
			GL.LoadPixelMatrix();
			
			foreach( Bubble bubble in GameFlow.ChatManager.BubbleManager.ActiveBubbleList ){
				GL.Begin(GL.TRIANGLES);
				GL.Color(new Color(bubble.TriangleColor.r,bubble.TriangleColor.g,bubble.TriangleColor.b, bubble.MainContainer.GetColor().a));
				
				if(bubble.MonkeyCustomAvatarController != null)
				{
					Vector3 screenPosition = UIUtilities.CalculateScreenPosition(bubble.MonkeyCustomAvatarController.transform.position, bubble.TriangleOffset + bubble.AnimOffsetValue);
					//vertex p1 : center of the head
					float x1 = screenPosition.x;
					// Flips y because the layout has 0 at the top and GL pixel space has 0 at the
					// bottom; the 3 lowers the tip slightly.
					float y1 = 600 - screenPosition.y - 3;
					//vertex p2 : left of bubble rect
					float triangleStartPosition = bubble.TriangleStartingPosition;
					float triangleEndPosition = bubble.TriangleStartingPosition + bubble.TriangleWidthRatio;
					float x2 = bubble.MainContainer.GetPosition().x + triangleStartPosition * bubble.MainContainer.GetScale().x;
					//vertex p3 : right of bubble rect
					float x3 = bubble.MainContainer.GetPosition().x + triangleEndPosition * bubble.MainContainer.GetScale().x;
					// The base sits 3 units above the bubble's bottom edge, and both base vertices
					// share this y.
					float y2 = 600 - (bubble.MainContainer.GetPosition().y + bubble.MainContainer.GetScale().y - 3);
					
					float widthStartRatio = (float)Screen.width/800;
					float heightStartRatio = (float)Screen.height/600;
	
					float deltaStartPosition = Mathf.Abs(x2 - x1);
					float deltaEndPosition = Mathf.Abs(x3 - x1);
					// When the head is nearer the far end of the base and both ends are more than
					// 10 units away, the base is mirrored across the bubble. Example: a start of
					// 0.1 with a width of 0.2 becomes 0.7 to 0.9.
					if(deltaStartPosition > deltaEndPosition && deltaStartPosition > 10 && deltaEndPosition > 10)
					{
						float tempStartPosition = triangleStartPosition;
						triangleStartPosition = 1 - triangleEndPosition;
						triangleEndPosition = 1 - tempStartPosition;
						x2 = bubble.MainContainer.GetPosition().x + triangleStartPosition * bubble.MainContainer.GetScale().x;
						x3 = bubble.MainContainer.GetPosition().x + triangleEndPosition * bubble.MainContainer.GetScale().x;
					}
	
					// Multiplying by the screen-to-layout ratios turns layout units into pixels.
					GL.Vertex3(x1 * widthStartRatio, y1 * heightStartRatio, 0);
					GL.Vertex3(x2 * widthStartRatio, y2 * heightStartRatio, 0);
					GL.Vertex3(x3 * widthStartRatio, y2 * heightStartRatio, 0);
				}
				GL.End();
			}
		}
	}
}
