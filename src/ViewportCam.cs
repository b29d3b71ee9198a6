/*
 * Draws ViewportRenderTexture in the screen's top-left corner on each OnGUI call and lets callers
 * place the camera.
 */
using UnityEngine;

public class ViewportCam : MonoBehaviour
{
    #region Inspector

    public Texture ViewportRenderTexture;
    public float Scale = 0.75f;
    public Vector2 WindowSize = new Vector2(320, 240);

    #endregion

    void Start()
    {
    }

    void LateUpdate()
    {
    }

    public void SetCamPosition(Vector3 position)
    {
        transform.position = position;
    }

    void OnGUI()
    {
        // With Scale 0.75, the default 320×240 window becomes 240×180, and the texture is cropped
        // to fill it.
        Rect rect = new Rect(0, 0, Scale * WindowSize.x, Scale * WindowSize.y);
        GUI.DrawTexture(rect, ViewportRenderTexture, ScaleMode.ScaleAndCrop);
    }
};
