using System.Collections.Generic;
using UnityEngine;

public class CommandAddLinearPlatformAndPath : CommandAddObject
{
    private ScenePosition _pathPosition;

    public CommandAddLinearPlatformAndPath(LEData data, PrefabInfo prefab, List<ScenePosition> nonEditablePositions, List<ScenePosition> listHouseTiles, int planeID, ObjectInfo obj, DraraRexMapGUI.ObjectLayer mapGuiEditMode, ScenePosition pathEnd)
         : base(data, prefab, nonEditablePositions, listHouseTiles, planeID, obj, mapGuiEditMode)
    {
        _pathPosition = pathEnd;
    }

    public override bool IsRedundent()
    {
        return false;
    }

    /// <summary>
    /// The direction and prefab size are read before base.Execute, since the path is set on the
    /// object that the base command creates.
    /// </summary>
    public override bool Execute()
    {
        //convert path distance into a discretized direction
        //  the discretized direction separates the heading into 45 degree segments, thereby making all lines continue in a straight line (either horizontally, verticall or diagonally)
        float dirX = _pathPosition.X - ObjectToAdd.Obj.Position.x;
        float dirY = _pathPosition.Y - ObjectToAdd.Obj.Position.y;
        ScenePosition dir = DraraRexMapGUI.GetDirAlignedToMainAxis(new Vector3(dirX, dirY, 0)); //Discretized Direction

        Vector3 platformSize = this.PrefabToAdd.ObjectSize;

        //Execute the standard ObjectAdd command
        bool b = base.Execute();

        //update the path length for the newly created platform
        Vector3 pathOffset = LinearPlatform.PathOffsetForPlatformSize(new UnityEngine.Vector3(dir.X, dir.Y, 0), platformSize);

        Vector3 endPoint = new Vector3(dir.X, dir.Y, 0) + pathOffset;
        DraraRexMapGUI.SetLinearPlatformDistance(ObjectToAdd.Obj, new UnityEngine.Vector3(endPoint.x, endPoint.y, 0));

        return b;
    }
}
