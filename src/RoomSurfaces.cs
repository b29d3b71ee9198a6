/*
 * Declares RoomCeiling, RoomFloor and RoomWall with empty constructors; RoomCeiling holds two
 * private flags.
 */
using UnityEngine;

public class RoomCeiling
{
    bool Visible;
    bool Attachable;

    public RoomCeiling(bool attachable)
    {
    }
}

public class RoomFloor
{
    public RoomFloor()
    {
    }
}

public class RoomWall
{
    public RoomWall()
    {
    }
}
