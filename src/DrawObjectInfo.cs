/*
 * Draws level objects on the map GUI as an IObjectInfoWalker. SetupFromPrefab decides whether a
 * prefab is drawn faded, based on the map's edited object layer. Walk then draws one object of
 * that prefab only if its selection state matches the current pass. The Set methods choose the
 * selection pass, the draw style and the fading between walks.
 */
using UnityEngine;

public class DrawObjectInfo : IObjectInfoWalker
{
    private bool _drawSelected;
    private DraraRexMapGUI _mapGUI;
    private Texture2D _flatTextureToDraw;
    private DrawStyle StyleToDraw;
    public enum DrawStyle
    {
        NORMAL,
        FLAT_TEXTURE
    }
    private bool _drawFaded;
    private bool _drawUnselected = true;

    /// <summary>
    /// true makes this walker draw only selected objects; false makes it draw only unselected ones.
    /// </summary>
    public DrawObjectInfo(DraraRexMapGUI mapGUI, bool drawSelectedOrUnselected)
    {
        SetDrawSelected(drawSelectedOrUnselected);
        _mapGUI = mapGUI;
    }

    bool IObjectInfoWalker.SetupFromPrefab(PrefabInfo prefab)
    {
        if (prefab == null || prefab.IsLoaded == false)
        {
            return false;
        }
        // Solid and SolidAndTransparent fade non-solid prefabs, and Transparent fades every
        // prefab. CameraTriggers leaves _drawFaded at whatever value it already had.
        if (_mapGUI.ObjectLayerToEdit == DraraRexMapGUI.ObjectLayer.Solid)
        {
            _drawFaded = !DraraRexMapGUI.IsSolidObject(prefab.Name);
        }
        else if (_mapGUI.ObjectLayerToEdit == DraraRexMapGUI.ObjectLayer.Transparent)
        {
            _drawFaded = true;
        }
        else if (_mapGUI.ObjectLayerToEdit == DraraRexMapGUI.ObjectLayer.CameraTriggers)
        {

        }
        else if (_mapGUI.ObjectLayerToEdit == DraraRexMapGUI.ObjectLayer.SolidAndTransparent)
        {
            _drawFaded = !DraraRexMapGUI.IsSolidObject(prefab.Name);
        }
        return true;
    }

    /**
     * Return true if an object was drawn
     */
    bool IObjectInfoWalker.Walk(PrefabInfo prefab, ref ObjectInfo obj)
    {
        bool objWasDrawn = false;
        if (prefab == null || prefab.IsLoaded == false)
        {
            return false;
        }
        // The constructor and SetDrawSelected always set exactly one of the two flags, so each
        // object is drawn on only one of the two passes.
        if (((_drawUnselected && obj.Selected == false) || (_drawSelected && obj.Selected)))
        {
            // Fading works by disabling GUI for the draw calls that follow.
            GUI.enabled = !_drawFaded;
            if (StyleToDraw == DrawStyle.NORMAL)
            {
                // NORMAL draws at the object's grid position, while FLAT_TEXTURE draws a box at
                // obj.Position using the texture given to SetDrawFlatTexture.
                _mapGUI.DrawObject(obj.PositionInGridAsVector3, obj, prefab);
            }
            else if (StyleToDraw == DrawStyle.FLAT_TEXTURE)
            {
                _mapGUI.DrawObjectAsBox(obj.Position, obj, prefab, _flatTextureToDraw);
            }
            objWasDrawn = true;
        }
        return objWasDrawn;
    }

    /// <summary>
    /// Later walks draw boxes with tex. SetDrawNormal switches back but keeps the stored texture.
    /// </summary>
    public void SetDrawFlatTexture(Texture2D tex)
    {
        _flatTextureToDraw = tex;
        StyleToDraw = DrawStyle.FLAT_TEXTURE;
    }
    public void SetDrawNormal()
    {
        StyleToDraw = DrawStyle.NORMAL;
    }

    public void SetDrawSelected(bool isSel)
    {
        if (isSel)
        {
            _drawSelected = true;
            _drawUnselected = false;
        }
        else
        {
            _drawSelected = false;
            _drawUnselected = true;
        }
    }
    public void SetDrawFaded(bool bFaded)
    {
        _drawFaded = bFaded;
    }
}
