/*
 * Serializable pairing of a quest type with the color used for it.
 */
using UnityEngine;
using A2m.Server;

[System.Serializable]
public class QuestTypeColor
{
    public QuestType QuestType;
    public Color Color;

   
}
