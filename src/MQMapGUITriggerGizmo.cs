/*
 * Links a triggering map object to the object it triggers and keeps the textures used to draw that
 * link on the map. Position follows the triggered object if there is one, otherwise the trigger,
 * and IsOverPosition tests a 2x2 block of cells from that point. Textures are kept in the order
 * they were added. Texture returns the one picked with SetUsedTextureIndex, while
 * LockedOrUnlockedTexture picks by whether a triggered object is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class MQMapGUITriggerGizmo
{
    /// <summary>
    /// Order matters: with exactly two entries, LockedOrUnlockedTexture treats index 0 as the
    /// unassigned image and index 1 as the assigned one.
    /// </summary>
    private List<Texture2D> _textures;
    /// <summary>
    /// A value of -1 means no texture is picked, so Texture returns null until SetUsedTextureIndex
    /// receives a valid index.
    /// </summary>
    private int _itexture = -1;
    private bool _active = false;
    private bool _selected = false;
    
    public SelectedObject associatedTriggerObject = null;
    public SelectedObject associatedTriggeredObject = null;
    
    
	public MQMapGUITriggerGizmo()
    {
        _textures = new List<Texture2D>();
        _itexture = -1;
        associatedTriggerObject = null;
        associatedTriggeredObject = null;
    }

    public bool Assigned
    {
        get
        {
            // Only the triggered side counts, so a gizmo that has just a trigger object is still
            // unassigned.
            if (associatedTriggeredObject != null)
            {
                return true;
            }
            return false;
        }
    }

    public Vector3 Position
    {
        get
        {
            // Normaly we will draw the triggered object, but if there is no triggered object we draw the triggering one.
            if (associatedTriggeredObject != null)
            {
                return associatedTriggeredObject.Obj.Position;
            }
            
            if (associatedTriggerObject != null)
            {
                return associatedTriggerObject.Obj.Position;
            }
            // The fallback when neither object is set. IsOverPosition then matches cells (-1,-1),
            // (0,-1), (-1,0) and (0,0).
            return new Vector3(-1f, -1f, -1f);
        }
    }
    
    public ScenePosition Size
    {
        get
        {
            return new ScenePosition(2,2);
        }
    }
    
	public bool IsOverPosition(ScenePosition pos)
    {
        for (int y = 0; y < Size.Y; y++)
        {
            for (int x = 0; x < Size.X; x++)
            {
                // The cast truncates toward zero. For example, a position of (3.7, 5.2) covers
                // cells (3,5), (4,5), (3,6) and (4,6).
                ScenePosition gizmopos = new ScenePosition((int)Position.x + x, (int)Position.y + y);
                if (gizmopos.X == pos.X && 
                    gizmopos.Y == pos.Y)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    public bool Active
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
            
        }
    }

    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            _selected = value;
        }
    }
    public void SetTriggerObject(SelectedObject sobj)
    {
        associatedTriggerObject = sobj;
    }
    public void SetTriggeredObject(SelectedObject sobj)
    {
        associatedTriggeredObject = sobj;
    }
    
    
    public void AddTexture(Texture2D tex)
    {
        _textures.Add(tex);
    }

    public void SetUsedTextureIndex(int i)
    {
        // An index outside the list is ignored, and the earlier choice stays.
        if (i >= 0 && i < _textures.Count)
        {
            _itexture = i;
        }
    }

    public Texture2D Texture
    {
        get
        {
            if (_textures.Count > 0 && _itexture < _textures.Count && _itexture >= 0)
            {
                return _textures[_itexture];
            }
            else
            { 
                return null;
            }
        }
    }
    
    public Texture2D LockedOrUnlockedTexture
    {
        get
        {
            if (_textures.Count == 0)
            {
                return null;
            }
            
            if (_textures.Count == 1)
            {
                return _textures[0];
            }
            
            // Three or more textures fall through and return null.
            if (_textures.Count == 2)
            {
                if (associatedTriggeredObject == null)
                {
                    return _textures[0];
                }
                else
                {
                    return _textures[1];
                }
            }
            return null;
        }
    }

    public override string ToString()
    {
        string atrigger = "(null)";
        if (associatedTriggerObject != null) 
        {
            // This reads Obj.ObjectId, so Obj must not be null once an object is set.
            atrigger = "(" + associatedTriggerObject.Name + "id=" + associatedTriggerObject.Obj.ObjectId.ToString() + ")";
        }

        string atriggered = "null";
        if (associatedTriggeredObject != null)
        {
            atriggered = associatedTriggeredObject.Name + "id=" + associatedTriggeredObject.Obj.ObjectId.ToString() + ")";
        }
        return "MQMapGUITriggerGizmo " + atrigger + "at (" + Position.x + ", " + Position.y + ") Size=("+ Size.X + ", " + Size.Y +") Triggering " + atriggered;
    }
}
