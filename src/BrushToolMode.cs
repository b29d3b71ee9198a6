using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One brush step: the first tile where the button went down, then the first valid tile where it
/// was released.
/// </summary>
public class BrushToolModeData
{
    bool _initialised = false;              // This step is or has been initialized
    bool _mouseWasDown = false;             // has the mouse been clicked
    bool _mouseWasUp = false;               // has the mouse been released
    ScenePosition _mouseDownPos = new ScenePosition(-1, -1);		// if so, at which position
    ScenePosition _mouseUpPos = new ScenePosition(-1, -1);		    // if so, at which position
    ScenePosition _lastMousePos = new ScenePosition(-1, -1);        // current position of the mouse

    public BrushToolModeData()
    {
    }

    public ScenePosition MouseDownPos
    {
        get { return new ScenePosition(_mouseDownPos); }
    }
    public ScenePosition MouseUpPos
    {
        get { return new ScenePosition(_mouseUpPos); }
    }
    public ScenePosition MouseCurrentPos
    {
        get { return _lastMousePos; }
    }
    public bool MouseWasDown
    {
        get { return _mouseWasDown; }
    }
    public bool MouseWasUp
    {
        get { return _mouseWasUp; }
    }


    /// <summary>
    /// Ignored until Reset is called. Negative tiles are never recorded as down or up, but they
    /// still update the current position.
    /// </summary>
    public void UpdateWithMouseStatus(MQLevelEditorGUIMouseStatus ms)
    {
        if ( !_initialised )
            return;

        // If mouse was down now, remember it
        if ( !_mouseWasDown && ms.MouseButton0Down && ms.TileX >= 0 && ms.TileY >= 0  )
        {
            _mouseWasDown = true;
            _mouseDownPos = new ScenePosition(ms.TileX, ms.TileY);
        }

        // If we were waiting for mouse up, remember it
        if( _mouseWasDown && !_mouseWasUp && !ms.MouseButton0Down && ms.TileX >= 0 && ms.TileY >= 0 )
        {
            _mouseWasUp = true;
            _mouseUpPos = new ScenePosition(ms.TileX, ms.TileY);
        }

        // remember last mouse pos, also.
        _lastMousePos = new ScenePosition(ms.TileX, ms.TileY);
    }

    /// <summary>
    /// Resets so this step is clean and ready to keep track of the next step.
    /// </summary>
    public void Reset()
    {
        _initialised = true;        // This step is now initialized
        _mouseWasDown = false;      // We are waiting for a mouse click
        _mouseWasUp = false;        // We are waiting for the mouse to  be released
    }
}

public class BrushToolModeDataList
{
    List<BrushToolModeData> _brushToolModeList = new List<BrushToolModeData>();                // keeps record of each mouse click

    public BrushToolModeDataList()
    {
    }

    /// <summary>
    /// A step that has seen both press and release is closed and a fresh step is started, so the
    /// last step is always the one in progress.
    /// </summary>
    public void UpdateWithMouseStatus(MQLevelEditorGUIMouseStatus ms)
    {
        // There must always be at least one step in the step list to debut the process
        if(_brushToolModeList.Count==0)
            AddStep();

        // Update the current(this same) step
        BrushToolModeData curStep = GetCurrentStep();
        if( curStep != null )
        {
            // also calculate the event and other time info for this step
            curStep.UpdateWithMouseStatus(ms);

            // if we finished this step, go ahead and create a new current step
            if( curStep.MouseWasDown && curStep.MouseWasUp )
                AddStep();
        }
    }

    public void AddStep()
    {
        BrushToolModeData brushToolMode = new BrushToolModeData();
        brushToolMode.Reset();
        _brushToolModeList.Add(brushToolMode);
    }

    public void Reset()
    {
        _brushToolModeList.Clear();
    }

    public int GetNumSteps()
    {
        return _brushToolModeList.Count;
    }

    /// <summary>
    /// A negative index is not guarded and throws.
    /// </summary>
    public BrushToolModeData GetStep(int i)
    {
        if(i>=GetNumSteps())
            return null;
        else
            return _brushToolModeList[i];
    }

    public BrushToolModeData GetCurrentStep()
    {
        if(_brushToolModeList.Count==0)
            return null;
        else
            return _brushToolModeList[_brushToolModeList.Count - 1];
    }

    /// <summary>
    /// Returns the down and up tiles of all steps in order, skipping a point that repeats the
    /// previous one. For clicks at (1,1)→(1,1) then (2,2)→(3,3), the result is (1,1),(2,2),(3,3).
    /// </summary>
    public List<ScenePosition> GetScenePositionList()
    {
        List<ScenePosition> list = new List<ScenePosition>();

        ScenePosition lastPosition = new ScenePosition(-1, -1);
        
        foreach ( BrushToolModeData s in _brushToolModeList )
        {
            if ( s.MouseWasDown )
            {
                // A repeated down tile is not added again; its up tile is still considered.
                if ( s.MouseDownPos.X != lastPosition.X || s.MouseDownPos.Y != lastPosition.Y )
                {
                    lastPosition = new ScenePosition(s.MouseDownPos);
                    list.Add(new ScenePosition(lastPosition));
                }

                if ( s.MouseWasUp )
                {
                    if ( s.MouseUpPos.X == lastPosition.X && s.MouseUpPos.Y == lastPosition.Y )
                        continue;

                    lastPosition = new ScenePosition(s.MouseUpPos);
                    list.Add(new ScenePosition(lastPosition));
                }
            }
        }

        return list;
    }

    public List<Vector3> GetVectorList()
    {
        List<Vector3> list = new List<Vector3>();

        foreach ( ScenePosition s in GetScenePositionList() )
        {
            list.Add(new Vector3(s.X, s.Y, 0.0f));
        }

        return list;
    }
}
